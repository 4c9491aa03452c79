/*
 * Turns script statements that address media fields into event arguments for transport commands
 * and for property changes. The FieldScriptHandler constructor removes the label= and bands=
 * tokens from the statement's arguments and keeps the rest for the command parsers.
 * TryCreateMediaTransportArgs and TryCreatePropertyArgs match the statement's method name; an
 * unknown name yields false, and a wrong argument count or an unreadable value is logged as a
 * warning and also yields false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalvaTro.Download.Context;
using static Logging;
using Signage.Scripts;
using Signage.Video;

namespace Signage.LiveData
{
	public class FieldMediaTransportEventArgs : LiveDataFieldEventArgs
	{
		public readonly MediaTransportOperation Operation;
		/// <summary>
		/// Holds the parsed offset for SeekBy and SeekTo, and TimeSpan.Zero for every other
		/// operation.
		/// </summary>
		public readonly TimeSpan Data;

		public FieldMediaTransportEventArgs(string label, IEnumerable<int> bandIndexes, MediaTransportOperation operation, TimeSpan data) : base(label, bandIndexes)
		{
			Operation = operation;
			Data = data;
		}
	}

	public class FieldPropertyEventArgs : LiveDataFieldEventArgs
	{
		public readonly FieldProperty Property;
		/// <summary>
		/// A bool for Mute, a value divided by 100 for Balance and Volume, and null for ToggleMute.
		/// </summary>
		public readonly object Value;

		public FieldPropertyEventArgs(string label, IEnumerable<int> bandIndexes, FieldProperty fieldProperty, object value) : base(label, bandIndexes)
		{
			Property = fieldProperty;
			Value = value;
		}
	}

	internal class FieldScriptHandler
	{
		private readonly LiveDataPlayer _player;
		private readonly ScriptStatement _statement;
		private readonly string[] _args;

		public string	            Label				{ get; private set; }
		/// <summary>
		/// Zero-based indexes, or null when bands= is missing or is "*".
		/// </summary>
		public IEnumerable<int>     BandIndexes			{ get; private set; }
		/// <summary>
		/// Set when a bands value yields no entries or any entry fails to parse as an integer.
		/// </summary>
		public string 	            BadBandsArgValue	{ get; private set; }

		public FieldScriptHandler(LiveDataPlayer player, ScriptStatement statement)
		{
			if (player == null)
				throw new ArgumentNullException("player");

			if (statement == null)
				throw new ArgumentNullException("statement");

			_player = player;
			_statement = statement;

			// The list is a copy because label and bands tokens are removed from it; e.g.
			// ["label=clip", "bands=1,3", "true"] leaves Label "clip", BandIndexes [0, 2] and
			// _args ["true"].
			List<string> argList = _statement.Args.ToList();
			GetLabel(argList);
			GetBandIndexes(argList);

			_args = argList.ToArray();
		}

		private void GetLabel(List<string> argList)
		{
			string argValue;

			if (TryGetValueFromNameEqualsToken("label=", argList, out argValue))
				Label = argValue;
			else
				Label = null;
		}

		private void GetBandIndexes(List<string> argList)
		{
			string argValue;

			if (TryGetValueFromNameEqualsToken("bands=", argList, out argValue))
			{
				// "*" gives the same null as an absent bands token.
				if (argValue == "*")
				{
					BandIndexes = null;
					return;
				}

				GetBandIndexesFromArgValue(argValue);
			}
			else
				BandIndexes = null;
		}

		private static bool TryGetValueFromNameEqualsToken(string nameEqualsToken, List<string> argList, out string value)
		{
			// Case-insensitive prefix match on the first matching argument only; a repeated token
			// remains in the list and is counted as a command argument.
			int i = argList.FindIndex((arg) => arg.StartsWith(nameEqualsToken, StringComparison.InvariantCultureIgnoreCase));

			if (i >= 0)
			{
				string arg = argList[i];
				argList.RemoveAt(i);

				// The value is everything after the token, trimmed, so "bands= 2 " gives "2".
				value = arg.Substring(nameEqualsToken.Length).Trim();
				return true;
			}

			value = null;
			return false;
		}

		private void GetBandIndexesFromArgValue(string argValue)
		{
			// Splits on commas and also on the current culture's list separator.
			string[]      indexArgs = argValue.Split(new[] { ",", System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);

			// E.g. "," splits to nothing, so the value is recorded as bad and BandIndexes stays
			// null.
			if (indexArgs.Length == 0)
			{
				StoreBadBandsArgValue(argValue);
				return;
			}

			var indexes = new List<int>();

			// Record numbers are 1-indexed, while band offsets are 0-indexed.

			foreach (string s in indexArgs)
			{
				int i;

				// Unparsable entries are skipped but still flag the whole value: "1,x,4" gives [0,
				// 3] and records "1,x,4".
				if (int.TryParse(s, out i))
					indexes.Add(i - 1);
				else
					StoreBadBandsArgValue(argValue);
			}

			BandIndexes = indexes;
		}

		private void StoreBadBandsArgValue(string argValue)
		{
			BadBandsArgValue = argValue;
		}

		public bool TryCreateMediaTransportArgs(out FieldMediaTransportEventArgs result)
		{
			// Names are tested in order, and the first match decides the operation.
			if (_statement.MethodEquals("FieldPlay"))
				result = new FieldMediaTransportEventArgs(Label, BandIndexes, MediaTransportOperation.Play, TimeSpan.Zero);
			else if (_statement.MethodEquals("FieldPause"))
				result = new FieldMediaTransportEventArgs(Label, BandIndexes, MediaTransportOperation.Pause, TimeSpan.Zero);
			else if (_statement.MethodEquals("FieldSetPlaying"))
				result = CreateSetPlaying();
			else if (_statement.MethodEquals("FieldSetPaused"))
				result = CreateSetPaused();
			else if (_statement.MethodEquals("FieldTogglePlay"))
				result = new FieldMediaTransportEventArgs(Label, BandIndexes, MediaTransportOperation.TogglePlay, TimeSpan.Zero);
			else if (_statement.MethodEquals("FieldStop"))
				result = new FieldMediaTransportEventArgs(Label, BandIndexes, MediaTransportOperation.Stop, TimeSpan.Zero);
			else if (_statement.MethodEquals("FieldSeekBy"))
				result = CreateSeekBy();
			else if (_statement.MethodEquals("FieldSeekTo"))
				result = CreateSeekTo();
			else
				result = null;

			return (result != null);
		}

		private FieldMediaTransportEventArgs CreateSetPlaying()
		{
			FieldMediaTransportEventArgs result = null;

			// Exactly one argument must remain after label and bands are removed.
			if (_args.Length != 1)
			{
				Logger.Warn("LiveDataPlayer: Incorrect number of arguments passed to SetPlayingField. Ignoring.");
				return null;
			}

			bool playing;

			// true maps to Play and false to Pause; SetPaused below uses the opposite mapping.
			if (BasicContext.TryGetBoolean(_args[0], out playing))
				result = new FieldMediaTransportEventArgs(Label, BandIndexes, playing ? MediaTransportOperation.Play : MediaTransportOperation.Pause, TimeSpan.Zero);
			else
				Logger.Warn("LiveDataPlayer: Did not understand SetPlaying value \"" + _args[0] + "\". Ignoring.");

			return result;
		}

		private FieldMediaTransportEventArgs CreateSetPaused()
		{
			FieldMediaTransportEventArgs result = null;

			if (_args.Length != 1)
			{
				Logger.Warn("LiveDataPlayer: Incorrect number of arguments passed to SetPaused. Ignoring.");
				return null;
			}

			bool paused;

			if (BasicContext.TryGetBoolean(_args[0], out paused))
				result = new FieldMediaTransportEventArgs(Label, BandIndexes, paused ? MediaTransportOperation.Pause: MediaTransportOperation.Play, TimeSpan.Zero);
			else
				Logger.Warn("LiveDataPlayer: Did not understand SetPaused value \"" + _args[0] + "\". Ignoring.");

			return result;
		}

		private FieldMediaTransportEventArgs CreateSeekBy()
		{
			FieldMediaTransportEventArgs result = null;

			if (_args.Length != 1)
			{
				Logger.Warn("LiveDataPlayer: Incorrect number of arguments passed to SeekBy. Ignoring.");
				return null;
			}

			string offset = _args[0];
			TimeSpan offsetValue;

			// E.g. "00:00:10" parses to ten seconds, which is carried in Data.
			if (TimeSpan.TryParse(offset, out offsetValue))
				result = new FieldMediaTransportEventArgs(Label, BandIndexes, MediaTransportOperation.SeekBy, offsetValue);
			else
				Logger.Warn("LiveDataPlayer: Did not understand SeekBy value \"" + offset + "\". Ignoring.");

			return result;
		}

		private FieldMediaTransportEventArgs CreateSeekTo()
		{
			FieldMediaTransportEventArgs result = null;

			if (_args.Length != 1)
			{
				Logger.Warn("LiveDataPlayer: Incorrect number of arguments passed to SeekTo. Ignoring.");
				return null;
			}

			string offset = _args[0];
			TimeSpan offsetValue;

			if (TimeSpan.TryParse(offset, out offsetValue))
				result = new FieldMediaTransportEventArgs(Label, BandIndexes, MediaTransportOperation.SeekTo, offsetValue);
			else
				Logger.Warn("LiveDataPlayer: Did not understand SeekTo value \"" + offset + "\". Ignoring.");

			return result;
		}

		public bool TryCreatePropertyArgs(out FieldPropertyEventArgs result)
		{
			result = null;

			if (_statement.MethodEquals("FieldSetMute"))
				result = CreateSetMute();
			else if (_statement.MethodEquals("FieldToggleMute"))
				result = new FieldPropertyEventArgs(Label, BandIndexes, FieldProperty.ToggleMute, null);
			else if (_statement.MethodEquals("FieldSetBalance"))
				result = CreateSetBalance();
			else if (_statement.MethodEquals("FieldSetVolume"))
				result = CreateSetVolume();
			else
				result = null;

			return (result != null);
		}

		private FieldPropertyEventArgs CreateSetMute()
		{
			FieldPropertyEventArgs result = null;

			if (_args.Length != 1)
			{
				Logger.Warn("LiveDataPlayer: Incorrect number of arguments passed to SetMute. Ignoring.");
				return null;
			}

			bool mute;

			if (BasicContext.TryGetBoolean(_args[0], out mute))
				result = new FieldPropertyEventArgs(Label, BandIndexes, FieldProperty.Mute, mute);
			else
				Logger.Warn("LiveDataPlayer: Did not understand SetMute value \"" + _args[0] + "\". Ignoring.");

			return result;
		}

		private FieldPropertyEventArgs CreateSetBalance()
		{
			FieldPropertyEventArgs result = null;

			if (_args.Length != 1)
			{
				Logger.Warn("LiveDataPlayer: Incorrect number of arguments passed to SetBalance. Ignoring.");
				return null;
			}

			string balance = _args[0];
			double balanceValue;

			// Invariant culture with thousands separators, divided by 100: "50" gives 0.5, "-100"
			// gives -1.0 and "1,500" gives 15.0.
			if (double.TryParse(balance, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out balanceValue))
				result = new FieldPropertyEventArgs(Label, BandIndexes, FieldProperty.Balance, balanceValue / 100.0);
			else
				Logger.Warn("LiveDataPlayer: Did not understand SetBalance value \"" + balance + "\". Ignoring.");

			return result;
		}

		private FieldPropertyEventArgs CreateSetVolume()
		{
			FieldPropertyEventArgs result = null;

			if (_args.Length != 1)
			{
				Logger.Warn("LiveDataPlayer: Incorrect number of arguments passed to SetVolume. Ignoring.");
				return null;
			}

			string volume = _args[0];
			double volumeValue;

			// Same parsing as balance, so "75" gives a volume of 0.75.
			if (double.TryParse(volume, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out volumeValue))
				result = new FieldPropertyEventArgs(Label, BandIndexes, FieldProperty.Volume, volumeValue / 100.0);
			else
				Logger.Warn("LiveDataPlayer: Did not understand SetVolume value \"" + volume + "\". Ignoring.");

			return result;
		}
	}
}
