/*
 * Holds a source and a target language as plain strings, either set through the properties or
 * copied from another mode by the copy constructor. Because both properties are virtual, a
 * subclass can replace how they are stored.
 */
namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.Translation
{
	public class TranslationMode
	{
		private string m_SourceLanguage;
		private string m_TargetLanguage;

		public TranslationMode()
		{
			
		}

		/// <summary>
		/// Copies both values through the virtual setters, so any setter override in a subclass
		/// runs during the copy.
		/// </summary>
		public TranslationMode(TranslationMode mode)
		{
			SourceLanguage = mode.SourceLanguage;
			TargetLanguage = mode.TargetLanguage;
		}

        public TranslationMode(string sourceLanguage, string targetLanguage)
		{
			SourceLanguage = sourceLanguage;
			TargetLanguage = targetLanguage;
		}

		public virtual string SourceLanguage
		{
			get { return m_SourceLanguage; }
			set { m_SourceLanguage = value; }
		}

		public virtual string TargetLanguage
		{
			get { return m_TargetLanguage; }
			set { m_TargetLanguage = value; }
		}
    }
}
