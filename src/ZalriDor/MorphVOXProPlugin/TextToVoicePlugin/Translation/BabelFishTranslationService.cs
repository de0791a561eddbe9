/*
 * Sends text to a fixed web address as form data and reports support for a fixed set of language
 * pairs. A pair key is built from the first two characters of the source and target names, joined
 * by an underscore. CanTranslate checks that key against the list, and GetPostSourceData puts it
 * into the posted body with the encoded text. The overridden getters always return fixed values,
 * while their setters still pass values to the base class. TranslationNameHolder pairs an ISO code
 * with a display name, which it shows through ToString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.Translation
{
	public class BabelFishTranslationService : BaseScreenScrapingTranslationService
	{
		/// <summary>
		/// Keys take the form "source_target", as produced by LanguagePair.ToString; any pair not
		/// listed here is refused by CanTranslate.
		/// </summary>
		private static readonly List<string> sm_SupportedTranslationModes = new List<string>()
        {
          "en_zh", "en_nl", "en_fr", "en_de", "en_el", "en_it", "en_ja", "en_ko", 
		  "en_pt", "en_ru", "en_es", 
		  "zh_en", "nl_en", "fr_en", "de_en", "el_en", "it_en", "ja_en", "ko_en"
        };

		public override string Url
		{
			// Setting Url stores the value in the base, but this getter ignores it and always
			// returns the fixed address.
			get { return @"http://babelfish.altavista.com/babelfish/tr"; }
			set { base.Url = value; }
		}

		public override string Referer
		{
			get { return @"http://babelfish.altavista.com/babelfish/tr"; }
			set { base.Referer = value; }
		}

		public override string RegexMatch
		{
			// Group 1 lazily captures everything between the element named q and the first closing
			// textarea tag that follows it.
			get { return @"name=\""q\"">(.*?)</textarea>"; }
			set { base.RegexMatch = value; }
		}

		public override string Name
		{
			get { return @"BabelFish"; }
		}

		public override bool CanTranslate(TranslationMode mode)
		{
			LanguagePair babelFishMode = new LanguagePair(mode);
			// For example, a source of "English" and a target of "French" give "en_fr", which is
			// listed; "fr_de" is not listed, so the call logs a warning and returns false.
			if (!sm_SupportedTranslationModes.Contains(babelFishMode.ToString()))
			{
				Trace.TraceWarning("Unable to Translate :" + mode);
				return false;
			}
			return true;
		}

		protected override string GetPostSourceData(TranslationMode mode, string text)
		{
			LanguagePair babelFishMode = new LanguagePair(mode);
			// The pair key fills lp, and the text is URL-encoded so that characters such as & and
			// spaces cannot split or break the form fields.
			string postData = string.Format("doit=done&tt=urltext&urltext={1}&trpage=results&lp={0}", babelFishMode.ToString(),HttpUtility.UrlEncode(text)); 
			return postData;
		}

        #region LanguagePair

        internal class LanguagePair : TranslationMode
        {
            public LanguagePair(TranslationMode mode)
            {
                SourceLanguage = mode.SourceLanguage;
                TargetLanguage = mode.TargetLanguage;
            }

            public override string ToString()
            {
                // Only two characters of each name are used, so a name shorter than two characters
                // throws ArgumentOutOfRangeException, and a null name throws
                // NullReferenceException.
                return SourceLanguage.Substring(0,2)+"_"+TargetLanguage.Substring(0,2);
            }
        }
        #endregion

	}
    #region TranslationNameHolder
    public class TranslationNameHolder
    {
        private string m_isoCode;
        private string m_name;

        public TranslationNameHolder(string isoCode, string name)
        {
            m_isoCode = isoCode;
            m_name = name;
        }

        public string ISOCode
        {
            get { return m_isoCode; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public override string ToString()
        {
            return m_name;
        }
    }
    #endregion

}
