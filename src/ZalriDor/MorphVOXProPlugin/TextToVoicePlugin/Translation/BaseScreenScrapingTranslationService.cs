using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.Translation
{
	/// <summary>
	/// A translation site that takes a form POST and answers with a page holding the translation.
	/// </summary>
	public abstract class BaseScreenScrapingTranslationService
	{
		private string m_Url;
		private string m_Referer;
		private string m_RegexMatch;

		public virtual string Url
		{
			get { return m_Url; }
			set { m_Url = value; }
		}

		public virtual string Referer
		{
			get { return m_Referer; }
			set { m_Referer = value; }
		}

		/// <summary>
		/// Group 1 of this expression, found in the answer, is the translated text.
		/// </summary>
		public virtual string RegexMatch
		{
			get { return m_RegexMatch; }
			set { m_RegexMatch = value; }
		}

		public abstract string Name { get; }

		public abstract bool CanTranslate(TranslationMode mode);

		protected abstract string GetPostSourceData(TranslationMode mode, string text);

		/// <summary>
		/// Posts the form to Url through the default proxy and returns the HTML-decoded
		/// translation, empty when the page holds none.
		/// </summary>
		public string Translate(TranslationMode mode, string text)
		{
			byte[] postData = Encoding.UTF8.GetBytes(GetPostSourceData(mode, text));
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
			request.Method = "POST";
			request.Referer = Referer;
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = postData.Length;
			using (Stream requestStream = request.GetRequestStream())
			{
				requestStream.Write(postData, 0, postData.Length);
			}
			string page;
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				page = reader.ReadToEnd();
			}
			Match match = Regex.Match(page, RegexMatch, RegexOptions.Singleline);
			return HttpUtility.HtmlDecode(match.Groups[1].Value);
		}
	}
}
