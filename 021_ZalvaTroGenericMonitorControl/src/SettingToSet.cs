namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// One setting and the value an event (e.g. OnStart) sets it to.
    /// </summary>
    public struct SettingToSet
    {
        public string Setting { get; }
        public string Value { get; }

        public SettingToSet(string setting, string value)
        {
            Setting = setting;
            Value = value;
        }
    }
}
