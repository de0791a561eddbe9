namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.KeyMessage
{
    /// <summary>
    /// The kind of input device a quick message is bound to.
    /// </summary>
    public enum DeviceMode
    {
        None,
        Keyboard,
        Mouse,
        Joystick,
        Pedal
    }
}
