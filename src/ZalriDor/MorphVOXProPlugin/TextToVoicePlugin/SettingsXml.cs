namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin {
    /// <summary>
    /// Element names of the settings file.
    /// </summary>
    public static class SettingsXml {
        public const string Config = "Config";
        public const string Prefs = "Prefs";
    }
}
