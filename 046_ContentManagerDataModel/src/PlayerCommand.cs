/*
 * Defines the abstract base for commands sent to players, together with a static catalogue of
 * which commands exist and which platforms may receive them. AllCommands finds concrete command
 * classes by reflection and adds name-only entries for commands that have no class.
 * GetSupportedCommands filters that catalogue twice: first by a platform exclude list, then by a
 * per-platform map of excluded command names. CreatePlayerCommand turns a name into a class
 * instance, or into a PlayerCommandGeneral when no class matches, then sets its expiration and
 * copies attributes into the string dictionary that XML serialization reaches through
 * SerializableAttributes. Command files get unique names from a locked serial counter, and the
 * password of one general command is transformed in place by the Encrypt/Decrypt pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ContentManager.Util;
using static ContentManager.DataModel.PlayerCommandBehavior;

namespace ContentManager.DataModel;

#nullable enable

/// <summary>
///     Base class for player commands.
/// </summary>
[Serializable]
[XmlInclude(typeof(PlayerCommandDisableAutoDisplayPower))]
[XmlInclude(typeof(PlayerCommandDisableAutoReboot))]
[XmlInclude(typeof(PlayerCommandEnableAutoReboot))]
[XmlInclude(typeof(PlayerCommandReboot))]
[XmlInclude(typeof(PlayerCommandRefreshStatus))]
[XmlInclude(typeof(PlayerCommandSetAutoRebootTime))]
[XmlInclude(typeof(PlayerCommandSetDisplayOffEnd))]
[XmlInclude(typeof(PlayerCommandSetDisplayOffStart))]
[XmlInclude(typeof(PlayerCommandRs232))]
[XmlInclude(typeof(PlayerCommandDisableCheckForUpdate))]
[XmlInclude(typeof(PlayerCommandEnableCheckForUpdate))]
[XmlInclude(typeof(PlayerCommandSetCheckForUpdateTime))]
[XmlInclude(typeof(PlayerCommandCheckForUpdate))]
[XmlInclude(typeof(PlayerCommandSetTickerMetrics))]
[XmlInclude(typeof(PlayerCommandSetConfigurationHotSpot))]
[XmlInclude(typeof(PlayerCommandSetAccessCode))]
[XmlInclude(typeof(PlayerCommandRenewLicense))]
[XmlInclude(typeof(PlayerCommandOverrideChannel))]
[XmlInclude(typeof(PlayerCommandUpdateProgressiveData))]
[XmlInclude(typeof(PlayerCommandSendLogs))]
[XmlInclude(typeof(PlayerCommandSendReaderId))]
[XmlInclude(typeof(PlayerCommandGeneral))]
public abstract class PlayerCommand
{
    #region Static fields

    /// <summary>
    /// Seeded from the UTC tick count when the type is initialized, so a later process run starts
    /// its serials above an earlier run's as long as the clock has moved forward. It is private and
    /// only GetCommandFileName changes it, always while holding _lock.
    /// </summary>
    private static long _commandSerial = DateTime.UtcNow.Ticks;
    /// <summary>
    /// Makes reading, bumping and checking the serial in GetCommandFileName one step, so two
    /// threads calling at once cannot both start from the same serial and receive the same name.
    /// </summary>
    private static readonly object _lock = new object();

    /// <summary>
    /// Attribute key that holds the command's target device. TryGetDeviceAttribute reads it and
    /// AttributesWithoutDevice strips it from its copy, so key equality follows Event.Comparer in
    /// both.
    /// </summary>
    public const string AttributeKeyDevice = "_Device";

    /// <summary>
    /// A command file name is prefix + serial + suffix; for example, serial 42 gives
    /// "Command-42.xml".
    /// </summary>
    public const string CommandFileNamePrefix = "Command-";
    public const string CommandFileNameSuffix = ".xml";

    /// <summary>
    /// Both the encrypt and the decrypt path in CryptAttributes pass this same constant to CryptNew
    /// as the second argument, so the two paths use an identical second argument.
    /// </summary>
    private const string _developers = "ATTRIBUTE_KEY_PLACEHOLDER";

    /// <summary>
    /// Lazily filled cache for GetSupportedPlatforms. It stays null until that method's first call.
    /// </summary>
    private static ISet<PlayerPlatform>? _supportedPlatforms;

    /// <summary>
    /// Lazily filled cache for GetSupportedCommandPlatforms, which filters with the longer command
    /// exclude list rather than DefaultPlatformExcludeList.
    /// </summary>
    private static ISet<PlayerPlatform>? _supportedCommandsPlatforms;

    /// <summary>
    /// Platforms dropped from GetSupportedPlatforms. The command exclude list below also starts
    /// from this list, so a platform added here disappears from both results.
    /// </summary>
    private static readonly IList<PlayerPlatform>
        DefaultPlatformExcludeList = new List<PlayerPlatform>
        {
            PlayerPlatform.Linux,
            PlayerPlatform.Windows_Mcp
        };

    /// <summary>
    /// Static field initializers run in textual order, so DefaultPlatformExcludeList must stay
    /// declared above this field; otherwise it would still be null when the List constructor copies
    /// it. Union removes duplicates and is evaluated lazily, but GetSupportedCommandPlatforms
    /// copies the result into a set once.
    /// </summary>
    private static readonly IEnumerable<PlayerPlatform> CommandsDefaultPlatformExcludeList =
        new List<PlayerPlatform>(DefaultPlatformExcludeList)
            .Union(
                new List<PlayerPlatform>
                {
                    PlayerPlatform.Android,
                    PlayerPlatform.iOS,
                    PlayerPlatform.Mac
                }
            );

    /// <summary>
    /// Command names hidden from GetSupportedCommands, keyed by platform. A platform with no key
    /// here has nothing excluded by name. nameof entries give class names, the same form
    /// GetCommandName reports for class-based commands, while constant entries name the class-less
    /// commands. The HashSet default comparer is ordinal and case-sensitive, so a name must match
    /// exactly. The constants can be referenced before their declarations below because consts are
    /// compile-time values and do not depend on initializer order.
    /// </summary>
    private static readonly IDictionary<PlayerPlatform, ISet<string>> CommandsDefaultCommandsExcludeMap =
        new Dictionary<PlayerPlatform, ISet<string>>
        {
            {
                PlayerPlatform.Windows,
                new HashSet<string>
                {
                    CommandNameConfigureDeployment,
                    CommandNameSetSoftwareUpdateCheckUrl,
                    CommandNameSetSoftwareUpdateCheckTime,
                    CommandNameSetDisplayOrientation,
                    CommandNameConfigureServicesProperties,
                    CommandNameRemoveAccessCode,
                    CommandNameEnableDisplayTimers,
                    CommandNameDisableDisplayTimers,
                    CommandNameAddDisplayTimer,
                    CommandNameDeleteDisplayTimer,
                    CommandNameDeleteAllDisplayTimers,
                    CommandNameEnableStatusUpload,
                    CommandNameDisableStatusUpload,
                    CommandNameSetStatusUploadTime,
                    CommandNameEnableScreenshotUpload,
                    CommandNameDisableScreenshotUpload,
                    CommandNameSetScreenshotUploadTime,
                    CommandNameEnableLogsUpload,
                    CommandNameDisableLogsUpload,
                    CommandNameSetLogsUploadTime,
                    CommandNameEnableDailyReboot,
                    CommandNameDisableDailyReboot,
                    CommandNameSetDailyRebootTime,
                    CommandNameEnableFirmwareUpdateCheck,
                    CommandNameDisableFirmwareUpdateCheck,
                    CommandNameCheckFirmwareUpdate,
                    CommandNameSetFirmwareUpdateCheckUrl,
                    CommandNameSetFirmwareUpdateCheckTime
                }
            },
            {
                PlayerPlatform.Web,
                new HashSet<string>
                {
                    nameof(PlayerCommandSetSettingByRs232),
                    nameof(PlayerCommandSetMonitorInput),
                    nameof(PlayerCommandCheckForUpdate),
                    nameof(PlayerCommandDisableCheckForUpdate),
                    nameof(PlayerCommandEnableCheckForUpdate),
                    nameof(PlayerCommandSetAccessCode),
                    nameof(PlayerCommandSetCheckForUpdateTime),
                    nameof(PlayerCommandSetConfigurationHotSpot),
                    nameof(PlayerCommandDisableAutoDisplayPower),
                    nameof(PlayerCommandDisableAutoReboot),
                    nameof(PlayerCommandDisplayOff),
                    nameof(PlayerCommandDisplayOn),
                    nameof(PlayerCommandEnableAutoDisplayPower),
                    nameof(PlayerCommandEnableAutoReboot),
                    nameof(PlayerCommandReboot),
                    nameof(PlayerCommandSetAutoRebootTime),
                    nameof(PlayerCommandSetDisplayOffEnd),
                    nameof(PlayerCommandSetDisplayOffStart),
                    nameof(PlayerCommandSetVolume),
                    CommandNameAutoAdjustDisplay,
                    CommandNameSetSoftwareUpdateCheckUrl,
                    CommandNameSetSoftwareUpdateLocation,
                    CommandNameStoreData,
                    CommandNameUploadScreenshot,
                    CommandNameConfigureDeploymentProperties,
                    CommandNameConfigureLogScreenshot,
                    CommandNameConfigureUploadScreenshot,
                    CommandNameConfigureMulticast,
                    CommandNameConfigureWatchMemoryUsage,
                    CommandNameConfigurePlayerRestart,
                    CommandNameSendInstallerParameters,
                    CommandNameSetSoftwareUpdateCheckTime,
                    CommandNameSetDisplayOrientation,
                    CommandNameConfigureServicesProperties,
                    CommandNameRemoveAccessCode,
                    CommandNameEnableDisplayTimers,
                    CommandNameDisableDisplayTimers,
                    CommandNameAddDisplayTimer,
                    CommandNameDeleteDisplayTimer,
                    CommandNameDeleteAllDisplayTimers,
                    CommandNameEnableStatusUpload,
                    CommandNameDisableStatusUpload,
                    CommandNameSetStatusUploadTime,
                    CommandNameEnableScreenshotUpload,
                    CommandNameDisableScreenshotUpload,
                    CommandNameSetScreenshotUploadTime,
                    CommandNameEnableLogsUpload,
                    CommandNameDisableLogsUpload,
                    CommandNameSetLogsUploadTime,
                    CommandNameEnableDailyReboot,
                    CommandNameDisableDailyReboot,
                    CommandNameSetDailyRebootTime,
                    CommandNameEnableFirmwareUpdateCheck,
                    CommandNameDisableFirmwareUpdateCheck,
                    CommandNameCheckFirmwareUpdate,
                    CommandNameSetFirmwareUpdateCheckUrl,
                    CommandNameSetFirmwareUpdateCheckTime,
                    CommandNameActivateCloudLicense,
                    CommandNameSendLogsToCloud,
                    CommandNameEnableResizeWorkaround,
                    CommandNameDisableResizeWorkaround,
                    CommandNameEnableClippingWorkaround,
                    CommandNameDisableClippingWorkaround
                }
            },
            {
                PlayerPlatform.BrightSign,
                new HashSet<string>
                {
                    nameof(PlayerCommandDisableAutoReboot),
                    nameof(PlayerCommandEnableAutoReboot),
                    nameof(PlayerCommandEnableAutoDisplayPower),
                    nameof(PlayerCommandDisableAutoDisplayPower),
                    nameof(PlayerCommandSetSettingByRs232),
                    nameof(PlayerCommandSetMonitorInput),
                    nameof(PlayerCommandSetCheckForUpdateTime),
                    nameof(PlayerCommandSetConfigurationHotSpot),
                    nameof(PlayerCommandSetAutoRebootTime),
                    nameof(PlayerCommandSetDisplayOffEnd),
                    nameof(PlayerCommandSetDisplayOffStart),
                    nameof(PlayerCommandSetVolume),
                    CommandNameAutoAdjustDisplay,
                    CommandNameStopPlayer,
                    CommandNameStoreData,
                    CommandNameConfigureDeploymentProperties,
                    CommandNameConfigureLogScreenshot,
                    CommandNameConfigurePlaylogUploadInterval,
                    CommandNameConfigureUploadScreenshot,
                    CommandNameConfigureMulticast,
                    CommandNameConfigureWatchMemoryUsage,
                    CommandNameSetSoftwareUpdateLocation,
                    CommandNameConfigurePlayerRestart,
                    CommandNameSendInstallerParameters,
                    CommandNameSetStatusUploadInterval,
                    CommandNameActivateCloudLicense,
                    CommandNameSendLogsToCloud,
                    CommandNameEnableResizeWorkaround,
                    CommandNameDisableResizeWorkaround,
                    CommandNameEnableClippingWorkaround,
                    CommandNameDisableClippingWorkaround
                }
            },
            {
                PlayerPlatform.LG,
                new HashSet<string>
                {
                    nameof(PlayerCommandDisableAutoReboot),
                    nameof(PlayerCommandEnableAutoReboot),
                    nameof(PlayerCommandEnableAutoDisplayPower),
                    nameof(PlayerCommandDisableAutoDisplayPower),
                    nameof(PlayerCommandSetSettingByRs232),
                    nameof(PlayerCommandSetMonitorInput),
                    nameof(PlayerCommandSetCheckForUpdateTime),
                    nameof(PlayerCommandSetConfigurationHotSpot),
                    nameof(PlayerCommandSetAutoRebootTime),
                    nameof(PlayerCommandSetDisplayOffEnd),
                    nameof(PlayerCommandSetDisplayOffStart),
                    CommandNameAutoAdjustDisplay,
                    CommandNameStopPlayer,
                    CommandNameStoreData,
                    CommandNameConfigureDeploymentProperties,
                    CommandNameConfigureLogScreenshot,
                    CommandNameConfigurePlaylogUploadInterval,
                    CommandNameConfigureUploadScreenshot,
                    CommandNameConfigureMulticast,
                    CommandNameConfigureWatchMemoryUsage,
                    CommandNameSetSoftwareUpdateLocation,
                    CommandNameConfigurePlayerRestart,
                    CommandNameSendInstallerParameters,
                    CommandNameSetStatusUploadInterval,
                    CommandNameActivateCloudLicense,
                    CommandNameSendLogsToCloud,
                    CommandNameEnableResizeWorkaround,
                    CommandNameDisableResizeWorkaround,
                    CommandNameEnableClippingWorkaround,
                    CommandNameDisableClippingWorkaround
                }
            },
            {
                PlayerPlatform.Samsung,
                new HashSet<string>
                {
                    nameof(PlayerCommandDisableAutoReboot),
                    nameof(PlayerCommandEnableAutoReboot),
                    nameof(PlayerCommandEnableAutoDisplayPower),
                    nameof(PlayerCommandDisableAutoDisplayPower),
                    nameof(PlayerCommandSetSettingByRs232),
                    nameof(PlayerCommandSetMonitorInput),
                    nameof(PlayerCommandSetCheckForUpdateTime),
                    nameof(PlayerCommandSetConfigurationHotSpot),
                    nameof(PlayerCommandSetAutoRebootTime),
                    nameof(PlayerCommandSetDisplayOffEnd),
                    nameof(PlayerCommandSetDisplayOffStart),
                    CommandNameAutoAdjustDisplay,
                    CommandNameStopPlayer,
                    CommandNameStoreData,
                    CommandNameConfigureDeploymentProperties,
                    CommandNameConfigureLogScreenshot,
                    CommandNameConfigurePlaylogUploadInterval,
                    CommandNameConfigureUploadScreenshot,
                    CommandNameConfigureMulticast,
                    CommandNameConfigureWatchMemoryUsage,
                    CommandNameSetSoftwareUpdateLocation,
                    CommandNameConfigurePlayerRestart,
                    CommandNameSendInstallerParameters,
                    CommandNameSetStatusUploadInterval,
                    CommandNameActivateCloudLicense,
                    CommandNameSendLogsToCloud,
                    CommandNameEnableResizeWorkaround,
                    CommandNameDisableResizeWorkaround,
                    CommandNameEnableClippingWorkaround,
                    CommandNameDisableClippingWorkaround
                }
            }
        };

    /// <summary>
    /// Returns a bare file name, not the full path, that does not yet exist in the given directory.
    /// Nothing is created on disk, so the existence check here and the caller's later write are
    /// separate steps.
    /// </summary>
    public static string GetCommandFileName(string directory)
    {
        lock (_lock)
        {
            // Incrementing before use gives every call a new serial, even when the name from the
            // previous call was never written.
            _commandSerial++;
            var fileName     = CommandFileName(_commandSerial);
            var fileFullName = Path.Combine(directory, fileName);

            // When a file with the candidate name already exists, the serial jumps forward by a
            // random step and the check repeats until no file with that name is present.
            while (File.Exists(fileFullName))
            {
                var random = new Random((int)DateTime.Now.Ticks);
                _commandSerial += random.Next() * 100 + 1;

                fileName     = CommandFileName(_commandSerial);
                fileFullName = Path.Combine(directory, fileName);
            }

            // Only the name is returned; the caller combines it with the directory again if it
            // needs the full path.
            return fileName;
        }
    }

    /// <summary>
    /// Formatting helper that GetCommandFileName relies on, so every command file name built from a
    /// serial has the same prefix and suffix.
    /// </summary>
    public static string CommandFileName(long serial) =>
        CommandFileNamePrefix + serial + CommandFileNameSuffix;

    /// <summary>
    /// Returns every PlayerPlatform value except those in CommandsDefaultPlatformExcludeList. The
    /// set is built on the first call, and every later call returns the same instance, so a caller
    /// that modifies it changes what all later callers see.
    /// </summary>
    public static ISet<PlayerPlatform> GetSupportedCommandPlatforms()
    {
        if (_supportedCommandsPlatforms == null)
        {
            // Copying the exclude list into a HashSet gives constant-time Contains inside the
            // filter below.
            HashSet<PlayerPlatform> excludePlatforms =
                new(CommandsDefaultPlatformExcludeList);

            // Enum.GetValues lists every declared value, so a platform newly added to
            // PlayerPlatform is supported by default unless it is also added to the exclude list.
            _supportedCommandsPlatforms = new HashSet<PlayerPlatform>
                (
                    new List<PlayerPlatform>
                        (
                            Enum.GetValues(typeof(PlayerPlatform))
                               .Cast<PlayerPlatform>()
                        )
                       .Where
                            (
                                platform => !excludePlatforms.Contains(platform)
                            )
                );
        }

        return _supportedCommandsPlatforms;
    }

    /// <summary>
    /// Works like GetSupportedCommandPlatforms but filters with the shorter
    /// DefaultPlatformExcludeList. Android, iOS and Mac therefore appear in this set but not in the
    /// command-platform set.
    /// </summary>
    public static ISet<PlayerPlatform> GetSupportedPlatforms()
    {
        // The set is built on the first call and then reused; the same instance is handed to every
        // caller.
        if (_supportedPlatforms is null)
        {
            HashSet<PlayerPlatform> excludePlatforms =
                new(DefaultPlatformExcludeList);

            _supportedPlatforms = new HashSet<PlayerPlatform>
                (
                    new List<PlayerPlatform>
                        (
                            Enum.GetValues(typeof(PlayerPlatform))
                               .Cast<PlayerPlatform>()
                        )
                       .Where
                            (
                                platform => !excludePlatforms.Contains(platform)
                            )
                );
        }

        return _supportedPlatforms;
    }

    /// <summary>
    ///     Gets the supported command names supported by the specified <paramref name="platform" />.
    /// </summary>
    public static ISet<string> GetSupportedCommands
        (PlayerPlatform platform)
    {
        // AllCommands repeats its reflection scan on every call, and this filter runs lazily, only
        // when the final set is built below.
        var commandTypes = AllCommands()
                          .Where
                               (
                                   // PlayerCommandUpdateProgressiveData should not be available as a command type
                                   c => c.Type != typeof(PlayerCommandUpdateProgressiveData)
                               );

        // A platform must be in the command-platform set before any command is offered for it,
        // regardless of the exclude map.
        var platforms          = GetSupportedCommandPlatforms();
        // Starting with an empty set means a supported platform without an entry in the exclude
        // map keeps the full catalogue.
        ISet<string> excludeCommands = new HashSet<string>();

        // For example, Mac is in CommandsDefaultPlatformExcludeList, so it skips this block and
        // gets the empty set below.
        if (platforms.Contains(platform))
        {
            if (CommandsDefaultCommandsExcludeMap.ContainsKey(platform))
            {
                // This is the shared static set from the map; it is only read here, never changed.
                excludeCommands = CommandsDefaultCommandsExcludeMap[platform];
            }

            // A new set is built on every call, and duplicate names collapse into one entry. For
            // example, for Windows "StopPlayer" stays in the result, while "EnableDailyReboot" is
            // removed because the Windows entry lists it.
            return new HashSet<string>
                (
                    commandTypes
                       .Where(command => !excludeCommands.Contains(command.CommandName))
                       .Select(command => command.CommandName)
                );
        }

        // Excluded platforms such as Linux, Windows_Mcp, Android, iOS and Mac get an empty set
        // rather than null, so callers can enumerate the result without a null check.
        return new HashSet<string>();
    }

    /// <summary>
    /// Resolves a class name to a type in the assembly that declares PlayerCommand, and returns
    /// null when no type matches. The lookup is not limited to PlayerCommand subclasses.
    /// </summary>
    private static Type? OldPlayerCommandType(string className)
    {
        var t = typeof(PlayerCommand);
        var assembly = Assembly.GetAssembly(t);

        // A name that already starts with the namespace is used unchanged. Otherwise the namespace
        // is put in front, so "X" becomes "ContentManager.DataModel.X".
        if (!className.StartsWith(t.Namespace!))
        {
            // Not namespace qualified
            className = t.Namespace + "." + className;
        }

        // Assembly.GetType with a single argument returns null instead of throwing when nothing
        // matches, and it compares names case-sensitively.
        return assembly.GetType(className);
    }

    /// <summary>
    /// Base factory that the two attribute-taking overloads below both call first. It decides
    /// between a class-based command and a PlayerCommandGeneral, then sets the expiration.
    /// </summary>
    public static PlayerCommand CreatePlayerCommand
    (
        string    commandName,
        TimeSpan  timeToLive,
        bool checkOldStylePrefix
    )
    {
        // For backwards compatibility: 2.2 and earlier commands began with "PlayerCommand";
        // 2.3 and beyond do not.
        var oldCommandName = commandName;

        // The prefix is added only when the caller asks for it and the name does not already carry
        // it. Otherwise the name goes to the type lookup exactly as given.
        if (checkOldStylePrefix && !oldCommandName.StartsWith(PlayerCommandPrefix))
        {
            oldCommandName = PlayerCommandPrefix + oldCommandName;
        }

        var commandType = OldPlayerCommandType(oldCommandName);
        // When a type is found, it is built through its parameterless constructor and cast to
        // PlayerCommand. Otherwise a PlayerCommandGeneral is built with the original name, so a
        // prefix added above never becomes part of a general command's name.
        var command = commandType != null
                          ? (PlayerCommand)Activator.CreateInstance(commandType)!
                          : new PlayerCommandGeneral(commandName);

        // Replaces the one-hour default set by the ExpirationDate initializer, using UTC like that
        // default. A zero timeToLive gives a command that expires as it is created.
        command.ExpirationDate = DateTime.UtcNow + timeToLive;
        // Commands made by this factory always report an expiration. Directly constructed ones
        // keep false until it is set.
        command.HasExpirationDate = true;
        return command;
    }

    public static PlayerCommand CreatePlayerCommand
    (
        string commandName,
        TimeSpan timeToLive,
        IDictionary<string, string>? attributes,
        bool checkOldStylePrefix
    )
    {
        var command = CreatePlayerCommand(commandName, timeToLive, checkOldStylePrefix);

        if (attributes != null)
        {
            foreach (var kvp in attributes)
            {
                // The indexer is used instead of Add, so a key the new command already holds is
                // overwritten instead of throwing. Among equal keys in the input, the last one
                // written wins.
                command.Attributes[kvp.Key] = kvp.Value;
            }
        }

        return command;
    }

    public static PlayerCommand CreatePlayerCommand
    (
        string commandName,
        TimeSpan timeToLive,
        NameValueCollection? attributes,
        bool checkOldStylePrefix
    )
    {
        var command = CreatePlayerCommand(commandName, timeToLive, checkOldStylePrefix);

        if (attributes != null)
        {
            // For a key stored with several values, the NameValueCollection indexer returns them
            // joined by commas, so they arrive as one attribute string.
            foreach (var key in attributes.AllKeys)
            {
                command.Attributes[key!] = attributes[key];
            }
        }

        return command;
    }

    #endregion

    #region Predefined command names

    /// <summary>
    /// These names identify commands that have no class of their own. AllCommands uses them as
    /// PlayerCommandType names, and the exclude map lists them. Changing a value changes the name
    /// that players and stored commands must match.
    /// </summary>
    public const string CommandNameStopPlayer                     = "StopPlayer";
    /// <summary>
    /// The string value differs from the constant's name. Lookups and exclusions compare the string
    /// value, not the identifier.
    /// </summary>
    public const string CommandNameAutoAdjustDisplay              = "AutoCalibrateDisplay";
    public const string CommandNameSetSoftwareUpdateLocation      = "SetSoftwareUpdateLocation";
    public const string CommandNameStoreData                      = "StoreData";
    public const string CommandNameUploadStatus                   = "UploadStatus";
    public const string CommandNameSetStatusUploadInterval        = "SetStatusUploadInterval";
    public const string CommandNameSetHotSpots                    = "SetHotSpots";
    public const string CommandNameRunScript                      = "RunScript";
    public const string CommandNameUploadScreenshot               = "UploadScreenshot";
    public const string CommandNameSetDeploymentPollingInterval   = "SetDeploymentPollingInterval";
    public const string CommandNameConfigureDeploymentProperties  = "ConfigureDeploymentProperties";
    public const string CommandNameConfigureLogScreenshot         = "ConfigureLogScreenshot";
    public const string CommandNameConfigureUploadLogs            = "ConfigureUploadLogs";
    public const string CommandNameConfigureUploadScreenshot      = "ConfigureUploadScreenshot";
    public const string CommandNameConfigureCommandPolling        = "ConfigureCommandPolling";
    public const string CommandNameCheckDeployment                = "CheckDeployment";
    public const string CommandNameConfigurePlaylogUploadInterval = "ConfigurePlaylogUploadInterval";
    public const string CommandNameConfigureMulticast             = "ConfigureMulticast";
    public const string CommandNameConfigureWatchMemoryUsage      = "ConfigureWatchMemoryUsage";
    public const string CommandNameConfigurePlayerRestart         = "ConfigurePlayerRestart";
    public const string CommandNameRestartPlayer                  = "RestartPlayer";
    public const string CommandNameSendInstallerParameters        = "SendInstallerParameters";
    public const string CommandNameClearCache                     = "ClearCache";
    public const string CommandNameClearLogs                      = "ClearLogs";
    public const string CommandNameDeletePersistentVariables      = "DeletePersistentVariables";
    public const string CommandNameSetVariable                    = "SetVariable";
    public const string CommandNameActivateCloudLicense           = "ActivateCloudLicense";
    public const string CommandNameSendLogsToCloud                = "SendLogsToCloud";
    public const string CommandNameEnableResizeWorkaround         = "EnableResizeWorkaround";
    public const string CommandNameDisableResizeWorkaround        = "DisableResizeWorkaround";
    public const string CommandNameEnableClippingWorkaround       = "EnableClippingWorkaround";
    public const string CommandNameDisableClippingWorkaround      = "DisableClippingWorkaround";

    /// <summary>
    /// Used both in AllCommands and in the Windows exclude entry, so that platform never lists this
    /// command.
    /// </summary>
    public const string CommandNameConfigureDeployment = "ConfigureDeployment";

    public const string CommandNameSetSoftwareUpdateCheckTime      = "SetSoftwareUpdateCheckTime";
    public const string CommandNameSetDisplayOrientation           = "SetDisplayOrientation";
    public const string CommandNameConfigureServicesProperties     = "ConfigureServicesProperties";
    public const string CommandNameRemoveAccessCode                = "RemoveAccessCode";
    public const string CommandNameEnableDisplayTimers             = "EnableDisplayTimers";
    public const string CommandNameDisableDisplayTimers            = "DisableDisplayTimers";
    public const string CommandNameAddDisplayTimer                 = "AddDisplayTimer";
    public const string CommandNameDeleteDisplayTimer              = "DeleteDisplayTimer";
    public const string CommandNameDeleteAllDisplayTimers          = "DeleteAllDisplayTimers";
    public const string CommandNameEnableStatusUpload              = "EnableStatusUpload";
    public const string CommandNameDisableStatusUpload             = "DisableStatusUpload";
    public const string CommandNameSetStatusUploadTime             = "SetStatusUploadTime";
    public const string CommandNameEnableScreenshotUpload          = "EnableScreenshotUpload";
    public const string CommandNameDisableScreenshotUpload         = "DisableScreenshotUpload";
    public const string CommandNameSetScreenshotUploadTime         = "SetScreenshotUploadTime";
    public const string CommandNameEnableLogsUpload                = "EnableLogsUpload";
    public const string CommandNameDisableLogsUpload               = "DisableLogsUpload";
    public const string CommandNameSetLogsUploadTime               = "SetLogsUploadTime";
    public const string CommandNameSetSoftwareUpdateCheckUrl       = "SetSoftwareUpdateCheckUrl";
    public const string CommandNameSetFirmwareUpdateCheckUrl       = "SetFirmwareUpdateCheckUrl";
    public const string CommandNameSetFirmwareUpdateCheckTime      = "SetFirmwareUpdateCheckTime";
    public const string CommandNameSetDailyRebootTime              = "SetDailyRebootTime";
    public const string CommandNameEnableFirmwareUpdateCheck       = "EnableFirmwareUpdateCheck";
    public const string CommandNameDisableFirmwareUpdateCheck      = "DisableFirmwareUpdateCheck";
    public const string CommandNameCheckFirmwareUpdate             = "CheckFirmwareUpdate";
    public const string CommandNameEnableDailyReboot               = "EnableDailyReboot";
    public const string CommandNameDisableDailyReboot              = "DisableDailyReboot";

    /// <summary>
    /// Attribute key whose value CryptAttributes transforms for the protected command. The key
    /// match is case-insensitive. Several catalogue entries also use it as the key of a suggested
    /// attribute.
    /// </summary>
    public const string CommandAttributePassword = "Password";

    /// <summary>
    /// Attribute keys behind the TargetChannelId and Profile properties; both values live in
    /// Attributes rather than in fields.
    /// </summary>
    public const string PropertyNameTargetChannelId = "TargetChannelId";
    public const string PropertyNameProfile = "Profile";
    
    #endregion

    #region Exposed properties for external communication

    /// <summary>
    /// CreatePlayerCommand sets this to true. A command built any other way keeps false until it is
    /// set explicitly.
    /// </summary>
    public bool HasExpirationDate { get; set; }

    /// <summary>
    /// Every new instance gets a random Guid. XmlSerializer then replaces it with the stored value
    /// when the property is present in the XML being read.
    /// </summary>
    [ExternalProperty("id")]
    public Guid UniqueId           { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Computed and read-only, so XmlSerializer skips it. The value comes from GetCommandName,
    /// which gives the class name or the general command's stored name.
    /// </summary>
    [ExternalProperty("name")]
    public string Name => GetCommandName(this);

    /// <summary>
    /// Defaults to one hour after construction, in UTC. CreatePlayerCommand replaces this with its
    /// own time-to-live.
    /// </summary>
    [ExternalProperty("expirationDate")]
    public DateTime ExpirationDate { get; set; } = DateTime.UtcNow + TimeSpan.FromHours(1);

    /// <summary>
    /// XmlSerializer cannot handle IDictionary, so this property is ignored there, and XML reads
    /// and writes attributes through SerializableAttributes instead.
    /// </summary>
    [XmlIgnore]
    [ExternalProperty("attributes")]
    public virtual IDictionary<string, string> Attributes
    {
        get => _attributes;
        set => _attributes = value;
    }


    /// <summary>
    /// Event.Comparer decides key equality for every lookup, including the device key and the copy
    /// built by AttributesWithoutDevice.
    /// </summary>
    private IDictionary<string, string> _attributes
        = new Dictionary<string, string>(Event.Comparer);

    /// <summary>
    /// Used only as the XML form of Attributes. The getter builds a fresh copy on each read, so
    /// edits made to the returned object never reach the command's attributes.
    /// </summary>
    [XmlElement("Attributes")]
    public virtual SerializableDictionary<string, string> SerializableAttributes
    {
        get
        {
            SerializableDictionary<string, string> a = new ();

            foreach (var kvp in Attributes)
            {
                a.Add(kvp.Key, kvp.Value);
            }

            return a;
        }
        set
        {
            var attributes = Attributes;
            // Clearing first makes each assignment a full replace. Assigning null leaves the
            // command with no attributes at all.
            attributes.Clear();

            if (value != null)
            {
                foreach (var kvp in value)
                {
                    // This uses Add, not the indexer, so a key the dictionary already holds under
                    // its comparer throws an ArgumentException here instead of overwriting.
                    attributes.Add(kvp);
                }
            }
        }
    }

    #endregion
    /// <summary>
    /// Builds the full command catalogue again on every call. It puts class-based entries first and
    /// then the name-only entries in the order listed. A name-only command has no class, so
    /// CreatePlayerCommand builds it as a PlayerCommandGeneral whenever no type matches its name.
    /// </summary>
    public static PlayerCommandType[] AllCommands()
    {
        var root = typeof(PlayerCommand);

        // GetExportedTypes returns only public types, and IsSubclassOf also accepts indirect
        // descendants. Abstract intermediate classes and PlayerCommandGeneral are left out, so
        // each entry is a concrete command class.
        List<PlayerCommandType> types =
            Array.FindAll(root.Assembly.GetExportedTypes(), t => t.IsSubclassOf(root) && !t.IsAbstract && t != typeof(PlayerCommandGeneral))
                .Select(descendant => new PlayerCommandType(descendant))
                .ToList();

        // Passing null means the command has no suggested attributes.
        types.Add(new PlayerCommandType(CommandNameStopPlayer, "Stop player", null));

        // Reuses the suggested attribute set that PlayerCommandType defines for Rs232.
        types.Add(new PlayerCommandType(CommandNameAutoAdjustDisplay, "Auto adjust display", PlayerCommandType.Rs232SuggestedAttributes));

        types.Add(new PlayerCommandType(CommandNameRemoveAccessCode, "Remove configuration access code", null));

        types.Add(new PlayerCommandType
            (
                CommandNameSetSoftwareUpdateCheckUrl,
                "Set software update check URL",
                new[]
                {
                    new SuggestedAttribute("Url", "http(s)://someserver.com/", SuggestedAttributeKind.Explicit)
                }
            )
        );

        // This is the only command whose password value CryptAttributes transforms, because
        // ProtectCommandName matches only this name.
        types.Add(new PlayerCommandType
            (
                CommandNameSetSoftwareUpdateLocation,
                "Set software update location",
                new[]
                {
                    new SuggestedAttribute("Path", "Path to where updates are published", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("UserName", "", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute(CommandAttributePassword, "", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameStoreData,
                "Store data",
                new[]
                {
                    new SuggestedAttribute("Data", "Data to store", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("Path", "Destination storage location", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("ChannelId", "(Optional) Channel to store data in", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType(CommandNameUploadStatus, "Upload status", null));

        types.Add(new PlayerCommandType
            (
                CommandNameSetStatusUploadInterval,
                "Set status upload interval",
                new[]
                {
                    new SuggestedAttribute("Enabled", "true or false", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("Interval", "(Optional) Upload interval", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameEnableStatusUpload,
                "Enable status upload",
                new[]
                {
                    new SuggestedAttribute("UploadTime", "(Optional) HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType(CommandNameDisableStatusUpload, "Disable status upload", null));

        types.Add(new PlayerCommandType(CommandNameCheckFirmwareUpdate, "Check firmware update", null));
        types.Add(new PlayerCommandType(CommandNameEnableFirmwareUpdateCheck, "Enable firmware update check", null));
        types.Add(new PlayerCommandType(CommandNameDisableFirmwareUpdateCheck, "Disable firmware update check", null));

        types.Add(new PlayerCommandType
            (
                CommandNameSetFirmwareUpdateCheckUrl,
                "Set firmware update check URL",
                new[]
                {
                    new SuggestedAttribute("Url", "http(s)://someserver.com/", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameSetFirmwareUpdateCheckTime,
                "Set firmware update check time",
                new[]
                {
                    new SuggestedAttribute("CheckTime", "HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType(CommandNameSetHotSpots, "Set hot spots", null));

        types.Add(new PlayerCommandType(CommandNameRunScript, "Run script", null));

        types.Add(new PlayerCommandType
            (
                CommandNameEnableScreenshotUpload,
                "Enable screenshot upload",
                new[]
                {
                    new SuggestedAttribute("UploadTime", "(Optional) HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType(CommandNameDisableScreenshotUpload, "Disable screenshot upload", null));

        types.Add(new PlayerCommandType
            (
                CommandNameSetScreenshotUploadTime,
                "Set screenshot upload time",
                new[]
                {
                    new SuggestedAttribute("UploadTime", "HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameUploadScreenshot,
                "Upload screenshot",
                new[]
                {
                    new SuggestedAttribute("Width", "0", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("Height", "0", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameSetDeploymentPollingInterval,
                "Set deployment polling interval",
                new[]
                {
                    new SuggestedAttribute("Interval", "HH:MM:SS Polling interval", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameConfigureDeploymentProperties,
                "Configure deployment properties",
                new[]
                {
                    new SuggestedAttribute("Interval", "(Optional) HH:MM:SS Polling interval", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameConfigureLogScreenshot,
                "Configure log screenshot",
                new[]
                {
                    new SuggestedAttribute("Enabled", "true or false", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("Interval", "(Optional) Log screenshot interval", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameConfigureUploadScreenshot,
                "Configure upload screenshot",
                new[]
                {
                    new SuggestedAttribute("Enabled", "true or false", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameEnableLogsUpload,
                "Enable logs upload",
                new[]
                {
                    new SuggestedAttribute("UploadTime", "(Optional) HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType(CommandNameDisableLogsUpload, "Disable logs upload", null));

        types.Add(new PlayerCommandType
            (
                CommandNameSetLogsUploadTime,
                "Set logs upload time",
                new[]
                {
                    new SuggestedAttribute("UploadTime", "HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameConfigureCommandPolling,
                "Configure command polling",
                new[]
                {
                    new SuggestedAttribute("Enabled", "true or false", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("Interval", "(Optional) HH:MM:SS Polling interval", SuggestedAttributeKind.Explicit)
                })
        );

        types.Add(new PlayerCommandType
            (
                CommandNameCheckDeployment,
                "Check for new deployment",
                new[]
                {
                    new SuggestedAttribute("Refresh",
                        "true to force a refresh of the deployment, false to update normally",
                        SuggestedAttributeKind.Explicit)
                }));

        // Per the text, a window is a from/to pair separated by a comma, and windows are separated
        // by pipes; for example, "12:00AM,1:00AM|7:00PM,8:30PM" holds two windows.
        types.Add(new PlayerCommandType
            (
                CommandNameConfigurePlaylogUploadInterval,
                "Set playlog upload interval",
                new[]
                {
                    new SuggestedAttribute("Enabled", "true or false", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("TimeWindows", "(Optional) Time windows with from and to time separated by commas and time windows seperated by pipes. Example: 12:00AM,1:00AM|7:00PM,8:30PM", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameConfigureMulticast,
                "Configure multicast",
                new[]
                {
                    new SuggestedAttribute("SyncRole", "Leader, Follower, or None",
                                           SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("MulticastIPAddress", "IP address",
                                           SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("MulticastPort", "Port number",
                                           SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("MulticastTtl", "TTL value",
                                           SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameConfigureWatchMemoryUsage,
                "Configure memory-usage monitoring",
                new[]
                {
                    new SuggestedAttribute("Enabled", "true or false", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("Threshold", "Amount of memory consumed by player (in MB) " +
                                                        "to cause reboot", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
        (
            CommandNameConfigurePlayerRestart,
            "Configure player restart schedule",
            new[]
            {
                new SuggestedAttribute("Enabled", "true or false",
                                       SuggestedAttributeKind.Explicit),

                new SuggestedAttribute("TimeOfDay", "Time of day to restart player -- TimeOfDay " +
                                                    "and Interval are mutually exclusive",
                                       SuggestedAttributeKind.Explicit),

                new SuggestedAttribute("Interval", "Time interval to restart player -- TimeOfDay " +
                                                    "and Interval are mutually exclusive",
                                       SuggestedAttributeKind.Explicit)
            }
        ));

        types.Add(new PlayerCommandType
        (
            CommandNameRestartPlayer,
            "Restart player",
            new[]
            {
                new SuggestedAttribute("Reason", "(Optional) Reason for restarting",
                                       SuggestedAttributeKind.Explicit)
            }
        ));

        types.Add(new PlayerCommandType(
            CommandNameSendInstallerParameters,
            "Send installer parameters",
            new[]
            {
                new SuggestedAttribute("Parameters", "", SuggestedAttributeKind.Explicit)
            }));

        // The suggested attribute key here is the RestartPlayer command-name constant, so renaming
        // that constant also changes this attribute key.
        types.Add(new PlayerCommandType
        (
            CommandNameClearCache,
            "Clear player cache",
            new[]
            {
                new SuggestedAttribute(CommandNameRestartPlayer, "true or false", SuggestedAttributeKind.Explicit)
            }
        ));

        types.Add(new PlayerCommandType(CommandNameClearLogs, "Clear logs", null));

        types.Add(new PlayerCommandType(CommandNameDeletePersistentVariables, "Delete persistent variables", null));

        types.Add(new PlayerCommandType(CommandNameSetVariable, "Set variable", null));

        types.Add(new PlayerCommandType
        (
            CommandNameActivateCloudLicense,
            "Activate ZALVATRO Cloud license",
            new[]
            {
                new SuggestedAttribute("InviteCode", "ABCDEF", SuggestedAttributeKind.Explicit)
            }
        ));

        // ProtectCommandName matches only SetSoftwareUpdateLocation, so CryptAttributes leaves the
        // password attribute of this command unchanged.
        types.Add(new PlayerCommandType
            (
                CommandNameConfigureDeployment,
                "Configure deployment",
                new[]
                {
                    new SuggestedAttribute("Url", "Web sign URL", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("UserName", "", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute(CommandAttributePassword, "", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameSetSoftwareUpdateCheckTime,
                "Set software update check time (Samsung SSP, BrightSign, LG)",
                new[]
                {
                    new SuggestedAttribute("CheckTime", "HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameSetDisplayOrientation,
                "Set display orientation",
                new[]
                {
                    new SuggestedAttribute("RotationAngle", "0 or 90", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameEnableDisplayTimers,
                "Enable display timers",
                null
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameDisableDisplayTimers,
                "Disable display timers",
                null
             )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameAddDisplayTimer,
                "Add display timer",
                new[]
                {
                    new SuggestedAttribute("Days",
                                           "Comma-delimited list of two-letter day abbreviations; " +
                                           "no spaces",
                                           SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("TimeOn", "HH:MM:SS", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("TimeOff", "HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameDeleteDisplayTimer,
                "Delete display timer",
                new[]
                {
                    new SuggestedAttribute("Days",
                                           "Comma-delimited list of two-letter day abbreviations; " +
                                           "no spaces",
                                           SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("TimeOn", "HH:MM:SS", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("TimeOff", "HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameDeleteAllDisplayTimers,
                "Delete all display timers",
                null
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameSetStatusUploadTime,
                "Set status upload time",
                new[]
                {
                    new SuggestedAttribute("UploadTime", "HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameConfigureServicesProperties,
                "Configure ZALVATRO Services connection properties",
                new[]
                {
                    new SuggestedAttribute("Url", "http(s)://someserver.com/fwiservices",
                                           SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("UserName", "", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute(CommandAttributePassword, "", SuggestedAttributeKind.Explicit),
                    new SuggestedAttribute("Company", "", SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType
            (
                CommandNameEnableDailyReboot,
                "Enable daily reboot",
                new[]
                {
                    new SuggestedAttribute("RebootTime", "HH:MM:SS (optional)",
                                           SuggestedAttributeKind.Explicit)
                }
            )
        );

        types.Add(new PlayerCommandType(CommandNameDisableDailyReboot, "Disable daily reboot", null));

        types.Add(new PlayerCommandType
            (
                CommandNameSetDailyRebootTime,
                "Set daily reboot time",
                new[]
                {
                    new SuggestedAttribute("RebootTime", "HH:MM:SS", SuggestedAttributeKind.Explicit)
                }
             )
        );

        types.Add(new PlayerCommandType(
                      CommandNameSendLogsToCloud,
                      "Send logs to ZALVATRO Cloud",
                      null)
        );

        types.Add(new PlayerCommandType
                      (
                          CommandNameEnableResizeWorkaround,
                          "Enable resize workaround",
                          new[]
                          {
                              new SuggestedAttribute(
                                  "Rule", "FirstVideo | Startup", SuggestedAttributeKind.Explicit
                              ),
                              new SuggestedAttribute(
                                  "CheckHardware", "true or false", SuggestedAttributeKind.Explicit
                              )
                          }
                      )
        );

        types.Add(new PlayerCommandType
                      (
                          CommandNameDisableResizeWorkaround,
                          "Disable resize workaround",
                          null
                      )
        );

        types.Add(new PlayerCommandType
                      (
                          CommandNameEnableClippingWorkaround,
                          "Enable clipping workaround",
                          new[]
                          {
                              new SuggestedAttribute("CheckHardware", "true or false",
                                                     SuggestedAttributeKind.Explicit)
                          }
                      )
        );

        types.Add(new PlayerCommandType
                      (
                          CommandNameDisableClippingWorkaround,
                          "Disable clipping workaround",
                          null
                      )
        );

        // The list is copied into a new array, so each caller gets its own array.
        return types.ToArray();
    }

    /// <summary>
    /// Linear search using ordinal, case-sensitive comparison. It returns the first entry whose
    /// CommandName matches, or null when none does.
    /// </summary>
    public static PlayerCommandType? FindType
        (PlayerCommandType[] types, string commandName)
    {
        return Array.Find(types, (pct) => string.Equals(pct.CommandName, commandName));
    }

    /// <summary>
    /// A general command reports the name it was built with. Any other command reports its runtime
    /// class name, so an instance of PlayerCommandReboot gives "PlayerCommandReboot".
    /// </summary>
    public static string? GetCommandName(PlayerCommand command)
    {
        if (command is PlayerCommandGeneral general)
        {
            return general.CommandName;
        }

        return command.GetType().Name;
    }

    /// <summary>
    /// Looks up the entry under the same name that the Name property reports for this command.
    /// </summary>
    public static PlayerCommandType? FindType
        (PlayerCommandType[] types, PlayerCommand command)
    {
        return FindType(types, GetCommandName(command));
    }

    /// <summary>
    /// Kept in Attributes, so the value travels with serialized attributes. A missing key reads as
    /// null, and assigning null stores a null value under the key instead of removing it.
    /// </summary>
    public virtual string? TargetChannelId
    {
        get
        {
            Attributes.TryGetValue(PropertyNameTargetChannelId, out var targetChannelId);
            return targetChannelId;
        }
        set => Attributes[PropertyNameTargetChannelId] = value!;
    }

    /// <summary>
    /// Works the same way as TargetChannelId but uses the "Profile" key.
    /// </summary>
    public virtual string? Profile
    {
        get
        {
            Attributes.TryGetValue(PropertyNameProfile, out var profile);
            return profile;
        }
        set => Attributes[PropertyNameProfile] = value!;
    }

    /// <summary>
    /// The base command is not tied to a profile; subclasses can override this to return true.
    /// </summary>
    protected virtual bool IsProfileSpecific => false;

    /// <summary>
    /// Returns false when no device key is present, and deviceAtt is then null.
    /// </summary>
    public bool TryGetDeviceAttribute(out string deviceAtt) => Attributes.TryGetValue(AttributeKeyDevice, out deviceAtt);

    /// <summary>
    /// Builds a copy with the same comparer and drops the device key, so the command's own
    /// attributes stay unchanged. It reads the _attributes field directly, not the virtual
    /// Attributes property.
    /// </summary>
    public IDictionary<string, string> AttributesWithoutDevice()
    {
        var dict = new Dictionary<string, string>(_attributes, Event.Comparer);
        dict.Remove(AttributeKeyDevice);
        return dict;
    }

    /// <summary>
    /// Lets subclasses chain to the base. XmlSerializer and Activator.CreateInstance build concrete
    /// commands through the subclasses' own parameterless constructors.
    /// </summary>
    protected PlayerCommand()
    {
    }

    /// <summary>
    /// True only for SetSoftwareUpdateLocation, compared ordinally and case-sensitively.
    /// </summary>
    private static bool ProtectCommandName(string commandName)
    {
        return string.Equals(commandName, CommandNameSetSoftwareUpdateLocation);
    }

    /// <summary>
    /// The command name must match exactly, while the attribute key is compared case-insensitively;
    /// for example, "password" and "PASSWORD" both match, but "Path" and "UserName" do not.
    /// </summary>
    private static bool ProtectCommandAttribute(string commandName, string attributeKey)
    {
        return string.Equals(commandName, CommandNameSetSoftwareUpdateLocation) &&
               string.Equals(attributeKey, CommandAttributePassword, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Changes the command in place. Encrypting a value that is already encrypted transforms it a
    /// second time, so each stored value should go through Encrypt once before it is passed to
    /// Decrypt.
    /// </summary>
    public static void EncryptAttributes(PlayerCommand command)
    {
        CryptAttributes(command, CryptNew.Encrypt);
    }

    public static void DecryptAttributes(PlayerCommand command)
    {
        CryptAttributes(command, CryptNew.Decrypt);
    }

    /// <summary>
    /// Acts only on PlayerCommandGeneral instances; class-based commands are returned unchanged.
    /// </summary>
    private static void CryptAttributes(PlayerCommand command, Func<string, string, string> cryptFunc)
    {
        if (command is PlayerCommandGeneral generalCommand)
        {
            if (ProtectCommandName(generalCommand.CommandName))
            {
                // The new values are collected in a separate dictionary so that Attributes is not
                // modified while it is being enumerated.
                var protectedAttributes = new Dictionary<string, string>();

                foreach (var kvp in generalCommand.Attributes)
                {
                    // Null or empty values are skipped, so an unset password stays empty instead
                    // of being passed to cryptFunc.
                    if (ProtectCommandAttribute(generalCommand.CommandName, kvp.Key) &&
                        !string.IsNullOrEmpty(kvp.Value))
                    {
                        protectedAttributes[kvp.Key] = cryptFunc(kvp.Value, _developers);
                    }
                }

                foreach (var kvp in protectedAttributes)
                {
                    // Only the matched keys are overwritten; every other attribute keeps its
                    // value.
                    generalCommand.Attributes[kvp.Key] = kvp.Value;
                }
            }
        }
    }

    /// <summary>
    /// These overloads mirror the PlayerCommand versions but read the command name and attributes
    /// from a PlayerCommandMetadata, with no check on the type.
    /// </summary>
    public static void EncryptAttributes(PlayerCommandMetadata command)
    {
        CryptAttributes(command, CryptNew.Encrypt);
    }

    public static void DecryptAttributes(PlayerCommandMetadata command)
    {
        CryptAttributes(command, CryptNew.Decrypt);
    }

    /// <summary>
    /// Follows the same rules as the PlayerCommand overload: only the protected command name, only
    /// the matching password key, and only non-empty values, collected first and written back
    /// afterward.
    /// </summary>
    private static void CryptAttributes(PlayerCommandMetadata command, Func<string, string, string> cryptFunc)
    {
        if (ProtectCommandName(command.CommandName))
        {
            var protectedAttributes = new Dictionary<string, string>();

            foreach (var kvp in command.Attributes)
            {
                if (ProtectCommandAttribute(command.CommandName, kvp.Key) &&
                    !string.IsNullOrEmpty(kvp.Value))
                {
                    protectedAttributes[kvp.Key] = cryptFunc(kvp.Value, _developers);
                }
            }

            foreach (var kvp in protectedAttributes)
            {
                command.Attributes[kvp.Key] = kvp.Value;
            }
        }
    }

    // ReSharper disable once UnusedMember.Global
    public virtual void SetImplicitAttributes(Machine machine)
    {
    }
}
