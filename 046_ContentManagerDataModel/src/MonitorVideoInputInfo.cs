/*
 * Maps each MonitorVideoInput value to a fixed display name and back, and pairs a value with its
 * name for lists. NameFromInput is the single table both directions rely on: InputFromName scans
 * every enum value comparing names, and InputFromValueOrName tries a numeric value first before
 * falling back to that scan. Instances are created only through All, one per enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Wayfinding;
using static Logging;

namespace ContentManager.DataModel
{
	public class MonitorVideoInputInfo
	{
		private readonly MonitorVideoInput _input;
		private readonly string _name;

		public const string UnknownName = "Unknown";

		/// <summary>
		/// Private, so All is the only source of instances; the name is computed once here.
		/// </summary>
		private MonitorVideoInputInfo(MonitorVideoInput input)
		{
			_input = input;
			_name = NameFromInput(input);
		}

		public MonitorVideoInput Input
		{
			get { return _input; }
		}

		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Equality and hash use only Input, since Name is derived from it.
		/// </summary>
		public override bool Equals(object obj)
		{
			var rhs = obj as MonitorVideoInputInfo;
			return rhs is not null
				&& Input == rhs.Input;
		}

		public override int GetHashCode()
		{
			return Input.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Unknown and any value not listed both return UnknownName, so several inputs can share
		/// that name.
		/// </summary>
		public static string NameFromInput(MonitorVideoInput input)
		{
			switch (input)
			{
				case MonitorVideoInput.Unknown: return UnknownName;
				case MonitorVideoInput.Composite01: return "Composite1";
				case MonitorVideoInput.Composite02: return "Composite2";
				case MonitorVideoInput.Composite03: return "Composite3";
				case MonitorVideoInput.Composite04: return "Composite4";
				case MonitorVideoInput.Component01: return "Component1";
				case MonitorVideoInput.Component02: return "Component2";
				case MonitorVideoInput.Component03: return "Component3";
				case MonitorVideoInput.Component04: return "Component4";
				case MonitorVideoInput.SVideo01: return "SVideo1";
				case MonitorVideoInput.SVideo02: return "SVideo2";
				case MonitorVideoInput.SVideo03: return "SVideo3";
				case MonitorVideoInput.SVideo04: return "SVideo4";
				case MonitorVideoInput.VGA01: return "VGA1";
				case MonitorVideoInput.VGA02: return "VGA2";
				case MonitorVideoInput.VGA03: return "VGA3";
				case MonitorVideoInput.VGA04: return "VGA4";
				case MonitorVideoInput.DVI01: return "DVI1";
				case MonitorVideoInput.DVI02: return "DVI2";
				case MonitorVideoInput.DVI03: return "DVI3";
				case MonitorVideoInput.DVI04: return "DVI4";
				case MonitorVideoInput.HDMI01: return "HDMI1";
				case MonitorVideoInput.HDMI02: return "HDMI2";
				case MonitorVideoInput.HDMI03: return "HDMI3";
				case MonitorVideoInput.HDMI04: return "HDMI4";
				case MonitorVideoInput.HDMI05: return "HDMI5";
				case MonitorVideoInput.DisplayPort01: return "DisplayPort1";
				case MonitorVideoInput.DisplayPort02: return "DisplayPort2";
				case MonitorVideoInput.DisplayPort03: return "DisplayPort3";
				case MonitorVideoInput.DisplayPort04: return "DisplayPort4";
				case MonitorVideoInput.TunerA1: return "TunerA1";
				case MonitorVideoInput.TunerA2: return "TunerA2";
				case MonitorVideoInput.TunerD1: return "TunerD1";
				case MonitorVideoInput.TunerD2: return "TunerD2";
				default: return UnknownName;
			}
		}

		public static MonitorVideoInput InputFromName(string name)
		{
			var value = MonitorVideoInput.Unknown;
			// The comparison ignores case and the first match wins, so "hdmi2" returns HDMI02. A
			// name with no match, including null, returns Unknown, while "unknown" returns
			// whichever value mapping to UnknownName comes first in Enum.GetValues order.
			foreach (var candidate in (MonitorVideoInput[])Enum.GetValues(typeof(MonitorVideoInput)))
			{
				if (string.Equals(name, NameFromInput(candidate), StringComparison.OrdinalIgnoreCase))
				{
					value = candidate;
					break;
				}
			}
			return value;
		}

		public static MonitorVideoInput InputFromValueOrName(string valueOrName)
		{
			int inputValue;
			// A numeric string is accepted only when it is a defined enum value; an undefined
			// number falls through to the name scan, which matches no name and yields Unknown.
			if (int.TryParse(valueOrName, out inputValue) && Enum.IsDefined(typeof(MonitorVideoInput), inputValue))
			{
				return (MonitorVideoInput)inputValue;
			}

			return InputFromName(valueOrName);
		}

		/// <summary>
		/// Lazy: each enumeration builds new instances, including one for Unknown.
		/// </summary>
		public static IEnumerable<MonitorVideoInputInfo> All()
		{
			return ((MonitorVideoInput[])Enum.GetValues(typeof(MonitorVideoInput)))
				.Select((input) => new MonitorVideoInputInfo(input));
		}
	}
}
