/*
 * Loads an XML monitor description into serial-port settings, response markers, command
 * definitions, setting-to-command mappings and named events. ReadConfiguration first locates the
 * root Monitor element and keeps it in monitorElement. It then fills the scalar properties, with
 * defaults for absent elements, and walks Commands, SettingToCommandMappings and Events, building
 * MonitorCommand, MessageSkeleton and DataSlot values along the way. The ReadElement helpers share
 * one rule: a missing optional item is logged at Debug and returned as empty or null, while a
 * missing required item is logged at Error and thrown, with GetElementAncestorsAndSelf describing
 * where in the XML it was expected. SuccessSubString, FailSubString and EncodeIDAsAscii are
 * static, so all instances see the values from the most recent load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Xml.Linq;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// <param name="Name">User-defined name for this Mapping.</param>
    /// <param name="HexString">A Hex String representing this Mapping.</param>
    /// </summary>
    public struct Mapping
    {
        public string Name { get; }
        public string HexString { get; }

        public Mapping(string name, string hexString)
        {
            Name = name;
            HexString = hexString;
        }
    }

    /// <summary>
    /// Represents a message built by GenerateMessage(), as well as the amount of time
    /// that should be waited before reading a response.
    /// </summary>
    public struct MessageAndWait
    {
        /// <summary>
        /// A sequence of bytes that will comprise some message, e.g. SET MUTE
        /// </summary>
        public byte[] Bytes { get; }

        /// <summary>
        /// The number of milliseconds to wait before reading a response to the message
        /// </summary>
        public int Wait { get; }

        /// <summary>
        /// A description of any error that occurs when generating this message.
        /// </summary>
        public string? GenerationError { get; set; }

        public MessageAndWait(byte[] bytes, int wait, string generationError)
        {
            Bytes = bytes;
            Wait = wait;
            GenerationError = generationError;
        }
    }

    /// <summary>
    /// Encapsulates data related to a template from which a message will be built and sent
    /// to the monitor.
    /// <param name="CheckedBytesStart">The byte number at which to start computing the checksum for this message.</param>
    /// <param name="CheckedBytesEnd">The byte number at which to stop computing the checksum for this message. A
    /// number counting backward from the end, e.g. -2, is acceptable.
    /// </param>
    /// <param name="LengthBytesStart">The byte number at which to start the length calculation for this message.</param>
    /// <param name="LengthBytesEnd">The byte number at which to stop computing the length calculation for this message. A
    /// number counting backward from the end, e.g. -2, is acceptable.</param>
    /// <param name="Value">Hex string template for this message, with placeholders for the dynamic parts.</param>
    /// <param name="VariableLengthSlot">Name of the "variable" that controls the length of this message.</param>
    /// <param name="Wait">The time, in milliseconds, that the application should wait after sending before
    /// checking the response.</param>
    /// </summary>
    public struct MessageSkeleton
    {
        public int CheckedBytesStart { get; }
        public int CheckedBytesEnd { get; }
        public int LengthBytesStart { get; }
        public int LengthBytesEnd { get; }
        /// <summary>
        /// Null, not empty, when the skeleton element was absent, because
        /// ReadMessageSkeletonFromConfig then returns a default-constructed struct; callers test it
        /// with string.IsNullOrEmpty.
        /// </summary>
        public string Value { get; }
        /// <summary>
        /// Empty string when the variableLengthSlot attribute is absent, since
        /// ReadElementAttributeFromConfig returns string.Empty for a missing optional attribute.
        /// </summary>
        public string VariableLengthSlot { get; }

        /// <summary>
        /// Zero when the wait attribute is missing or not an integer, because int.TryParse sets its
        /// out value to 0 on failure.
        /// </summary>
        public int Wait { get; }

        public MessageSkeleton(int checkedBytesStart,  int checkedBytesEnd, int lengthBytesStart, int lengthBytesEnd, string value, string variableLengthSlot, int wait)
        {
            CheckedBytesStart = checkedBytesStart;
            CheckedBytesEnd = checkedBytesEnd;
            LengthBytesStart = lengthBytesStart;
            LengthBytesEnd = lengthBytesEnd;
            Value = value;
            VariableLengthSlot = variableLengthSlot;
            Wait = wait;
        }
    }

    public struct MonitorCommand
    {
        // User-defined name for the command
        public string Name { get; }
        // This SetScheme enum allows for expanded behavior related to multiple settings, i.e. Input
        // volume and input balance, of the monitor that have to be done together.
        public SetScheme SetScheme { get; }
        // Holds the various types of messages that will be sent to Get or Set a value
        public Dictionary<string, MessageSkeleton> MessageSkeletonsDict { get; }

        // A list of the settings that can be "overwritten" in the message depending on the user's selection
        public List<DataSlot> DataSlots { get; }
        /// <summary>
        /// Three unless the command's maxAttempts attribute parses as an integer; no range check is
        /// applied, so 0 or a negative number is stored as given.
        /// </summary>
        public int MaxAttempts { get; }

        /// <summary>
        /// The dictionary and list are stored by reference, so later changes to them through the
        /// caller's variables are visible through this command.
        /// </summary>
        public MonitorCommand(string name, SetScheme reachTargetValueBy, Dictionary<string,MessageSkeleton> messagesDict, List<DataSlot> valueSlots, int maxAttempts)
        {
            Name = name;
            SetScheme = reachTargetValueBy;
            MessageSkeletonsDict = messagesDict;
            DataSlots = valueSlots;
            MaxAttempts = maxAttempts;
        }
    }
    /// <summary>
    /// Throughout this file, "checksum" is used to refer to the value that is one byte in
    /// length and located at the end of a message that might be integrity check, length check,
    /// or some simple checksum.
    /// For messages, "skeleton" is the sequence of bytes that form the starting point for
    /// a message, e.g. the message set volume 50%, with placeholders representing the part of the
    /// message that needs to be filled in by the code; and "checksumEndPoints" indicates
    /// the byte indices between which a checksum calculation should be performed.
    /// Settings with "continuous" encodings like Volume should be 0-100 scale.
    /// The first byte is index 0.
    /// </summary>
    public class GenericMonitorControlConfig
    {
        /// <summary>
        /// Set by GetMonitorElement on each load; only the Monitor element taken from it is used
        /// afterwards.
        /// </summary>
        XDocument doc;
        /// <summary>
        /// Kept as a field because TryParseInt calls in ParseContinuousValuesEncoding and
        /// ReadMessageSkeletonFromConfig pass it as the location to report, so their warnings name
        /// the Monitor element rather than the skeleton or setting being parsed.
        /// </summary>
        XElement monitorElement;

        public int Baud { get; private set; }
        public int DataBitsCount { get; private set; }
        public int ReadTimeout { get; private set; }
        public int WriteTimeout { get; private set; }
        public int ReadWait { get; private set; }

        public Parity Parity { get; private set; }
        public StopBits StopBits { get; private set; }
        /// <summary>
        /// Static, so each ReadConfiguration call on any instance overwrites the value every other
        /// instance reads.
        /// </summary>
        public static bool EncodeIDAsAscii { get; private set; }
        public CheckSumComputationScheme CheckSumComputationScheme { get; private set; }

        public static string? SuccessSubString { get; private set; }

        public static string? FailSubString { get; private set; }

        /// <summary>
        /// Byte form of SuccessSubString, produced during ReadConfiguration; a conversion failure
        /// aborts the load instead of leaving this null.
        /// </summary>
        public byte[]? SuccessSubStringBytes { get; private set; }

        public byte[]? FailSubStringBytes { get; private set; }
        /// <summary>
        /// Assigned only when lengthEncoding has a non-empty characterMapping; otherwise it keeps
        /// its current value, which is the enum's default on a fresh instance.
        /// </summary>
        public CharacterMapping LengthEncodingCharacterMapping { get; private set; }

        /// <summary>
        /// Keys are setting names and values are command names; when a setting name appears twice,
        /// the first mapping is kept and later ones are skipped.
        /// </summary>
        public Dictionary<string, string> SettingCommandMappings { get; private set; }

        /// <summary>
        /// Keyed by each command's name attribute; two commands with the same name make
        /// Dictionary.Add throw during loading.
        /// </summary>
        public Dictionary<string, MonitorCommand> MonitorCommands { get; private set; }

        /// <summary>
        /// Keyed by event name, with each list holding the SettingsToSet children in document
        /// order.
        /// </summary>
        public Dictionary<string, List<SettingToSet>> MonitorControlEvents { get; private set; }

        // How values are aligned in a monitor display message
        public bool AlignValueRight { get; private set; }

        // The byte with which to pad out values based on value alignment
#pragma warning disable
        public string PaddingByteString { get; private set; }

        // Indicator of whether this monitor suports use of [ID]
        public bool SupportsDisplayId { get; private set; }

        /// <summary>
        /// Raw text of the SOH and EOT elements, or an empty string when either element is absent.
        /// </summary>
        public string Soh { get; private set; }
        public string Eot { get; private set; }

        /// <summary>
        /// FileMode.Open makes a missing file throw before any parsing, and the using declaration
        /// disposes the stream once the Stream overload returns or throws.
        /// </summary>
        public void ReadConfiguration(string configFilePath)
        {
            using var configStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read);
            ReadConfiguration(configStream);
        }

        /// <summary>
        /// Order matters here: monitorElement must be assigned before any parse helper runs,
        /// because TryParseInt and ReadMessageSkeletonFromConfig report against it. Commands must
        /// also be processed after SupportsDisplayId is cleared, since that pass can only set it to
        /// true.
        /// </summary>
        public void ReadConfiguration(Stream configStream)
        {
            // Cleared on every load because ProcessCommandElements only ever sets it to true;
            // without this, a previous config containing [ID] would leave the flag set.
            SupportsDisplayId = false;

            // Get the Monitor element
            monitorElement = GetMonitorElement(configStream);
            // Each numeric setting follows one pattern: an absent or empty element takes the
            // default, while a present but non-integer value is logged as a warning by TryParseInt
            // and also falls back to the default. For example, a baud element reading "fast"
            // yields 9600.
            var baudString = ReadElementValueFromConfig(monitorElement, "baud", false);
            Baud = string.IsNullOrEmpty(baudString) ? 9600 : TryParseInt(baudString, 9600, monitorElement, "baud");
            var dataBitsCountString = ReadElementValueFromConfig(monitorElement, "dataBitsCount", false);
            DataBitsCount = string.IsNullOrEmpty(dataBitsCountString) ? 8 : TryParseInt(dataBitsCountString, 8, monitorElement, "dataBitsCount");
            var parityString = ReadElementValueFromConfig(monitorElement, "parity", false);
            Parity = string.IsNullOrEmpty(parityString) ? Parity.None : TryParseParity(parityString, Parity.None, monitorElement, "parity");
            var stopBitsCountString = ReadElementValueFromConfig(monitorElement, "stopBitsCount", false);
            StopBits = string.IsNullOrEmpty(stopBitsCountString) ? StopBits.One : TryParseStopBits(stopBitsCountString, StopBits.One, monitorElement, "stopBitsCount");
            var readTimeoutString = ReadElementValueFromConfig(monitorElement, "readTimeout", false);
            ReadTimeout = string.IsNullOrEmpty(readTimeoutString) ? 2000 : TryParseInt(readTimeoutString, 2000, monitorElement, "readTimeout");
            var writeTimeoutString = ReadElementValueFromConfig(monitorElement, "writeTimeout", false);
            // An absent writeTimeout defaults to twice ReadTimeout (2000 gives 4000), but a
            // present yet unparsable value falls back to the fixed 2100 instead.
            WriteTimeout = string.IsNullOrEmpty(writeTimeoutString) ? ReadTimeout * 2 : TryParseInt(writeTimeoutString, 2100, monitorElement, "writeTimeout");
            var readWaitString = ReadElementValueFromConfig(monitorElement, "readWait", false);
            ReadWait = string.IsNullOrEmpty(readWaitString) ? 50 : TryParseInt(readWaitString, 50, monitorElement, "readWait");

            // Empty string when the element is absent.
            SuccessSubString = ReadElementValueFromConfig(monitorElement, "successSubString", false);
            FailSubString = ReadElementValueFromConfig(monitorElement, "failSubString", false);

            // Any non-empty failure message from the hex conversion is logged and thrown, so a
            // malformed successSubString or failSubString stops the whole load.
            SuccessSubStringBytes = Utilities.ConvertHexStringToBytes(SuccessSubString, out var successConversionFailureMessage);
            if (successConversionFailureMessage != string.Empty)
            {
                Utilities.Log(successConversionFailureMessage, Base.LogLevel.Error);
                throw new Exception(successConversionFailureMessage);
            }

            FailSubStringBytes = Utilities.ConvertHexStringToBytes(FailSubString, out var failConversionFailureMessage);
            if (failConversionFailureMessage != string.Empty)
            {
                Utilities.Log(failConversionFailureMessage, Base.LogLevel.Error);
                throw new Exception(failConversionFailureMessage);
            }

            // Get lengthEncoding characterMapping (optional)
            var lengthEncodingElement = ReadElementFromConfig(new ElementWithParentage(monitorElement, string.Empty), "lengthEncoding", false);
            // When lengthEncoding is absent, lengthEncodingElement has a null Element; the
            // optional lookup then returns an empty string instead of throwing, which skips the
            // block below.
            string characterMappingString = ReadElementAttributeFromConfig(lengthEncodingElement, "characterMapping", false);
            // If the "lengthEncoding" element is NOT present, this value will be null and will have no effect -- we
            // assume that the monitor does not have length encoding as part of its messages.
            if (!string.IsNullOrEmpty(characterMappingString))
            {
                // "(none)" fills the setting-name argument, which appears only in the error logged
                // before an unrecognised mapping throws.
                LengthEncodingCharacterMapping = GetCharacterMapping(characterMappingString, "(none)");
            }

            // Get encodeIDAsAscii (optional, assumes its value is true if not specified in the config)
            EncodeIDAsAscii = GetAsciiEncoding(ReadElementValueFromConfig(monitorElement, "encodeIDAsAscii", false));

            // Get checkSumComputationScheme
            var checkSumComputationSchemeString = ReadElementValueFromConfig(monitorElement, "checkSumComputationScheme", false);
            // GetCheckSumComputationScheme also assigns the property itself, so this assignment
            // repeats the same value.
            CheckSumComputationScheme = GetCheckSumComputationScheme(checkSumComputationSchemeString);

            Soh = ReadElementValueFromConfig(monitorElement, "SOH", false);
            Eot = ReadElementValueFromConfig(monitorElement, "EOT", false);

            var valueFormattingElement = ReadElementFromConfig(new ElementWithParentage(monitorElement, string.Empty), "valueFormatting", false);
            var alignmentString = ReadElementAttributeFromConfig(valueFormattingElement, "alignment", false);
            // Only the exact string "left" selects left alignment; a missing attribute, a missing
            // valueFormatting element or any other spelling gives right alignment.
            AlignValueRight = true;
            if (alignmentString == "left") AlignValueRight = false;
            // Because paddingByte is read as required, a missing valueFormatting element also ends
            // in an exception: the lookup receives a null element and throws for the required
            // attribute.
            PaddingByteString = ReadElementAttributeFromConfig(valueFormattingElement, "paddingByte", true);

            // Get Commands
            var commandsElement = ReadElementFromConfig(new ElementWithParentage(monitorElement, string.Empty), "Commands", true);
            // Commands is required, so its absence throws. Processing it sets SupportsDisplayId as
            // a side effect.
            MonitorCommands = ProcessCommandElements(commandsElement);

            // Get SettingToCommandMappings Element
            var mappingsElement = ReadElementFromConfig(new ElementWithParentage(monitorElement, string.Empty), "SettingToCommandMappings", true);
            SettingCommandMappings = ProcessSettingToCommandMappings(mappingsElement);

            // Set monitorControlEvents
            var eventsElement = ReadElementFromConfig(new ElementWithParentage(monitorElement, string.Empty), "Events", false);
            // Events is optional; ProcessEventElements checks for a null Element and then leaves
            // an empty dictionary.
            ProcessEventElements(eventsElement);
        }

        /// <summary>
        /// Each child element must carry both settingName and commandName; their attributes are
        /// dereferenced directly, so a missing attribute throws NullReferenceException rather than
        /// a logged config error.
        /// </summary>
        private static Dictionary<string, string> ProcessSettingToCommandMappings(ElementWithParentage SettingNameToCommandMappingsElement)
        {
            var mappingsDict = new Dictionary<string, string>();
            foreach (var mappingElement in SettingNameToCommandMappingsElement.Element.Elements())
            {
                if (!mappingsDict.ContainsKey(mappingElement.Attribute("settingName").Value))
                    mappingsDict.Add(mappingElement.Attribute("settingName").Value, mappingElement.Attribute("commandName").Value);
            }

            return mappingsDict;
        }

        /// <summary>
        /// Enum.TryParse matches StopBits member names such as "One" or "Two" case-sensitively, and
        /// also accepts numeric strings; anything else is logged as a warning and replaced by
        /// defaultValue.
        /// </summary>
        private StopBits TryParseStopBits(string valueString, StopBits defaultValue, XElement parentElement,
            string elementName)
        {
            if (Enum.TryParse(valueString, out StopBits stopBits))
                return stopBits;
            // The path starts from parentElement (the element holding the bad value), and
            // elementName is added to the message separately.
            string parentage = GetElementAncestorsAndSelf(parentElement, "");
            Utilities.Log($"Failed to parse value \"{valueString}\" in config element \"{elementName}\" at " +
                        $"\"{parentage}\"; using default value of {defaultValue} instead.", Base.LogLevel.Warn);
            return defaultValue;
        }

        private Parity TryParseParity(string valueString, Parity defaultValue, XElement parentElement,
            string elementName)
        {
            if (Enum.TryParse(valueString, out Parity parity))
                return parity;
            string parentage = GetElementAncestorsAndSelf(parentElement, "");
            Utilities.Log($"Failed to parse value \"{valueString}\" in config element \"{elementName}\" at " +
                        $"\"{parentage}\"; using default value of {defaultValue} instead.", Base.LogLevel.Warn);
            return defaultValue;
        }

        /// <summary>
        /// Shared fallback for every integer in the config: parse success returns the number, while
        /// failure logs the value, element name and ancestor path at Warn and returns defaultValue
        /// without throwing.
        /// </summary>
        private int TryParseInt(string valueString, int defaultValue, XElement parentElement, string elementName)
        {
            if (int.TryParse(valueString, out int intValue))
                return intValue;
            string parentage = GetElementAncestorsAndSelf(parentElement, "");
            Utilities.Log($"Failed to parse value \"{valueString}\" in config element \"{elementName}\" at " +
                        $"\"{parentage}\"; using default value of {defaultValue} instead.", Base.LogLevel.Warn);
            return defaultValue;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Empty or missing maps to Unknown, "SUM" to Sum and
        /// "XOR" to Xor. Any other string, for example "sum", is logged and aborts the load with an
        /// exception.
        /// </summary>
        CheckSumComputationScheme GetCheckSumComputationScheme(string checkSumComputationSchemeString)
        {
            CheckSumComputationScheme = CheckSumComputationScheme.Unknown;
            if (string.IsNullOrEmpty(checkSumComputationSchemeString))
            {
                CheckSumComputationScheme = CheckSumComputationScheme.Unknown;
            }
            else if (checkSumComputationSchemeString == "SUM")
            {
                CheckSumComputationScheme = CheckSumComputationScheme.Sum;
            }
            else if (checkSumComputationSchemeString == "XOR")
            {
                CheckSumComputationScheme = CheckSumComputationScheme.Xor;
            }
            else
            {
                string failureMessage = $"Found XML element \"checkSumComputationScheme\", but the value " +
                $"\"{checkSumComputationSchemeString}\" was unexpected; using value of \"SUM\".";
                Utilities.Log(failureMessage, Base.LogLevel.Error);
                throw new Exception($"Config file for custom RS-232 configuration is invalid: {failureMessage}");
            }

            return CheckSumComputationScheme;
        }

        /// <summary>
        /// Missing or empty means true; otherwise bool.TryParse decides case-insensitively, so
        /// "TRUE" gives true, and any unparsable text such as "yes" gives false because TryParse
        /// leaves the out value false.
        /// </summary>
        private static bool GetAsciiEncoding(string encodeIDAsAsciiString)
        {
            // To preserve backwards compatibility, we'll allow this to not exist in the config XML.
            // In this case we'll assume it to be set to true.
            if (string.IsNullOrEmpty(encodeIDAsAsciiString))
                encodeIDAsAsciiString = "true";

            _ = bool.TryParse(encodeIDAsAsciiString, out bool encodeIDAsAscii);
            return encodeIDAsAscii;
        }

        /// <summary>
        /// XML load errors are logged and rethrown unchanged. Element("Monitor") returns null
        /// rather than throwing when the root has another name, so such a file only fails later,
        /// when the first lookup dereferences the null element.
        /// </summary>
        XElement GetMonitorElement(Stream configStream)
        {
            XElement retrievedMonitorElement;
            try
            {
                doc = XDocument.Load(configStream);
            }
            catch (Exception e)
            {
                Utilities.Log("Error opening configuration file: " + e.Message, Base.LogLevel.Error);
                throw;
            }

            try
            {
                retrievedMonitorElement = doc.Element("Monitor");
            }
            catch (Exception e)
            {
                Utilities.Log("Error parsing the 'Monitor' element from the configuration file: " + e.Message,
                    Base.LogLevel.Error);
                throw;
            }

            return retrievedMonitorElement;
        }

        /// <summary>
        /// Every event child needs a name attribute and a SettingsToSet child whose entries each
        /// have setting and value attributes; all are read as required, so any gap throws. A
        /// repeated event name makes Dictionary.Add throw.
        /// </summary>
        void ProcessEventElements(ElementWithParentage eventsElement)
        {
            // Replaced on every call, so a config without Events yields an empty dictionary rather
            // than null or stale events.
            MonitorControlEvents = new Dictionary<string, List<SettingToSet>>();

            if (eventsElement.Element != null)
                foreach (var eventElement in eventsElement.Element.Elements())
                {
                    // Get the name of the event, e.g. VolumePlus, PowerOff
                    var eventName = ReadElementAttributeFromConfig(new ElementWithParentage(eventElement, string.Empty), "name", true);
                    List<SettingToSet> settingsToSendEvent = new List<SettingToSet>();
                    
                    // Build a dictionary of the messages to send, e.g. a "VolumePlus" would mean we build a dictionary for
                    // all of the settings and their incremented or decremented values.
                    var settingsToSetElement = ReadElementFromConfig(new ElementWithParentage(eventElement, string.Empty), "SettingsToSet", true);
                    foreach(var settingElement in settingsToSetElement.Element.Elements())
                    {
                        var settingName = ReadElementAttributeFromConfig(new ElementWithParentage(settingElement, string.Empty), "setting", true);
                        var settingValue = ReadElementAttributeFromConfig(new ElementWithParentage(settingElement, string.Empty), "value", true);
                        settingsToSendEvent.Add(new SettingToSet(settingName, settingValue));
                    }
                    MonitorControlEvents.Add(eventName, settingsToSendEvent);
                }
        }

        /// <summary>
        /// For each command child, the code resolves the name, set scheme and retry count, then
        /// reads the four message skeletons and scans them for [ID]. It then collects the Settings
        /// slots and adds the finished MonitorCommand under its name.
        /// </summary>
        Dictionary<string, MonitorCommand> ProcessCommandElements(ElementWithParentage commandsElement)
        {
            var commands = new Dictionary<string, MonitorCommand>();

            foreach (var commandElement in commandsElement.Element.Elements())
            {
                // Establish the command's name
                var name = ReadElementAttributeFromConfig(new ElementWithParentage(commandElement, string.Empty), "name", true);
                var reachTargetValueByString = ReadElementAttributeFromConfig(new ElementWithParentage(commandElement, string.Empty), "reachTargetValueBy", false);
                SetScheme setScheme;
                // A missing or empty reachTargetValueBy means DirectSet. The three recognised
                // strings must match exactly; any other value is logged with the command name and
                // thrown.
                if (string.IsNullOrEmpty(reachTargetValueByString) || reachTargetValueByString == "justOneSetMessage")
                {
                    setScheme = SetScheme.DirectSet;
                }
                else if (reachTargetValueByString == "seriesOfUpOrDownMessages")
                {
                    setScheme = SetScheme.MessageSeries;
                }
                else if (reachTargetValueByString == "cyclingThroughSettings")
                {
                    setScheme = SetScheme.CycleThroughSettings;
                }
                else
                {
                    var msg = $"Value \"{reachTargetValueByString}\" for \"setScheme\" in Command \"{name}\" is invalid. Please see config file.";
                    Utilities.Log(msg, Base.LogLevel.Error);
                    throw new Exception("Config file for custom RS-232 configuration is invalid.");
                }

                int maxAttempts = 3;
                if (int.TryParse(ReadElementAttributeFromConfig(new ElementWithParentage(commandElement, string.Empty), "maxAttempts", false),
                    out int attempts))
                {
                    maxAttempts = attempts;
                }

                // Create the message skeletons that this command can use
                var querySkeleton = ReadMessageSkeletonFromConfig(commandElement.Element("QuerySkeleton"));
                if (string.IsNullOrEmpty(querySkeleton.Value))
                    Utilities.Log("Found no element \"QuerySkeleton\" for display Command \"" + name + "\".", Base.LogLevel.Warn);
                var queryRespSkeleton = ReadMessageSkeletonFromConfig(commandElement.Element("QueryRespSkeleton"));
                if (string.IsNullOrEmpty(queryRespSkeleton.Value))
                    Utilities.Log("Found no element \"QueryRespSkeleton\" for display Command \"" + name + "\".", Base.LogLevel.Warn);
                var setSkeleton = ReadMessageSkeletonFromConfig(commandElement.Element("SetSkeleton"));
                if (string.IsNullOrEmpty(setSkeleton.Value))
                    Utilities.Log("Found no element \"SetSkeleton\" for display Command \"" + name + "\".", Base.LogLevel.Warn);
                var setRespSkeleton = ReadMessageSkeletonFromConfig(commandElement.Element("SetRespSkeleton"));
                if (string.IsNullOrEmpty(setRespSkeleton.Value))
                    Utilities.Log("Found no element \"SetRespSkeleton\" for display Command \"" + name + "\".", Base.LogLevel.Warn);

                // These four fixed key strings are the names under which each command's skeletons
                // are stored and looked up.
                var messagesDict = new Dictionary<string, MessageSkeleton>
                {
                    { "QuerySkeleton", querySkeleton },
                    { "QueryRespSkeleton", queryRespSkeleton },
                    { "SetSkeleton", setSkeleton },
                    { "SetRespSkeleton", setRespSkeleton }
                };

                // The outer check skips the scan once any earlier command has shown the literal
                // "[ID]" placeholder; the flag then stays true for the rest of the load.
                if (!SupportsDisplayId)
                {
                    foreach (var skeletonName in messagesDict.Keys)
                    {
                        if (!string.IsNullOrEmpty(messagesDict[skeletonName].Value))
                        {
                            if (messagesDict[skeletonName].Value.Contains("[ID]") && !SupportsDisplayId)
                            {
                                SupportsDisplayId = true;
                                Utilities.Log("This display supports the use of display ID.", Base.LogLevel.Debug);
                            }
                        }
                    }
                }

                // Get the slots for data values
                var valueSlots = ProcessSettingElements(commandElement);

                // Create the command object and add it to the dictionary
                commands.Add(name, new MonitorCommand(name, setScheme, messagesDict, valueSlots, maxAttempts));
            }

            return commands;
        }

        List<DataSlot> ProcessSettingElements(XElement commandElement)
        {
            var valueSlots = new List<DataSlot>();
            // Create a ValueSlot for any "Setting" that can be controlled using this Command.
            var settingsElement = ReadElementFromConfig(new ElementWithParentage(commandElement, string.Empty), "Settings", true);
            if (settingsElement.Element != null)
                foreach (var settingElement in settingsElement.Element.Elements())
                {
                    // placeHolder and name are both required, so a Setting missing either one
                    // aborts the load.
                    var placeHolder = ReadElementAttributeFromConfig(
                        new ElementWithParentage(settingElement, string.Empty), "placeHolder", true);
                    var settingName = ReadElementAttributeFromConfig(new ElementWithParentage(settingElement, string.Empty), "name", true);
                    // Starts as an empty discrete encoding; the switch below has no default
                    // branch, so an unrecognised type value leaves this encoding in place.
                    IValueEncoding valueEncoding = new ValueEncodingDiscrete();
                    // This list stays empty; for discrete settings the mappings are carried inside
                    // the encoding object built by ParseDiscreteValueEncoding instead.
                    var valueMappings = new List<Mapping>();
                    // Although this lookup is optional, the switch reads the element's type
                    // attribute directly, so each Setting in practice needs a ValuesEncoding child
                    // with a type attribute.
                    var valuesEncodingElement = ReadElementFromConfig(
                        new ElementWithParentage(settingElement, string.Empty), "ValuesEncoding", false);
                    switch (valuesEncodingElement.Element.Attribute("type").Value)
                    {
                        case "discrete":
                            valueEncoding = ParseDiscreteValueEncoding(valuesEncodingElement, settingElement, commandElement);
                            break;

                        case "continuous":
                            // characterMapping, min and max are dereferenced directly, so a
                            // continuous encoding without any one of them throws
                            // NullReferenceException.
                            var characterMappingString = valuesEncodingElement.Element.Attribute("characterMapping").Value;
                            var minValueString = valuesEncodingElement.Element.Attribute("min").Value;
                            var maxValueString = valuesEncodingElement.Element.Attribute("max").Value;
                            valueEncoding = ParseContinuousValuesEncoding(characterMappingString, minValueString,
                                maxValueString, settingName, out var failureMessage);
                            if (!string.IsNullOrEmpty(failureMessage))
                                Utilities.Log("For " + commandElement.Attribute("name").Value + ", " + failureMessage,
                                    Base.LogLevel.Error);
                            break;

                        case "asciiText": // Preferred value for encoding streaming ascii text, e.g. station labels
                            valueEncoding = new ValueEncodingAsciiText();
                            break;

                        case "byteString": // Preferred value for ip addresses
                            valueEncoding = new ValueEncodingByteString();
                            break;

                    }

                    valueSlots.Add(new DataSlot(placeHolder, settingName, valueEncoding, valueMappings));
                }

            return valueSlots;
        }

        /// <summary>
        /// Each child element contributes one Mapping in document order. An empty name or hexString
        /// is logged with the setting and command names and thrown, while a missing attribute fails
        /// with NullReferenceException at the first Attribute(...).Value.
        /// </summary>
        private static IValueEncoding ParseDiscreteValueEncoding(ElementWithParentage valueEncodingElement,
            XElement settingElement, XElement commandElement)
        {
            var valueMappings = new List<Mapping>();
            foreach (var mappingElement in valueEncodingElement.Element.Elements())
            {
                string mappingName = mappingElement.Attribute("name").Value;
                string mappingHexString = mappingElement.Attribute("hexString").Value;
                if (mappingName == string.Empty || mappingHexString == string.Empty)
                {
                    Utilities.Log(
                        $"The mapping for Setting \"{settingElement.Attribute("name").Value}\" " +
                        $"in Command \"{commandElement.Attribute("name").Value}\" is invalid. Please check the config file.",
                        Base.LogLevel.Error);
                    throw new Exception("Config file for custom RS-232 configuration is invalid.");
                }

                valueMappings.Add(new Mapping(mappingElement.Attribute("name").Value, mappingElement.Attribute("hexString").Value));
            }

            return new ValueEncodingDiscrete(valueMappings);
        }

        /// <summary>
        /// The character mapping is resolved first, so an unrecognised mapping throws before min
        /// and max are checked. Both bounds must be non-empty, or the load aborts. A non-integer
        /// bound logs a warning and falls back to 0 or 100; for example, min="low" and max="255"
        /// give a range of 0 to 255.
        /// </summary>
        IValueEncoding ParseContinuousValuesEncoding(string characterMappingString, string minString, string maxString, string settingName, out string? failureMessage)
        {
            failureMessage = string.Empty;
            var characterMapping = GetCharacterMapping(characterMappingString, settingName);
            int min, max;
            if (!string.IsNullOrEmpty(minString) && !string.IsNullOrEmpty(maxString))
            {
                min = TryParseInt(minString, 0, monitorElement, "min");
                max = TryParseInt(maxString, 100, monitorElement, "max");
            }
            else
            {
                failureMessage = $"Cannot parse value for XML attributes \"min\" or \"max\" from ValueEncoding element.";
                throw new Exception("Config file for custom RS-232 configuration is invalid.");
            }

            return new ValueEncodingContinuous(characterMapping, min, max);
        }

        /// <summary>
        /// Only the three exact strings shown are recognised. Anything else, including an empty
        /// string, is logged with settingName and thrown, so one bad mapping stops the whole load.
        /// </summary>
        private static CharacterMapping GetCharacterMapping(string characterMappingString, string settingName)
        {
            CharacterMapping characterMapping;
            if (characterMappingString == "10is3041")
            {
                characterMapping = CharacterMapping.TenIs3041;
            }
            else if (characterMappingString == "10is3130")
            {
                characterMapping = CharacterMapping.TenIs3130;
            }
            else if (characterMappingString == "10is0A")
            {
                characterMapping = CharacterMapping.TenIs0A;
            }
            else
            {
                Utilities.Log($"Cannot parse value \"{characterMappingString}\"; " +
                              $"controller will not be able to send messages for {settingName}",
                              Base.LogLevel.Error);
                throw new Exception($"Config file for custom RS-232 configuration is invalid.");
            }

            return characterMapping;
        }

        private MessageSkeleton ReadMessageSkeletonFromConfig(XElement skeletonElement)
        {
            var messageSkeleton = new MessageSkeleton();
            // An absent skeleton element yields a default struct: all indices and Wait are 0, and
            // Value and VariableLengthSlot are null.
            if (skeletonElement == null) return messageSkeleton;

            // The attribute has the form "start,end"; for example, "1,-2" gives 1 and -2, and by
            // the MessageSkeleton documentation a negative end counts back from the message's end.
            // A value without a comma throws IndexOutOfRangeException at [1], and parts after a
            // second comma are ignored.
            string checkSummingEndpointsString = ReadElementAttributeFromConfig(new ElementWithParentage(skeletonElement, string.Empty), "checksumEndpoints", false);
            int checksumZeroIndex = 0;
            int checksumLastIndex = 0;
            if (!string.IsNullOrEmpty(checkSummingEndpointsString))
            {
                checksumZeroIndex = TryParseInt(checkSummingEndpointsString.Split(',')[0], 0, monitorElement, "checksumEndpoints");
                checksumLastIndex = TryParseInt(checkSummingEndpointsString.Split(',')[1], 0, monitorElement, "checksumEndpoints");
            }
            // Same "start,end" format and failure behaviour as checksumEndpoints, stored as
            // LengthBytesStart and LengthBytesEnd.
            string lengthEndpointsString = ReadElementAttributeFromConfig(new ElementWithParentage(skeletonElement, string.Empty), "lengthEndpoints", false);
            int lengthZeroIndex = 0;
            int lengthLastIndex = 0;
            if (!string.IsNullOrEmpty(lengthEndpointsString))
            {
                lengthZeroIndex = TryParseInt(lengthEndpointsString.Split(',')[0], 0, monitorElement, "lengthEndpoints");
                lengthLastIndex = TryParseInt(lengthEndpointsString.Split(',')[1], 0, monitorElement, "lengthEndpoints");
            }


            var variableLengthSlot = ReadElementAttributeFromConfig(new ElementWithParentage(skeletonElement, string.Empty), "variableLengthSlot", false);
            var waitString = ReadElementAttributeFromConfig(new ElementWithParentage(skeletonElement, string.Empty), "wait", false);
            // Missing or non-numeric wait leaves wait at 0, without any warning.
            _ = int.TryParse(waitString, out var wait);
            // Value gives the concatenated text content of the element, which is passed to
            // FormatSkeletonString before being stored.
            var value = Utilities.FormatSkeletonString(skeletonElement.Value);
            messageSkeleton = new MessageSkeleton(checksumZeroIndex, checksumLastIndex, lengthZeroIndex, lengthLastIndex, value, variableLengthSlot, wait);
            return messageSkeleton;
        }

        /// <summary>
        /// Only direct children are searched, and the first child whose name equals elementName
        /// wins. The XName comparison includes the namespace, so a namespaced child does not match
        /// a plain name. On a miss it returns a default ElementWithParentage whose Element is null.
        /// parentElement.Element must be non-null, since it is dereferenced without a check.
        /// </summary>
        ElementWithParentage ReadElementFromConfig(ElementWithParentage parentElement, string elementName, bool required)
        {
            ElementWithParentage element = new ElementWithParentage();
            // Location text is the ancestor path plus the requested name; for example, looking up
            // valueFormatting under the root Monitor element gives "<Monitor><valueFormatting>".
            // It is stored as the found element's Parentage and reused in later missing-attribute
            // messages.
            var currentLocation = $"{GetElementAncestorsAndSelf(parentElement.Element, string.Empty)}<{elementName}>";
            var elementWasNull = false;
            // An element with no children cannot contain the target, so that case goes straight to
            // the not-found handling.
            if (parentElement.Element!.HasElements)
            {
                var element_ = parentElement.Element.Elements().ToList().Find(x => x.Name == elementName);
                if (element_ == null)
                {
                    elementWasNull = true;
                }
                else
                {
                    element = new ElementWithParentage(element_, currentLocation);
                }
            }
            else
            {
                elementWasNull = true;
            }

            if (elementWasNull)
            {
                string messageString = $"No element \"{elementName}\" at {currentLocation}";
                if (required)
                {
                    Utilities.Log(messageString, Base.LogLevel.Error);
                    throw new Exception($"Failed to find a required element: {messageString}");
                }
                else
                {
                    Utilities.Log(messageString, Base.LogLevel.Debug);
                }
            }

            return element;
        }

        /// <summary>
        /// Returns the found element's text, or string.Empty when an optional element is missing,
        /// so callers cannot tell an absent element from one that is present but empty.
        /// </summary>
        string ReadElementValueFromConfig(XElement parentElement, string elementName, bool required)
        {
            ElementWithParentage baseElement = new ElementWithParentage(parentElement, string.Empty);
            var element = ReadElementFromConfig(baseElement, elementName, required);
            if (element.Element != null)
            {
                return element.Element.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Recursively prefixes each element, with its name attribute if non-empty, until the root
        /// is reached. For example, a Setting element named Volume under Settings under Monitor
        /// produces "&lt;Monitor&gt;&lt;Settings&gt;&lt;Setting name=Volume&gt;".
        /// </summary>
        string GetElementAncestorsAndSelf(XElement element, string parentageString)
        {
            if (element == null) return string.Empty;
            var nameValue = string.Empty;
            var nameAttribute = element.Attribute("name");
            if (nameAttribute != null)
            {
                nameValue = nameAttribute.Value;
            }
            if (!string.IsNullOrEmpty(nameValue)) nameValue = $" name={nameValue}";
            parentageString = $"<{element.Name}{nameValue}>{parentageString}";
            if (element.Parent == null) return parentageString;
            return GetElementAncestorsAndSelf(element.Parent, parentageString);
        }

        /// <summary>
        /// Handles two kinds of absence. If the element itself is null, the message uses the stored
        /// Parentage, and a required lookup throws Exception. If only the attribute is missing, the
        /// path is rebuilt from the element, and a required lookup throws ArgumentException. An
        /// attribute that is present but empty returns an empty string without logging.
        /// </summary>
        string ReadElementAttributeFromConfig(ElementWithParentage elementWithParentage, string attributeName, bool required)
        {
            var attributeValue = string.Empty;

            if (elementWithParentage.Element == null)
            {
                string messageString = $"No attribute \"{attributeName}\" in {elementWithParentage.Parentage}";
                if (required)
                {
                    Utilities.Log(messageString, Base.LogLevel.Error);
                    throw new Exception(messageString);
                }
                else
                {
                    Utilities.Log(messageString, Base.LogLevel.Debug);
                }
                return attributeValue;
            }

            if (elementWithParentage.Element.Attribute(attributeName) != null)
            {
                attributeValue = elementWithParentage.Element.Attribute(attributeName).Value;
            }
            else
            {
                string parentage = GetElementAncestorsAndSelf(elementWithParentage.Element, string.Empty);
                string messageString = $"No attribute \"{attributeName}\" at {parentage}";
                if (required)
                {
                    Utilities.Log(messageString, Base.LogLevel.Error);
                    throw new ArgumentException(messageString, nameof(attributeName));
                }
                else
                {
                    Utilities.Log(messageString, Base.LogLevel.Debug);
                }
            }
            return attributeValue;
        }
    }
}
