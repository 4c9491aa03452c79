namespace ContentManager.DataModel
{
    /// <remarks>
    /// Commands for the player to setting the monitor Setting by RS232 communication port.
	///	- These commands applied for new player 1.4.3.12+ and linux player 1.9.4.0+
    ///	- "attributes" key includes set of key/value pairs required to set each setting:
    ///		- settingOpCode
    ///		- settingValue
    ///		- settingValueLength
    ///	</remarks>
    public class PlayerCommandSetSettingByRs232 : PlayerCommandRs232
    {
    }
}
