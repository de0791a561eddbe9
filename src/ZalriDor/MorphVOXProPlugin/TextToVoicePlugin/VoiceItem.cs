using System.Reflection;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin
{
	public static class VoiceItem
	{
		/// <summary>
		/// The plug-in assembly's version, such as 1.0.0.0; the quick messages are kept per version.
		/// </summary>
		public static string GetVersionString()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}
}
