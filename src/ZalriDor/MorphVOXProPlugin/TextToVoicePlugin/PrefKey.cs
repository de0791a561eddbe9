namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin {
    /// <summary>
    /// The preference names; SettingsManager stores each under its ToString().
    /// </summary>
    public enum PrefKey {
        LastTTSVoice,
        VoiceSpeed,
        VoiceVolume,
        OutputFontSize,
        OutputFontFamily,
        OutputFontStyle,
        OutputColor,
        InputFontSize,
        InputFontFamily,
        InputFontStyle,
        InputColor,
        KeyboardFeedback
    }
}
