/*
 * Describes a player command either by a command class or by a free-form name. For each one it
 * gives a name, a display description and the attributes the user is asked to fill in. Type-based
 * instances get all three from the type through chains of typeof checks, falling back to the class
 * name and to no attributes. Name-based instances return the values they were built with.
 * PlayerCommandUpdateProgressiveData stores its jackpot data as XML in the command attributes,
 * under the same key its suggested attribute uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel.Progressive;

namespace ContentManager.DataModel
{
	public class PlayerCommandType
	{
		/// <summary>
		/// Exactly one mode is set: when _type is non-null, the name, description and attribute
		/// fields are null and every getter works from the type.
		/// </summary>
		private readonly Type _type;
		private readonly string _commandName;
		private readonly string _description;
		private readonly IList<SuggestedAttribute> _suggestedAttributes;

		internal PlayerCommandType(Type type)
		{
			_type = type;
			_commandName = null;
			_description = null;
			_suggestedAttributes = null;
		}

		/// <summary>
		/// An empty name throws. The attribute list is copied into an array, so later changes to
		/// the caller's list are not seen. Because the result is an array, calling Add on the
		/// returned list throws NotSupportedException.
		/// </summary>
		internal PlayerCommandType(string commandName, string description, IList<SuggestedAttribute> suggestedAttributes)
		{
			if (String.IsNullOrEmpty(commandName))
				throw new ArgumentException("Command name can't be empty", "commandName");

			_type = null;
			_commandName = commandName;
			_description = description;
			if (suggestedAttributes == null)
				_suggestedAttributes = null;
			else
			{
				var attributes = new SuggestedAttribute[suggestedAttributes.Count];
				suggestedAttributes.CopyTo(attributes, 0);
				_suggestedAttributes = attributes;
			}
		}

		public Type Type { get { return _type; } }
		public string CommandName
		{
			get
			{
				// When both a type and a name exist, the type's name wins.
				if (_type != null)
					return _type.Name;

				return _commandName;
			}
		}

		public string Description
		{
			get
			{
				if (_type == null)
					return _description;
				if (_type == typeof (PlayerCommandDisableAutoDisplayPower))
					return "Disable auto-display power";
				if (_type == typeof (PlayerCommandDisableAutoReboot))
					return "Disable auto-reboot (Windows)";
				if (_type == typeof (PlayerCommandEnableAutoReboot))
					return "Enable auto-reboot (Windows)";
				if (_type == typeof (PlayerCommandReboot))
					return "Reboot player";
				if (_type == typeof (PlayerCommandRefreshStatus))
					return "Refresh player status";
				if (_type == typeof (PlayerCommandSetAutoRebootTime))
					return "Set auto-reboot time (Windows)";
				if (_type == typeof (PlayerCommandSetDisplayOffEnd))
					return "Set display off end-time";
				if (_type == typeof (PlayerCommandSetDisplayOffStart))
					return "Set display off start-time";
				if (_type == typeof (PlayerCommandDisplayOff))
					return "Turn display off";
				if (_type == typeof (PlayerCommandDisplayOn))
					return "Turn display on";
				if (_type == typeof (PlayerCommandEnableAutoDisplayPower))
					return "Enable auto-display power";
				if (_type == typeof (PlayerCommandSetVolume))
					return "Set display volume";
				if (_type == typeof(PlayerCommandSetSettingByRs232))
					return "Set custom setting by RS-232";
				if (_type == typeof(PlayerCommandSetMonitorInput))
					return "Set monitor input";
				if (_type == typeof(PlayerCommandRs232))
					return "Send display command";
				if (_type == typeof (PlayerCommandDisableCheckForUpdate))
					return "Disable software update check";
				if (_type == typeof (PlayerCommandEnableCheckForUpdate))
					return "Enable software update check";
				if (_type == typeof (PlayerCommandSetCheckForUpdateTime))
					return "Set software update check time (Windows)";
				if (_type == typeof (PlayerCommandCheckForUpdate))
					return "Check for software update";
				if (_type == typeof(PlayerCommandSendDataToDevice))
					return "Send data to device";
				if (_type == typeof(PlayerCommandSetTickerMetrics))
					return "Set ticker performance and speed";
				if (_type == typeof(PlayerCommandSetConfigurationHotSpot))
					return "Set configuration hot-spot";
				if (_type == typeof(PlayerCommandSetAccessCode))
					return "Set configuration access code";
				if (_type == typeof(PlayerCommandRenewLicense))
					return "Renew license";
				if (_type == typeof(PlayerCommandOverrideChannel))
					return "Set takeover channel";
				if (_type == typeof (PlayerCommandUpdateProgressiveData))
					return "Update progressive data";
				if (_type == typeof (PlayerCommandSendLogs))
					return "Upload logs to Contoso Services";
				if (_type == typeof(PlayerCommandSendReaderId))
					return "Send reader ID";
				// Any command class not listed above is described by its class name.
				return _type.Name;
			}
		}

		/// <summary>
		/// For RS-232 commands that deal with displays.
		/// </summary>
		internal static IList<SuggestedAttribute> Rs232SuggestedAttributes
		{
			get
			{
				// Builds a new array on every call, so callers can copy and extend it without
				// affecting one another. All three display attributes are Implicit, while
				// command-specific values are Explicit.
				return new[]
					{ 
						new SuggestedAttribute("DisplayType", "Display type", SuggestedAttributeKind.Implicit),
						new SuggestedAttribute("DisplayPort", "Display port", SuggestedAttributeKind.Implicit),
						new SuggestedAttribute("DisplayId", "Display ID", SuggestedAttributeKind.Implicit),
					};
			}
		}

		internal static SuggestedAttribute ProfileSuggestedAttribute
		{
			get
			{
				// Shared Profile attribute that several commands append after their own values.
				return new SuggestedAttribute("Profile", "Profile", SuggestedAttributeKind.Implicit);
			}
		}

		public IList<SuggestedAttribute> SuggestedAttributes
		{
			get
			{
				// Name-based commands return what they were built with; a null result means no
				// attributes to prompt for.
				if (_type == null)
					return _suggestedAttributes;

				if (_type == typeof (PlayerCommandDisableAutoDisplayPower))
					return null;
				if (_type == typeof (PlayerCommandDisableAutoReboot))
					return null;
				if (_type == typeof (PlayerCommandEnableAutoReboot))
					return null;
				if (_type == typeof (PlayerCommandReboot))
					return null;
				if (_type == typeof(PlayerCommandRefreshStatus))
					return null;
				if (_type == typeof (PlayerCommandSetAutoRebootTime))
					return new[]
						{ new SuggestedAttribute("RebootTime", "When player should automatically reboot", SuggestedAttributeKind.Explicit) };
				if (_type == typeof (PlayerCommandSetDisplayOffEnd))
					return new [] 
						{ 
							new SuggestedAttribute("EndTime", "When to turn display back on", SuggestedAttributeKind.Explicit),
							new SuggestedAttribute("AutoAdjustOnPowerOn", "true or false", SuggestedAttributeKind.Explicit),
						};
				if (_type == typeof (PlayerCommandSetDisplayOffStart))
					return new[] { new SuggestedAttribute("StartTime", "When to turn display off", SuggestedAttributeKind.Explicit) };
				if (_type == typeof(PlayerCommandDisplayOff))
					return Rs232SuggestedAttributes;
				if (_type == typeof(PlayerCommandDisplayOn))
					return Rs232SuggestedAttributes;
				if (_type == typeof(PlayerCommandEnableAutoDisplayPower))
					return Rs232SuggestedAttributes;
				// Copied into a List so the volume entry can be added, giving four attributes: the
				// three display ones followed by VolumeLevel.
				if (_type == typeof(PlayerCommandSetVolume))
					return new List<SuggestedAttribute>(Rs232SuggestedAttributes) 
						{ new SuggestedAttribute("VolumeLevel", "Volume in percent", SuggestedAttributeKind.Explicit) };
				if (_type == typeof(PlayerCommandSetSettingByRs232))
					return new [] { new SuggestedAttribute("<setting>", "<value>", SuggestedAttributeKind.Explicit) };
				if (_type == typeof(PlayerCommandSetMonitorInput))
					return new List<SuggestedAttribute>(Rs232SuggestedAttributes)
						{ new SuggestedAttribute("MonitorVideoInput", "Input ex. VGA1", SuggestedAttributeKind.Explicit) };
				if (_type == typeof(PlayerCommandRs232))
					return Rs232SuggestedAttributes;
				if (_type == typeof (PlayerCommandDisableCheckForUpdate))
					return null;
				if (_type == typeof (PlayerCommandEnableCheckForUpdate))
					return null;
				if (_type == typeof (PlayerCommandSetCheckForUpdateTime))
					return new[] { new SuggestedAttribute("CheckForUpdateTime", "Time of day player should automatically check for software updates.", SuggestedAttributeKind.Explicit) };
				if (_type == typeof (PlayerCommandCheckForUpdate))
					return null;
				if (_type == typeof(PlayerCommandSetTickerMetrics))
					return new[]{new SuggestedAttribute("Speed", "Value from 50 to 1000", SuggestedAttributeKind.Explicit), ProfileSuggestedAttribute};
				if (_type == typeof(PlayerCommandSetConfigurationHotSpot))
					return new[]{new SuggestedAttribute("HotSpots", "Rectangle coordinates separated by comma, rectangles themselves separated by pipes", SuggestedAttributeKind.Explicit), 
					ProfileSuggestedAttribute};
				if (_type == typeof(PlayerCommandSetAccessCode))
					return new[] { new SuggestedAttribute("AccessCode", "Numeric access code required to show configuration dialog",
						SuggestedAttributeKind.Explicit), ProfileSuggestedAttribute };
				if (_type == typeof(PlayerCommandRenewLicense))
					return new[] { new SuggestedAttribute("LicenseKey", "License key", SuggestedAttributeKind.Explicit) };
				// EndTime and Duration are both offered, but the description asks for only one of
				// them.
				if (_type == typeof(PlayerCommandOverrideChannel))
					return new[] { new SuggestedAttribute("ChannelId", "Channel ID", SuggestedAttributeKind.Explicit), 
						new SuggestedAttribute("EndTime", "HH:MM AM/PM When to switch back to default channel", SuggestedAttributeKind.Explicit), 
						new SuggestedAttribute("Duration", "HH:MM:SS How long before switching back to default channel (specify EndTime or Duration but not both)", SuggestedAttributeKind.Explicit),
						ProfileSuggestedAttribute};
				if (_type == typeof (PlayerCommandUpdateProgressiveData))
					return new[] { new SuggestedAttribute("ProgressiveJackpots", "Contact support for formatting specifics", SuggestedAttributeKind.Explicit) };
				if (_type == typeof (PlayerCommandSendLogs))
					return null;
				if (_type == typeof(PlayerCommandSendReaderId))
					return new[] { new SuggestedAttribute("ReaderId", "Reader ID", SuggestedAttributeKind.Explicit), ProfileSuggestedAttribute};
				// Reached by PlayerCommandSendDataToDevice, which has a description but no entry
				// here, and by any unlisted type.
				return null;
			}
		}
	}

	[Serializable]
	public class PlayerCommandUpdateProgressiveData : PlayerCommand
	{
		public PlayerCommandUpdateProgressiveData() {}

		/// <summary>
		/// Jackpot data stored as XML text in the inherited Attributes under the
		/// "ProgressiveJackpots" key, the name its suggested attribute uses.
		/// </summary>
		public ProgressiveJackpots ProgressiveJackpots
		{
			get
			{
				ProgressiveJackpots result = null;
				string content;
				// Parsed again on every read, so each read returns a new object; a missing key
				// gives null.
				if (Attributes.TryGetValue("ProgressiveJackpots", out content))
					using (var serializer = new ContentManager.Util.LenientXmlSerializer<ProgressiveJackpots>())
						result = serializer.FromString(content);
				return result;
			}
			set
			{
				// Setting null stores a null value under the key instead of removing the key.
				Attributes["ProgressiveJackpots"] = value == null ? null : new ContentManager.Util.XmlSerializer<ProgressiveJackpots>().ToString(value);
			}
		}
	}
}
