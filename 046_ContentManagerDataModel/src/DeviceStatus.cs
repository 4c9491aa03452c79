/*
 * Holds a display device's reported state: network identity, display connection and power, monitor
 * serial, version, license state, cloud labels, several upload and log timestamps, and a set of
 * processed command ids with their expiry dates. Most setters call MarkDirty only when the stored
 * value changes, so a caller can read IsDirty to learn whether anything changed since the last
 * MarkClean. Scalar fields, cloud labels and the dirty flag are read and written under one shared
 * lock; the processed-command dictionary is used without it. The Assign overloads copy state from
 * another DeviceStatus, a SignageStatus or SignageServerSettings through the same setters, so
 * changes made by copying are tracked the same way.
 */
using System.Xml.Serialization;
using static Logging;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel
{
	[Serializable]
	public class DeviceStatus
	{
		/// <summary>
		/// Set by tracked changes and cleared only by MarkClean, either directly or through
		/// AssignAndInheritDirty.
		/// </summary>
		private bool _isDirty;
		private bool _cloudLabelsInitialized;
		private string _hostName;
		private string _cloudDeviceId;
		private string _cloudDeviceName;
		private string _ipAddress;
		private string _macAddress;
		private bool _isDisplayConnected;
		private string _monitorSerialNumber;
		private string _version;
		private string _softwareUpdateWorkingDirectory;
		private SignageStatusUnsupportedContent[] _unsupportedContent;
		/// <summary>
		/// Guards the scalar fields, the label dictionary and the dirty flag. Setters call
		/// MarkDirty while already holding it, which works because a C# lock can be re-entered by
		/// the same thread.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Created once and never replaced; the CloudLabels setter copies into it, so a reference
		/// returned by the getter stays current.
		/// </summary>
		private readonly SerializableDictionary<string, string> _cloudLabels = new SerializableDictionary<string, string>();

		public DeviceStatus()
		{
			// Built here because ProcessedCommands has no setter; all later code mutates this one
			// dictionary.
			ProcessedCommands = new Dictionary<Guid, ProcessedCommand>();
		}

		public IDictionary<Guid, ProcessedCommand> ProcessedCommands { get; }

		/// <summary>
		/// XmlSerializer reads and writes processed commands through this property under the
		/// element name ProcessedCommands. The getter hands out a fresh copy on each call, and the
		/// setter replaces the contents without calling MarkDirty.
		/// </summary>
		[XmlElement("ProcessedCommands")]
		public SerializableDictionary<Guid, ProcessedCommand> SerializableProcessedCommands
		{
			get
			{
				return new SerializableDictionary<Guid, ProcessedCommand>(ProcessedCommands);
			}
			set
			{
				// Cleared first so that entries absent from the incoming copy don't survive; a
				// null value leaves the dictionary empty.
				ProcessedCommands.Clear();
				if (value != null)
				{
					var dictionary = value;
					foreach (var kp in dictionary)
					{
						// Indexer assignment rather than Add, so a repeated key keeps the last
						// value instead of throwing.
						ProcessedCommands[kp.Key] = kp.Value;
					}
				}
			}
		}

		/// <summary>
		/// Keyed by ProcessedCommand.Id, which the PlayerCommand constructor copies from UniqueId,
		/// so HasCommandBeenProcessed finds it later. Adding an id that is already recorded throws
		/// ArgumentException from Dictionary.Add.
		/// </summary>
		public void AddProcessedCommand(ProcessedCommand processedCommand)
		{
			ProcessedCommands.Add(processedCommand.Id, processedCommand);
			MarkDirty();
		}

		public bool HasCommandBeenProcessed(PlayerCommand command)
		{
			return ProcessedCommands.ContainsKey(command.UniqueId);
		}

		/// <summary>
		/// DateTime comparison looks only at ticks, not Kind, so expiration dates are effectively
		/// read as UTC. An entry expiring exactly at utcNow is removed, and each removal calls
		/// MarkDirty.
		/// </summary>
		public void CleanExpiredCommands()
		{
			var utcNow = DateTime.UtcNow;
			// Iterates over a copy of the keys because removing from a Dictionary while
			// enumerating it throws InvalidOperationException.
			foreach (var id in new List<Guid>(ProcessedCommands.Keys))
			{
				var command = ProcessedCommands[id];
				if (command.ExpirationDate <= utcNow)
				{
					ProcessedCommands.Remove(id);
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Record of one handled command: its id and the time after which CleanExpiredCommands
		/// discards it. The parameterless constructor lets XmlSerializer create instances.
		/// </summary>
		public class ProcessedCommand
		{
			public ProcessedCommand()
			{
			}

			public ProcessedCommand(PlayerCommand command)
			{
				Id = command.UniqueId;
				ExpirationDate = command.ExpirationDate;
			}

			public Guid Id { get; set; }
			public DateTime ExpirationDate { get; set; }

			public override string ToString()
			{
				return $@"Command ID: {Id}, Expiration (UTC): {ExpirationDate}";
			}
		}

		/// <summary>
		/// The getter returns the live dictionary, not a copy, so edits made through it bypass the
		/// lock and don't call MarkDirty.
		/// </summary>
		public SerializableDictionary<string, string> CloudLabels
		{
			get
			{
				lock (_lock)
				{
					return _cloudLabels;
				}
			}
			set
			{
				lock (_lock)
				{
					// Assigning the same instance does nothing; without this check, Clear would
					// empty the source before the copy. Any other instance marks dirty, even one
					// with identical contents.
					if (!ReferenceEquals(_cloudLabels, value))
					{
						_cloudLabels.Clear();
						if (value != null)
						{
							var dictionary = value;
							foreach (var kp in dictionary)
							{
								_cloudLabels[kp.Key] = kp.Value;
							}
						}
						MarkDirty();
					}
				}
			}
		}

		/// <summary>
		/// Because the wrapper passed to the setter is always a new instance, every call copies the
		/// entries in and marks the status dirty.
		/// </summary>
		public void SetCloudLabels(IDictionary<string, string> cloudLabels)
		{
			//	Create a clone because the XML serializer only works with serializable collection types.
			CloudLabels = new SerializableDictionary<string, string>(cloudLabels);
		}

		public bool CloudLabelsInitialized
		{
			get
			{
				lock (_lock)
				{
					return _cloudLabelsInitialized;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_cloudLabelsInitialized != value)
					{
						_cloudLabelsInitialized = value;
						MarkDirty();
					}
				}
			}
		}

		/// <summary>
		/// Excluded from XML, so the flag reflects only changes made in memory since the last
		/// MarkClean.
		/// </summary>
		[XmlIgnore]
		public bool IsDirty
		{
			get
			{
				lock (_lock)
				{
					return _isDirty;
				}
			}
		}

		public void MarkDirty()
		{
			lock (_lock)
			{
				_isDirty = true;
			}
		}

		/// <summary>
		/// A later value change through any tracked setter sets the flag again.
		/// </summary>
		public void MarkClean()
		{
			lock (_lock)
			{
				_isDirty = false;
			}
		}

		public string HostName
		{
			get
			{
				lock (_lock)
				{
					return _hostName;
				}
			}
			set
			{
				lock (_lock)
				{
					// The inequality check keeps a repeated identical value from marking dirty;
					// the other scalar setters follow the same pattern.
					if (_hostName != value)
					{
						_hostName = value;
						MarkDirty();
					}
				}
			}
		}

		public string CloudDeviceId
		{
			get
			{
				lock (_lock)
				{
					return _cloudDeviceId;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_cloudDeviceId != value)
					{
						_cloudDeviceId = value;
						MarkDirty();
					}
				}
			}
		}

		public string CloudDeviceName
		{
			get
			{
				lock (_lock)
				{
					return _cloudDeviceName;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_cloudDeviceName != value)
					{
						_cloudDeviceName = value;
						MarkDirty();
					}
				}
			}
		}

		public string IpAddress
		{
			get
			{
				lock (_lock)
				{
					return _ipAddress;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_ipAddress != value)
					{
						_ipAddress = value;
						MarkDirty();
					}
				}
			}
		}

		public string MacAddress
		{
			get
			{
				lock (_lock)
				{
					return _macAddress;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_macAddress != value)
					{
						_macAddress = value;
						MarkDirty();
					}
				}
			}
		}

		public bool IsDisplayConnected
		{
			get
			{
				lock (_lock)
				{
					return _isDisplayConnected;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_isDisplayConnected != value)
					{
						_isDisplayConnected = value;
						MarkDirty();
					}
				}
			}
		}

		/// <summary>
		/// Starts true, so a new status reports the display as powered on until it is told
		/// otherwise.
		/// </summary>
		bool _isDisplayPoweredOn = true;

		public bool IsDisplayPoweredOn
		{
			get
			{
				lock (_lock)
				{
					return _isDisplayPoweredOn;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_isDisplayPoweredOn != value)
					{
						_isDisplayPoweredOn = value;
						MarkDirty();
					}
				}
			}
		}

		public string MonitorSerialNumber
		{
			get
			{
				lock (_lock)
				{
					return _monitorSerialNumber;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_monitorSerialNumber != value)
					{
						_monitorSerialNumber = value;
						MarkDirty();
					}
				}
			}
		}

		DateTime _playLogUploadTime = DateTime.MinValue;

		public DateTime PlayLogUploadTime
		{
			get
			{
				lock (_lock)
				{
					return _playLogUploadTime.ToUniversalTime();
				}
			}
			set
			{
				// Converted to UTC before the comparison, so the same instant passed as local or
				// UTC time is stored as one value and doesn't re-mark dirty. ToUniversalTime
				// treats an Unspecified-kind value as local.
				value = value.ToUniversalTime();
				lock (_lock)
				{
					if (_playLogUploadTime != value)
					{
						_playLogUploadTime = value;
						MarkDirty();
					}
				}
			}
		}

		DateTime _statusUploadTime = DateTime.MinValue;

		public DateTime StatusUploadTime
		{
			get
			{
				lock (_lock)
				{
					return _statusUploadTime.ToUniversalTime();
				}
			}
			set
			{
				value = value.ToUniversalTime();
				lock (_lock)
				{
					if (_statusUploadTime != value)
					{
						_statusUploadTime = value;
						MarkDirty();
					}
				}
			}
		}

		public string Version
		{
			get
			{
				lock (_lock)
				{
					return _version;
				}
			}
			set
			{
				lock (_lock)
				{
					// Unlike the other setters, this one assigns and marks dirty even when the
					// value is unchanged, so every Assign call that sets Version leaves the status
					// dirty.
					_version = value;
					MarkDirty();
				}
			}
		}

		DateTime _whenSoftwareUpdateLastChecked = DateTime.MinValue;

		public DateTime WhenSoftwareUpdateLastChecked
		{
			get
			{
				lock (_lock)
				{
					return _whenSoftwareUpdateLastChecked;
				}
			}
			set
			{
				value = value.ToUniversalTime();
				lock (_lock)
				{
					if (_whenSoftwareUpdateLastChecked != value)
					{
						_whenSoftwareUpdateLastChecked = value;
						MarkDirty();
					}
				}
			}
		}

		public string SoftwareUpdateWorkingDirectory
		{
			get
			{
				lock (_lock)
				{
					return _softwareUpdateWorkingDirectory;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_softwareUpdateWorkingDirectory != value)
					{
						_softwareUpdateWorkingDirectory = value;
						MarkDirty();
					}
				}
			}
		}

		DateTime _whenLogsLastSent = DateTime.MinValue;

		public DateTime WhenLogsLastSent
		{
			get
			{
				lock (_lock)
				{
					return _whenLogsLastSent;
				}
			}
			set
			{
				value = value.ToUniversalTime();
				lock (_lock)
				{
					if (_whenLogsLastSent != value)
					{
						_whenLogsLastSent = value;
						MarkDirty();
					}
				}
			}
		}

		public SignageStatusUnsupportedContent[] UnsupportedContent
		{
			get
			{
				lock(_lock)
				{
					return _unsupportedContent;
				}
			}
			set
			{
				// Null and empty arrays both mean there is no unsupported content and are stored
				// as null. For example, assigning an empty array when the field is already null
				// changes nothing and leaves the dirty flag alone.
				if (value != null && value.Length > 0)
				{
					lock (_lock)
					{
						// Compares element by element, so a new array with equal elements keeps
						// the old reference and doesn't mark dirty. A differing array is stored as
						// given, not copied.
						if (_unsupportedContent is null || !_unsupportedContent.SequenceEqual(value))
						{
							_unsupportedContent = value;
							MarkDirty();
						}
					}
				}
				else
				{
					lock (_lock)
					{
						if (!(_unsupportedContent is null))
						{
							_unsupportedContent = null;
							MarkDirty();
						}
					}
				}
			}
		}

		public PlayerPlatform PlayerPlatform
		{
			get
			{
				// Always reports the same fixed platform, and the setter discards whatever value
				// is assigned.
				return PlayerPlatform.Windows;
			}
			set
			{
				// do nothing. added to allow cloud call to set to platform of sign
			}
		}

		/// <summary>
		/// Starts as "Expired" until a caller or Assign supplies a state.
		/// </summary>
		string _licenseState = "Expired";

		public string LicenseState
		{
			get
			{
				lock (_lock)
				{
					return _licenseState;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_licenseState != value)
					{
						_licenseState = value;
						MarkDirty();
					}
				}
			}
		}

		DateTime _whenLogsLastSentToZalvatroCloud = DateTime.MinValue;

		/// <summary>
		/// A second log-send timestamp, normalized to UTC on both get and set like the upload
		/// times.
		/// </summary>
		public DateTime WhenLogsLastSentToZalvatroCloud
		{
			get
			{
				lock (_lock)
				{
					return _whenLogsLastSentToZalvatroCloud.ToUniversalTime();
				}
			}
			set
			{
				value = value.ToUniversalTime();
				lock (_lock)
				{
					if (_whenLogsLastSentToZalvatroCloud != value)
					{
						_whenLogsLastSentToZalvatroCloud = value;
						MarkDirty();
					}
				}
			}
		}

		public virtual void Assign(DeviceStatus source)
		{
			// Copying from itself would clear ProcessedCommands and then copy from the now-empty
			// dictionary, losing every entry, so self-assignment returns at once.
			if (ReferenceEquals(this, source))
			{
				return;
			}

			// Each line goes through a property setter, so only changed values mark dirty, except
			// Version, which always does. Nothing in this method clears the dirty flag.
			LicenseState = source.LicenseState;
			HostName = source.HostName;
			IpAddress = source.IpAddress;
			CloudDeviceId = source.CloudDeviceId;
			CloudDeviceName = source.CloudDeviceName;
			IsDisplayConnected = source.IsDisplayConnected;
			IsDisplayPoweredOn = source.IsDisplayPoweredOn;
			MacAddress = source.MacAddress;
			MonitorSerialNumber = source.MonitorSerialNumber;
			PlayLogUploadTime = source.PlayLogUploadTime;
			StatusUploadTime = source.StatusUploadTime;
			UnsupportedContent = source.UnsupportedContent;
			Version = source.Version;
			WhenSoftwareUpdateLastChecked = source.WhenSoftwareUpdateLastChecked;
			SoftwareUpdateWorkingDirectory = source.SoftwareUpdateWorkingDirectory;
			WhenLogsLastSent = source.WhenLogsLastSent;
			WhenLogsLastSentToZalvatroCloud = source.WhenLogsLastSentToZalvatroCloud;

			//	Deep copy (not copying by reference).
			if (ProcessedCommands.Count != source.ProcessedCommands.Count || source.ProcessedCommands.Any(kvp => !ProcessedCommands.TryGetValue(kvp.Key, out var command) || command?.ExpirationDate != kvp.Value?.ExpirationDate))
			{
				// Marks dirty only when the key sets or any expiration date differ. For example,
				// identical ids and dates in both leave the flag untouched even though the
				// dictionary is rebuilt below.
				MarkDirty();
			}
			ProcessedCommands.Clear();
			foreach (var kvp in source.ProcessedCommands)
			{
				// Entries are copied into this dictionary, but each ProcessedCommand object is
				// shared with the source rather than cloned.
				ProcessedCommands[kvp.Key] = kvp.Value;
			}

			//	Deep copy (not copying by reference).
			if (!ZalvaTro.Base.EqualsHelpers.DictionaryEquals(CloudLabels, source.CloudLabels))
			{
				MarkDirty();
			}
			// Clear and copy write straight into the existing dictionary instead of going through
			// the setter, so the dirty decision made above stands.
			CloudLabels.Clear();
			foreach (var kvp in source.CloudLabels)
			{
				CloudLabels[kvp.Key] = kvp.Value;
			}

			// Copied last; its setter marks dirty only if the flag differs.
			CloudLabelsInitialized = source.CloudLabelsInitialized;
		}

		/// <summary>
		/// Makes this status's dirty flag match the source's, overriding whatever Assign set. For
		/// example, if the source is clean and only the host name differed, Assign marks dirty and
		/// then MarkClean clears it.
		/// </summary>
		public void AssignAndInheritDirty(DeviceStatus source)
		{
			Assign(source);
			if (source.IsDirty)
			{
				MarkDirty();
			}
			else
			{
				MarkClean();
			}
		}

		/// <summary>
		/// Copies only the fields that a SignageStatus carries; cloud identity, labels, processed
		/// commands, license state and upload times are left as they are.
		/// </summary>
		public virtual void Assign(SignageStatus source)
		{
			HostName = source.HostName;
			IpAddress = source.IpAddress;
			IsDisplayConnected = source.DisplayConnected;
			IsDisplayPoweredOn = source.DisplayPowerOn;
			MacAddress = source.MacAddress;
			MonitorSerialNumber = source.MonitorSerialNumber;
			// ToArray gives this status its own array; a null source list becomes null, which the
			// setter treats as clearing the content.
			UnsupportedContent = source.UnsupportedContent?.ToArray();
			Version = source.Version;
			WhenSoftwareUpdateLastChecked = source.WhenSoftwareUpdateLastChecked;
			WhenLogsLastSent = source.WhenLogsLastSent;
		}

		/// <summary>
		/// Takes only the two upload times, each normalized to UTC by its setter.
		/// </summary>
		public virtual void Assign(SignageServerSettings source)
		{
			PlayLogUploadTime = source.PlayLogUploadTime;
			StatusUploadTime = source.StatusUploadTime;
		}
	}
}
