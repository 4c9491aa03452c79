using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;
using System.Threading;
/*
 *  Generic interface to third-party displays controlled over a serial port.
 *  For customized displays, this class can be extended with project-specific methods.
 */
namespace ZalvaTro.GenericMonitorControl
{
    /*
         * <summary>
         * Monitor Control using the SERIAL PORT
         * </summary>
         */
    public class GenericMonitorControl : IDisposable, IGenericMonitorControl
    {
        /// <summary>
        /// Value placeholders V0..V9, in this order, decide which placeholder counts as "first" in
        /// a skeleton.
        /// </summary>
        private static readonly List<string> _possibleValuePlaceholders = new List<string> { "V0", "V1", "V2", "V3", "V4", "V5", "V6", "V7", "V8", "V9" };
        private ISerialPortAdapter _serialPortAdapter;
        private bool _obeyWait;
        private const int DEFAULT_WAIT = 5;
        private string _portName;
        private List<uint>? _displayIDs;

        private readonly GenericMonitorControlConfig _monitorControlConfig;
        public string? ConfigFilePath { get; private set; }
        public string? SerialPortName { get { return _portName; } }
        public List<uint>? DisplayIDs { get { return _displayIDs; } }
        public GenericMonitorControlConfig MonitorControlConfig { get { return _monitorControlConfig; } }

        /// <summary>
        /// Serial Port Constructor
        /// </summary>
        public GenericMonitorControl() : this(null, null) { }
        public GenericMonitorControl(ISerialPortAdapter? serialPortAdapter) : this(serialPortAdapter, null) { }
        public GenericMonitorControl(ISerialPortAdapter? serialPortAdapter, GenericMonitorControlConfig? config)
        {
            // A missing adapter or config is replaced by a default instance, so both fields are
            // never null after construction.
            _serialPortAdapter = serialPortAdapter ?? new SerialPortAdapter();
            _monitorControlConfig = config ?? new GenericMonitorControlConfig();
        }

        /// <summary>
        /// This overload neither runs OnStart commands nor is required before them. It only sets
        /// the display list, reads the config and opens the port with its settings.
        /// </summary>
        public virtual bool Initialize(List<uint> displayIds, string portName, string? configFilePath, bool obeyWait)
        {
            ConfigFilePath = configFilePath;
            _obeyWait = obeyWait;
            _displayIDs = displayIds;
            if (!string.IsNullOrEmpty(configFilePath))
            {
                Utilities.Log("Initializing customizable display controller; reading configuration from file at " + configFilePath);
                // Reading the file fills the existing config object, so the config passed to the
                // constructor gets overwritten by file values.
                _monitorControlConfig.ReadConfiguration(configFilePath);
                Utilities.Log("Finished reading configuration file.\r\n");
            }

            int readTimeoutForMonitor = _monitorControlConfig.ReadTimeout;
            _portName = portName;
            return _serialPortAdapter.Initialize(portName, _monitorControlConfig.Baud, _monitorControlConfig.DataBitsCount, _monitorControlConfig.Parity, _monitorControlConfig.StopBits, readTimeoutForMonitor, _monitorControlConfig.WriteTimeout, _monitorControlConfig.ReadWait);
        }

        public virtual bool Initialize(List<uint> displayIds, string portName, string? configFilePath)
        {
            // This overload always obeys configured waits and runs OnStart commands only after the
            // port opens successfully.
            var success = Initialize(displayIds, portName, configFilePath, true);
            if (success)
            {
                RunOnStartCommands();
            }
            return success;
        }

        // this may be a project-specific function!
        private void RunOnStartCommands()
        {
            // do commands specified in the config file as occurring "OnStart":
            if (MonitorControlConfig.MonitorControlEvents.ContainsKey("OnStart"))
            {
                Utilities.Log("Running OnStart commands called for in the configuration file...");
                // OnStart settings are applied in config order, and each one is sent to every
                // display.
                foreach (SettingToSet setting in MonitorControlConfig.MonitorControlEvents["OnStart"])
                {
                    SetSettingValueForDisplays(setting.Setting, setting.Value);
                }
            }
        }

        /// <summary>
        /// This function can support a project-specific specialization on the base MonitorControl class.
        /// It sends a command to the serial port as defined for the indicated command name
        /// Set value is one of the possiblities defined for the specified command
        /// THIS IS THE HIGHEST-LEVEL OPERATION, to set a setting name to a value.
        /// </summary>
        /// <param name="settingName">Name corresponding to the setting we want to manage on the display.</param>
        /// <param name="settingValueTargetString">The value we want to set the setting designated by SettingName, to.</param>
        /// <returns>true if the send message is successful; determined by the response to the get message, not the set message.</returns>
        public virtual bool SetSettingValueForDisplays(string settingName, string settingValueTargetString)
        {
            bool succeeded = true;
            // Initialize must have run first; the display list is dereferenced without a null
            // check.
            foreach (uint displayId in _displayIDs!)
            {
                var setAttempts = SetSettingOnDisplay(displayId, settingName, settingValueTargetString);
                if (setAttempts.Count > 0)
                {
                    SetAttemptsLogger setAttemptsLogger = new SetAttemptsLogger(_monitorControlConfig);
                    setAttemptsLogger.LogSetOrQueryAttempts(displayId.ToString(), settingName, settingValueTargetString, setAttempts.Last(), setAttempts.Count);
                    // Only the last attempt per display decides success. One failing display makes
                    // the whole call return false, though the remaining displays are still
                    // processed.
                    if (setAttempts.Last().Succeeded == false)
                    {
                        succeeded = false;
                    }
                } else {
                    // If the number set attempts was 0, this means something went wrong.
                    succeeded = false; // Even if one display fails to do what is expected, the project is in an anomalous state. Better to be safe.
                }
            }
            return succeeded;
        }

        private List<SetOrQueryAttempt> SetSettingOnDisplay(uint displayId, string settingName, string settingValueTargetString)
        {
            List<string> failureMessages = new List<string>();
            List<string> otherErrorMessages = new List<string>();
            string settingQueryValueReceived = string.Empty;

            MonitorCommand setCommand = new MonitorCommand();

            try {
                // A missing setting name or command name throws KeyNotFoundException, which is
                // caught and turned into a failed attempt.
                var commandName = _monitorControlConfig.SettingCommandMappings[settingName];
                setCommand = _monitorControlConfig.MonitorCommands![commandName];
            } catch (Exception ex) {
                failureMessages.Add("setting-command mapping for setting \"" + settingName + "\" is missing or invalid. Unable to create message to send to display, with exception " + ex.Message);
                return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, new SetAndGetExchangePair(), false, failureMessages, otherErrorMessages, false)};                
            }
            
            switch (setCommand.SetScheme)
            {
                case SetScheme.DirectSet:

                        // Generate the bytes to send for the Set Command:
                        var dataSlotValueThatCanBeUsedForSet = GenerateDataSlotValueForSetMessage(setCommand, settingName, settingValueTargetString);
                        if (failureMessages.Any())
                        {
                            return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, new SetAndGetExchangePair(), false, failureMessages, otherErrorMessages, false) };
                        }

                        // Get the result of a SET message and the result of a QUERY message used to verify whether the expected value was set 
                        return SendSetMessage(dataSlotValueThatCanBeUsedForSet, setCommand, displayId, true);

                case SetScheme.MessageSeries:
                    var dataSlotValuesToSendToMeetTarget = GetDataSlotValuesForSetByMessageSeries(settingName, settingValueTargetString, displayId, setCommand);
                    if (failureMessages.Any())
                    {
                        return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, new SetAndGetExchangePair(), false, failureMessages, otherErrorMessages, false) };
                    }
                        
                    // (1) Set command(s):
                    var setAttemptsList = new List<SetOrQueryAttempt>();
                    // Each send overwrites the list, so only the attempts of the final step
                    // message are kept for the verdict.
                    foreach (var dataSlotValueToSend in dataSlotValuesToSendToMeetTarget)
                    {
                        setAttemptsList = new List<SetOrQueryAttempt> { SendMessage(dataSlotValueToSend, displayId, setCommand, false) };
                    }

                    // (2) Query command to try to verify the latest set command:
                    var getExchangeFinal = QueryDisplayForSetting(displayId, settingName, string.Empty);
                    
                    if (setAttemptsList.Any())
                    {
                        var lastSetExchange = setAttemptsList.Last().SetAndGetExchangePair;
                        // Using the query attempt and the set attempt, define the result that can be returned as the single last set attempt:
                        SetAndGetExchangePair singleSetAndGetExchange = new SetAndGetExchangePair(lastSetExchange.SetExchange, getExchangeFinal);

                        // The indexer throws if the final query did not return this setting.
                        var querryResponseMatchesTarget = getExchangeFinal.SettingValuePairsReceived != null && getExchangeFinal.SettingValuePairsReceived.ContainsKey(settingName) && getExchangeFinal.SettingValuePairsReceived[settingName] == dataSlotValuesToSendToMeetTarget.Last().TargetValueApproximated;
                        return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, singleSetAndGetExchange, false, failureMessages, otherErrorMessages, querryResponseMatchesTarget) };
                        
                    }
                    else
                    {
                        failureMessages.Add("Failed to generate send messages for set-by-series-of-messages approach. ");
                        // This is the only path here that marks the attempt as
                        // FailedAndStopTrying.
                        return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, new SetAndGetExchangePair(), true, failureMessages, otherErrorMessages, false) };
                    }
                    
                // The toggle scheme cycles the display through its values. Each round checks the
                // current value, sends a toggle if needed, and queries again.
                case SetScheme.CycleThroughSettings:
                    // This is complicated. We don't know what the value is, and it can only be changed step by step.
                    // This function will have to run a number of rounds of get and set functions, where the get function
                    // determines what value is set at the display, and how to get there.
                    
                    // Send a command to toggle the value. Then retrieve the current value. Compare it to the target value.
                    // If it's the same value as we want, done.
                    // If not, send the command again, and retrieve the current value again. Repeat until target value
                    // is reached.

                    // Send this message every time we want to cycle through the possible values for the setting
                    // Use this same query message in parsing the reply to determine if the set was successful
                    string dataSlotValueForCycleSetPlaceholder = string.Empty;
                    DataSlotValue dataValue = new DataSlotValue();
                    string queryResponse = string.Empty, hexString = string.Empty;
                    byte[] bytesToSend;

                    // Exchange returned;
                    Exchange setExchange = new Exchange();
                    Exchange getExchange = QueryDisplayForSetting(displayId, settingName, string.Empty);

                    SetAndGetExchangePair result = new SetAndGetExchangePair();

                    var settingValueCurrent = string.Empty;

                    // We know the command to use to set the value, the bytes for the setting, and the circumstances 
                    // in which to send it (when the current value doesn't correspond to what the caller wants to set).
                    // Call the setCommand function which will, from the commands list, get the appropriate messageSkeleton structure,
                    // the list of dataslots, set up a dataslotvalue for the setting to change, and send the corresponding value.
                    var toggleSetAttemptsList = new List<SetOrQueryAttempt>();

                    // find the first of the possible valuePlaceholders in setSkeleton to get the name of the dataSlot as represented in the message: 
                    MessageSkeleton setSkeleton = setCommand.MessageSkeletonsDict["SetSkeleton"];
                    // The set skeleton must contain at least one V0..V9 placeholder. The first one
                    // in that list's order names the toggle slot.
                    dataSlotValueForCycleSetPlaceholder = GetSkeletonValuePlaceholders(setSkeleton)[0];

                    DataSlot dataSlot = setCommand.DataSlots.Find(x => x.PlaceHolder == dataSlotValueForCycleSetPlaceholder);
                    ValueEncodingDiscrete valueEncodingToggle = (ValueEncodingDiscrete)dataSlot.ValuesEncoding;
                    // The toggle slot's Discrete mappings must include one named "TOGGLE". Find
                    // returns null otherwise.
                    string message = valueEncodingToggle.Mappings.Find(x => x.Name == "TOGGLE").HexString;
                    hexString = string.Empty;
                    bytesToSend = Utilities.ConvertHexStringToBytes(message, out hexString);
                    if (string.IsNullOrEmpty(hexString))
                    {
                        dataValue = new DataSlotValue( dataSlotValueForCycleSetPlaceholder!, dataSlot.Name, ValueEncodingType.Discrete, bytesToSend, settingValueTargetString, settingValueTargetString, string.Empty, string.Empty);
                        DataSlot dataSlotForSetting = setCommand.DataSlots.Find(x => x.Name == settingName);
                        // The number of values the setting can take bounds the number of toggles,
                        // so a display that never reaches the target cannot loop forever.
                        var valueCount = ((ValueEncodingDiscrete)dataSlotForSetting.ValuesEncoding).Mappings.Count;

                        // Setting the display any additional times should return a message indicating an "invalid" user request.
                        int i = 0;
                        for (; i < valueCount; i++)
                        {
                            if(getExchange.SettingValuePairsReceived != null && getExchange.SettingValuePairsReceived.Any() && getExchange.SettingValuePairsReceived.ContainsKey(settingName))
                            {
                                // If a query returns nothing for the setting, the value seen in
                                // the previous round is kept.
                                settingValueCurrent = getExchange.SettingValuePairsReceived![settingName];
                            }

                            if (settingValueCurrent == settingValueTargetString)
                            {
                                result = new SetAndGetExchangePair(setExchange, getExchange);
                                
                                return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, result, false, failureMessages, otherErrorMessages, true) };
                            } 
                            else
                            {
                                // The toggle's own reply is not inspected; success is judged only
                                // by the following query.
                                SendMessage(dataValue, displayId, setCommand, false);
                                getExchange = QueryDisplayForSetting(displayId, settingName, string.Empty);
                            }
                        }
                        // If the value the caller tried to set was not found to be set in the display after querying it
                        // as many times as necessary to check all the settings, record that as a potential issue,
                        // but don't tell the caller it's an error.
                        failureMessages.Add("Sent " + i + "toggle commands, but failed to reach target value.");
                        return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, new SetAndGetExchangePair(), false, failureMessages, otherErrorMessages, false) };
                    }
                    else
                    {
                        failureMessages.Add("Failed to generate a message to send to the display: " + hexString);
                        return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, new SetAndGetExchangePair(), true, failureMessages, otherErrorMessages, false) };
                    }
                default:
                    failureMessages.Add("Handling for commands with setScheme=\"" + setCommand.SetScheme + "\" is not implemented.");
                    return new List<SetOrQueryAttempt> { new SetOrQueryAttempt(settingValueTargetString, new SetAndGetExchangePair(), false, failureMessages, otherErrorMessages, false) };
            }
        }

        /// <summary>
        /// Generate the string to send over serial with a populated message for the display.
        /// This is the simple case where commands to set a setting on a display correspond one-one with the settings they can manipulate.
        /// </summary>
        private static DataSlotValue GenerateDataSlotValueForSetMessage(MonitorCommand monitorCommand, string settingName, string settingValueTargetString)
        {
            List<DataSlot> dataSlots = monitorCommand.DataSlots;
            MessageSkeleton setSkeleton = monitorCommand.MessageSkeletonsDict["SetSkeleton"];
            DataSlotValue returnValue = new DataSlotValue();
            // Response example: "45 00 07 02 8F 67 DD 47 00 42 00 04 00 00"

            MessageSkeleton theQueryResponseSkeleton = monitorCommand.MessageSkeletonsDict["QueryRespSkeleton"];
            List<string> setValuePlaceholders = GetSkeletonValuePlaceholders(setSkeleton);
            string placeholderName = setValuePlaceholders[0]; // assume exactly one placeholder in the skeletons!

            DataSlot theSetSkeletonDataSlot = dataSlots.Find(x => x.PlaceHolder == placeholderName); //setValuePlaceholders are sorted alphabetically
            // Find returns null for a missing placeholder. Reading Name then throws before this
            // check can report it.
            if (string.IsNullOrEmpty(theSetSkeletonDataSlot.Name))
            {
                returnValue.GenerationError = "Failed to find a dataSlot in command \"" + monitorCommand.Name + "\" matching placeholder \"" + placeholderName + "\".";
                return returnValue;
            }
            // For set commands, the skeleton should only have one value placeholder, but take the one (and only) one of the setValuePlaceholders
            // Find the dataSlot for the setting being queried for (there's always just one)
            DataSlot theQuerySkeletonDataSlot = dataSlots.Find(x => x.Name == settingName);

            // For "set" commands, both the setting value placeholder and the name of the data slot being queried are the same
            if (theSetSkeletonDataSlot.Name == settingName)
            {
                switch (theSetSkeletonDataSlot.ValuesEncoding.EncodingType())
                {
                    case ValueEncodingType.Discrete:
                        ValueEncodingDiscrete setValuesEncoding = (ValueEncodingDiscrete)theSetSkeletonDataSlot.ValuesEncoding;
                        returnValue = GenerateDataSlotValueForDiscreteData(settingName, settingValueTargetString, theSetSkeletonDataSlot, setValuesEncoding);
                        break;
                    case ValueEncodingType.Continuous:
                        ValueEncodingContinuous valuesEncoding = (ValueEncodingContinuous)theSetSkeletonDataSlot.ValuesEncoding;
                        returnValue = GenerateDataSlotValueForContinuousData(settingValueTargetString, theSetSkeletonDataSlot, valuesEncoding);
                        break;
                    case ValueEncodingType.AsciiText:
                        ValueEncodingAsciiText setValuesEncodingText = (ValueEncodingAsciiText)theSetSkeletonDataSlot.ValuesEncoding;
                        returnValue = GenerateDataSlotValueForTextData(settingValueTargetString, theSetSkeletonDataSlot);
                        break;
                    case ValueEncodingType.ByteString:
                        ValueEncodingByteString setValuesEncodingByteString = (ValueEncodingByteString)theSetSkeletonDataSlot.ValuesEncoding;
                        returnValue = GenerateDataSlotValueForByteStringData(settingValueTargetString, theSetSkeletonDataSlot);
                        break;
                }
            }
            else // it's likely a display has a generic command for, for example, position X and Y, which may be selectable in an UP and DOWN command.
            {
                returnValue.GenerationError += " Failed to match \"" + settingName + "\" to a dataSlot in command \"" + monitorCommand.Name + "\".";
            }
            return returnValue;
        }

        /// <summary>
        /// Generate the string to send over serial with a populated message for the display.
        /// This is the more complicate case where commands to set a setting on a display correspond one-one with the settings they can manipulate.
        /// Instead, there are a pair of commands, such as UP and DOWN, that manipulate the target setting incrimentally (in "small" increments).
        /// This function sends the method to send the messages in increments, until the target is met or surpassed.
        /// </summary>
        private List<DataSlotValue> GetDataSlotValuesForSetByMessageSeries(string settingName, string settingValueTargetString, uint displayID, MonitorCommand monitorCommand)
        {
            string failureMessage = string.Empty;
            List<DataSlot> dataSlots = monitorCommand.DataSlots;
            MessageSkeleton setSkeleton = monitorCommand.MessageSkeletonsDict["SetSkeleton"];
            DataSlotValue returnValue = new DataSlotValue();
            MessageSkeleton theQueryResponseSkeleton = monitorCommand.MessageSkeletonsDict["QueryRespSkeleton"];

            // find the first of the possible valuePlaceholders in setSkeleton to get the name of the dataSlot as represented in the message: 
            List<string> setSkeletonValuePlaceholders = GetSkeletonValuePlaceholders(setSkeleton);
            string setSkeletonPlaceholderName = setSkeletonValuePlaceholders[0]; // assume exactly one placeholder in the skeletons!

            DataSlot setSkeletonDataSlot = dataSlots.Find(x => x.PlaceHolder == setSkeletonPlaceholderName); //setValuePlaceholders are sorted alphabetically
            if (string.IsNullOrEmpty(setSkeletonDataSlot.Name))
            {

                failureMessage += "Failed to find a dataSlot in command \"" + monitorCommand.Name + "\" matching placeholder \"" + setSkeletonPlaceholderName + "\".";
                return new List<DataSlotValue> { returnValue };
            }

            // Find the dataSlot for the setting being queried for (there's always just one)
            ValueEncodingDiscrete setSkeletonSlotValueEncoding = (ValueEncodingDiscrete)setSkeletonDataSlot.ValuesEncoding;

            DataSlot querySkeletonDataSlot = dataSlots.Find(x => x.Name == settingName); //setValuePlaceholders are sorted alphabetically
            if (string.IsNullOrEmpty(querySkeletonDataSlot.Name))
            {

                failureMessage += "Failed to find a dataSlot in command \"" + monitorCommand.Name + "\" matching placeholder \"" + settingName + "\".";
                return new List<DataSlotValue> { returnValue };
            }

            // The set slot must use Discrete encoding, holding the UP and DOWN mappings. The
            // queried setting's slot must use Continuous encoding, since it gives Min and Max. The
            // casts throw otherwise.
            ValueEncodingContinuous querySkeletonDataSlotEncoding = (ValueEncodingContinuous)querySkeletonDataSlot.ValuesEncoding;

            failureMessage = string.Empty;
            var pairsOfByteStringsToIncrimentDecrimentSetting = new List<DataSlotValue>();
            string queryResponse = string.Empty;
            List<string> queryResponseValuePlaceholders = GetSkeletonValuePlaceholders(theQueryResponseSkeleton);

            string valueReceived = string.Empty;
            string responseParsingError = string.Empty;

            // Get the current value for this setting:

            Exchange getExchange = QueryDisplayForSetting(displayID, settingName, string.Empty);
            if (responseParsingError != string.Empty)
            {
                failureMessage += responseParsingError;
            }
            // If the first query failed, an empty list is returned. The caller then reports that
            // no series messages could be generated.
            if(getExchange.SendMessageErrors!.Any())
            {
                return pairsOfByteStringsToIncrimentDecrimentSetting;
            }

            if (getExchange.SettingValuePairsReceived.ContainsKey(settingName))
            {
                valueReceived = getExchange.SettingValuePairsReceived[settingName];
            }
            
            // An empty current value, meaning the display did not report the setting, also yields
            // an empty list.
            if (valueReceived != string.Empty)
            {
                valueReceived = getExchange.SettingValuePairsReceived[settingName];
                int intValueCurrent;
                if (!int.TryParse(valueReceived, out intValueCurrent))
                {
                    failureMessage += "\r\nFailed to parse current value string " + valueReceived + " in SetByMessageSeries method.";
                    return pairsOfByteStringsToIncrimentDecrimentSetting;
                }

                bool increment = false;
                int intValueTarget;
                if (!int.TryParse(settingValueTargetString, out intValueTarget))
                {
                    failureMessage += "\r\nFailed to parse target value string " + settingValueTargetString + " in SetByMessageSeries method.";
                    return pairsOfByteStringsToIncrimentDecrimentSetting;
                }
                // An equal current and target value falls through to DOWN. The step count is then
                // zero, so nothing is sent.
                if (intValueTarget > intValueCurrent)
                {
                    increment = true;
                }

                /* This generates a single up or down command that will incriment or decriment the current value by some quantum.
                   The increments are expected to be smaller than the allowed range for the setting.
                   Then the desired number of increments or decriments are later commanded by the calling function. */
                Mapping mapping = new Mapping();
                if (increment)
                {
                    mapping = setSkeletonSlotValueEncoding.Mappings.Find(x => x.Name == "UP");
                    if (string.IsNullOrEmpty(mapping.HexString))
                    {
                        failureMessage += "\r\nFailed to find mapping named \"UP\" for \"" + monitorCommand.Name + "\"; won't be able to set the value as requested.";
                    }
                }
                else
                {
                    mapping = setSkeletonSlotValueEncoding.Mappings.Find(x => x.Name == "DOWN");
                    if (string.IsNullOrEmpty(mapping.HexString))
                    {
                        failureMessage += "\r\nFailed to find mapping named \"DOWN\" for \"" + monitorCommand.Name + "\"; won't be able to set the value as requested.";
                    }
                }

                // if we found a message to send in the dataslot's mapping, record that as the message to send:
                if (!string.IsNullOrEmpty(mapping.HexString))
                {
                    string failMessage = string.Empty;
                    var bytesToSendFor1Increment = GetBytesFromString(mapping, out failMessage);
                    if (failMessage != string.Empty)
                    {
                        failureMessage += "\r\n" + failMessage;
                    }
                    if (bytesToSendFor1Increment != Array.Empty<byte>())
                    {
                        // Determine how many times (and each time, how much) we need to incriment or decrement this setting to meet the value passed in based on the "increment" size:
                        int minValueContinuous = querySkeletonDataSlotEncoding.Min;
                        int maxValueContinuous = querySkeletonDataSlotEncoding.Max;
                        // This is the number of single-step UP or DOWN messages: the percentage
                        // difference scaled to the absolute range. For current 40, target 60, Min
                        // 0, Max 100, the result is 20 * 100 / 100 = 20 sends.
                        var howMuch = Math.Abs((intValueTarget - intValueCurrent) * (maxValueContinuous - minValueContinuous) / 100d);
                        // Convert.ToInt32 rounds the double to the nearest integer, with halves
                        // going to the even neighbour. A difference that scales to less than 0.5
                        // produces no sends at all.
                        for (int numSends = Convert.ToInt32(howMuch), i = 0; i < numSends; ++i)
                        {
                            int possibleTargetValue;
                            // Every entry carries the same target and approximated value. Only the
                            // last entry is compared with the final query in SetSettingOnDisplay.
                            Utilities.GetAbsoluteValueFromPercentage(intValueTarget, querySkeletonDataSlotEncoding, out possibleTargetValue);
                            pairsOfByteStringsToIncrimentDecrimentSetting.Add(new DataSlotValue(setSkeletonDataSlot.PlaceHolder, setSkeletonDataSlot.Name, ValueEncodingType.Discrete, bytesToSendFor1Increment, settingValueTargetString, possibleTargetValue.ToString(), String.Empty, failureMessage));
                        }
                    }
                }
            }

            return pairsOfByteStringsToIncrimentDecrimentSetting;
        }

        private MonitorCommand GetCommandForSetting(string settingName)
        {
            MonitorCommand command = new MonitorCommand();
            if (_monitorControlConfig.SettingCommandMappings.ContainsKey(settingName))
            {
                string commandName = _monitorControlConfig.SettingCommandMappings[settingName];
                if (_monitorControlConfig.MonitorCommands!.ContainsKey(commandName))
                {
                    command = _monitorControlConfig.MonitorCommands[commandName];
                }
            }
            return command;
        }
        
        public string GetCurrentSettingValue(string settingName, LogLevel maxLogLevel)
        {
            string value;
            Dictionary<string, string> querystringToValue = QueryDisplaysForSetting(settingName, maxLogLevel);
            // If the setting differs between displays, the value returned is the "(Differs by
            // display.)" text, not a number.
            if (querystringToValue.ContainsKey(settingName)) {
                value = querystringToValue[settingName];
            }
            else {
                return string.Empty;
            }
            return value;
        }

        // Handles getting and enumerating the results from all displays
        // Note: it can't handle settings that differ among displays.
        public Dictionary<string, string> QueryDisplaysForSetting(string settingNameQueried, LogLevel maxLogLevel)
        {
            Dictionary<string, string> querystringToValue = new Dictionary<string, string>();

            bool success = false;
            foreach (var displayId in DisplayIDs!)
            {
                var exchange = QueryDisplayForSetting(displayId, settingNameQueried, string.Empty);
                SetAndGetExchangePair queryresultBeingProcessed = new SetAndGetExchangePair(new Exchange(), exchange);

                string targetValueAsSent = "(none)";
                bool querryResponseWasSameAsTargetIfApplicable = false;
                if (exchange.SendMessageErrors.Count == 0 && exchange.SettingValuePairsReceived.Count > 0)
                {
                    querryResponseWasSameAsTargetIfApplicable = true;
                    foreach (var settingValue in exchange.SettingValuePairsReceived.Keys)
                    {
                        if (querystringToValue.ContainsKey(settingValue))
                        {
                            if (querystringToValue[settingValue] != exchange.SettingValuePairsReceived[settingValue])
                            {
                                // Once displays disagree, this fixed text replaces the value.
                                // Later displays compare against the text, so it stays in place.
                                querystringToValue[settingValue] = "(Differs by display.)";
                            }
                        }
                        else
                        {
                            querystringToValue.Add(settingValue, exchange.SettingValuePairsReceived[settingValue]);
                        }
                    }
                }
                List<SetOrQueryAttempt> setAttemptsInAlistForLogging = new List<SetOrQueryAttempt> { new SetOrQueryAttempt(targetValueAsSent, queryresultBeingProcessed, success, new List<string>(), new List<string>(), querryResponseWasSameAsTargetIfApplicable) };
                SetAttemptsLogger setAttemptsLogger = new SetAttemptsLogger(MonitorControlConfig);
                setAttemptsLogger.LogSetOrQueryAttempts(displayId.ToString(), settingNameQueried, targetValueAsSent, setAttemptsInAlistForLogging.Last(), exchange.AttemptsMade, maxLogLevel);
            }
            return querystringToValue;
        }

        // query one setting only on one display
        // From this operation, we have a list of key-value pairs of settings returned
        private Exchange QueryDisplayForSetting(uint displayID, string settingName, string byteStringToMask)
        {
            string errString = string.Empty;
            // Get the subproperties to build the query call for this setting:

            // map the setting to the command and then get details about the command
            // each provided setting name should be in a mapping in terms of an attribute of command to use to manipulate it. 

            var commandForSetting = GetCommandForSetting(settingName);
            // A command not found in the config has default values. The lookup below detects that
            // by its empty Name.
            var maxRetries = commandForSetting.MaxAttempts;
            if (!string.IsNullOrEmpty(commandForSetting.Name))
            {
               
                MessageSkeleton querySkeleton = commandForSetting.MessageSkeletonsDict["QuerySkeleton"];
                MessageSkeleton queryResponseSkeleton = commandForSetting.MessageSkeletonsDict["QueryRespSkeleton"];

                // Query can have no attributes at all in the config file if there's nothing to ask the display and it just responds.
                string missingSkeletonsMessage = string.Empty;
                // Both skeletons are required to query. If both are empty, the message names only
                // the response skeleton.
                if (string.IsNullOrEmpty(querySkeleton.Value))
                {
                    missingSkeletonsMessage = "query skeleton for this command is empty!";
                } 
                if (string.IsNullOrEmpty(queryResponseSkeleton.Value))
                {
                    missingSkeletonsMessage = "query response skeleton for this command is empty!";
                }
                if (!string.IsNullOrEmpty(missingSkeletonsMessage)) {
                    errString += "\r\nFailed to construct message(s) to query \"" + settingName + "\", because " + missingSkeletonsMessage + " Giving up.";
                    return new Exchange {
                        SendMessageErrors = new List<string> {errString}
                    };
                }

                string requestParsingError = string.Empty;
                // The query is built with no data slot values, so only the display ID, length,
                // framing and checksum are filled in.
                MessageAndWait requestCreated = GenerateMessageBytes(_monitorControlConfig.CheckSumComputationScheme, displayID, new List<DataSlotValue>(), querySkeleton);

                if (!string.IsNullOrEmpty(requestCreated.GenerationError))
                {
                    errString += "\r\n" + requestCreated.GenerationError;
                    errString += "\r\nFailed to construct message(s) to query \"" + settingName + "\", giving up.";
                    return new Exchange {
                        SendMessageErrors = new List<string> {errString}
                    };
                }

                // Try to query the display for a setting up to <MaxAttempts> times if necessary
                int attemptNumber = 0;
                bool success = false;
                Exchange exchangeResult = new Exchange();
                // Queries repeat until a reply yields at least one setting value, up to
                // MaxAttempts times. Only the last attempt's Exchange is returned.
                while (success == false && attemptNumber < maxRetries)
                {
                    attemptNumber++;
                    // Send the command (and possibly wait) and take the returned value

                    var cmdKeyValuePair = "QueryRespSkeleton";
                    string displayResponse;
                    string actionAttempted = Utilities.GetHexAsciiStringFromByteArray(requestCreated.Bytes);
                    var sendBytesError = SendBytes(requestCreated.Bytes);
                    if (_obeyWait)
                    {
                        // The skeleton's Wait gives the display time to answer before the read. It
                        // is skipped when obeyWait is false.
                        Thread.Sleep(requestCreated.Wait);
                    }
                    // The mask is forwarded so that replies preceded by the set acknowledgement
                    // can still be parsed.
                    var exchange = ReadMessage(actionAttempted, commandForSetting, queryResponseSkeleton, cmdKeyValuePair, new Dictionary<string,string>(), byteStringToMask);
                    if (requestParsingError != string.Empty || !string.IsNullOrEmpty(sendBytesError)) {
                        if (requestParsingError != string.Empty) {
                            errString += "\r\n" + requestParsingError;
                        }
                        if (!string.IsNullOrEmpty(sendBytesError)) {
                            exchange.SendMessageErrors.Add(sendBytesError);
                        }
                    }
                    else if(exchange.SettingValuePairsReceived.Keys.Any())
                    {
                        success = true;
                    }

                    // AttemptsMade is the 1-based count, used in logging of the query result.
                    exchange.AttemptsMade = attemptNumber;
                    exchangeResult = exchange;
                }
                return exchangeResult;
            }
            return new Exchange {
                SendMessageErrors = new List<string> {"Failed to find a command corresponding to setting \"" + settingName + "\" in the config file."}
            };
        }

        /// <summary>
        /// This function takes a settings value and command configuration,
        /// generates the string to send to the display using it, sends it,
        /// processes the response, and then (optionally) sends a query to verify
        /// that the setting values were received successfully.
        /// It does retries of sending the setting request message.
        /// </summary>
        /// <param name="monitorCommand">The command configuration from the config file for the setting to set.</param>
        /// <param name="dataSlotValue">The pair of values for the DataSlot we're trying to set and the value to set it to</param>
        /// <param name="sendRequestMessageToVerify">whether to send a query message to check whether the set settings are routed to the display</param>
        /// <param name="displayId">The single ID of the display to send the set command to</param>
        /// <returns>true when the last round of exchanges results in the display determining that the setting it's set to be what's in the message</returns>
        private List<SetOrQueryAttempt> SendSetMessage(DataSlotValue dataSlotValue, MonitorCommand monitorCommand, uint displayId, bool sendRequestMessageToVerify)
        {
            // A short pause before every set separates consecutive commands on the line.
            Thread.Sleep(DEFAULT_WAIT); // Maybe not needed, but safe... use this to give hardware a fresh start before sending a new command.
            string dataSlotName = dataSlotValue.DataSlotName;
            List<SetOrQueryAttempt> setResults = new List<SetOrQueryAttempt>();

            // An empty TargetValue means generation failed earlier. A single failed attempt
            // carries the generation error, so callers always get at least one element.
            if (!string.IsNullOrEmpty(dataSlotValue.TargetValue))
            {
                // Send the command while there is no indication an attempt was actually made:
                int attempts = 0;
                var success = false;
                // Retries continue until a verdict is reached or MaxAttempts is used. One
                // SetOrQueryAttempt is recorded per try.
                while (success == false && attempts < monitorCommand.MaxAttempts) // This assumes sendGoodCommand will block until monitor responds (or doesn't).
                {
                    attempts++;
                    var setAttempt = SendMessage(dataSlotValue, displayId, monitorCommand, sendRequestMessageToVerify);
                    
                    // The approximated value is copied only when it differs, for example when a
                    // continuous target was rounded to a value the display can hold.
                    if (!string.IsNullOrEmpty(dataSlotValue.TargetValueApproximated) && dataSlotValue.TargetValueApproximated != dataSlotValue.TargetValue)
                    {
                        setAttempt.TargetValueApproximated = dataSlotValue.TargetValueApproximated;
                    }

                    // An unusual case is when the get command gets a response it should also parse, but the set message is not able to be so verified.
                    var exchange = setAttempt.SetAndGetExchangePair;
                    // A query counts as proof only if it returns this slot's name with exactly the
                    // approximated target value.
                    var wasSuccessfulSet = (exchange.GetExchange.SettingValuePairsReceived != null && exchange.GetExchange.SettingValuePairsReceived.ContainsKey(dataSlotName) && exchange.GetExchange.SettingValuePairsReceived[dataSlotName] == dataSlotValue.TargetValueApproximated);
                    // Without a query skeleton, a set reply whose success check is Valid or
                    // NotApplicable is accepted as a verified set.
                    var successfullySetValueThatCanBeVerified = (string.IsNullOrEmpty(monitorCommand.MessageSkeletonsDict["QuerySkeleton"].Value) && (exchange.SetExchange.Success.Check == Check.Valid || exchange.SetExchange.Success.Check == Check.NotApplicable)) || wasSuccessfulSet;
                    // With neither a set-reply skeleton nor a query skeleton, nothing can be
                    // checked, so the set is accepted rather than retried.
                    var setCannotBeVerified = string.IsNullOrEmpty(monitorCommand.MessageSkeletonsDict["SetRespSkeleton"].Value) && string.IsNullOrEmpty(monitorCommand.MessageSkeletonsDict["QuerySkeleton"].Value);
                    // A stop-trying attempt also ends the loop here after a message generation
                    // failure, but is not marked Succeeded.
                    if (setAttempt.FailedAndStopTrying || successfullySetValueThatCanBeVerified || setCannotBeVerified) // This is NOT failure to SET at the display if the thing cannot be verified.
                    {
                        setAttempt.Succeeded = !setAttempt.FailedAndStopTrying;
                        success = true;
                    }
                    setResults.Add(setAttempt);
                }
            }
            else
            {
                // Add failed attempts each time too, just so the list will be populated enough that the calling code
                // can depend on there being elements of it for information:
                SetOrQueryAttempt failedSetAttempt = new SetOrQueryAttempt
                {
                    FailureMessages = new List<string> { dataSlotValue.GenerationError }
                }; 
                setResults.Add(failedSetAttempt);
            }
            return setResults;
        }

        public static DataSlotValue GenerateDataSlotValueForDiscreteData(string settingName, string settingValueTargetString, DataSlot theSetSkeletonDataSlot, ValueEncodingDiscrete valueEncoding)
        {
            // Find the value name that corresponds to the desired value to set (Must check for uniqueness during config file validation):
            string failureMessage = string.Empty;
            DataSlotValue retVal = new DataSlotValue();
            Mapping mapping = new Mapping();
            // An empty target is accepted only when the encoding has exactly one mapping, for
            // example a single command with no value choice.
            if (settingValueTargetString == "") // Special case: If there's only one parameter, accept a blank target value
            {
                if (valueEncoding.Mappings.Count == 1)
                {
                    mapping = valueEncoding.Mappings[0]; // use the only thing that's there.
                } else {
                    failureMessage += "The target value for setting \"" + settingName +"\" is empty, so no message will be sent!";
                    return retVal;
                }
            } else {
                // Names are matched exactly and case-sensitively. With duplicate names, the first
                // mapping wins.
                mapping = valueEncoding.Mappings.Find(x => x.Name == settingValueTargetString);
            }

            if (string.IsNullOrEmpty(mapping.HexString))
            {
                failureMessage += " No byte value for setting \"" + settingName + "\" is mapped to name \"" + settingValueTargetString + "\" in the config file, so the message cannot be sent!";
            }
            else
            {
                string failMessage = string.Empty;
                var bytesSet = GetBytesFromString(mapping, out failMessage);
                if (!string.IsNullOrEmpty(failMessage))
                {
                    failureMessage += " " + failMessage;
                }
                if (bytesSet != Array.Empty<byte>())
                {
                    retVal = new DataSlotValue(theSetSkeletonDataSlot.PlaceHolder, theSetSkeletonDataSlot.Name, ValueEncodingType.Discrete, bytesSet, mapping.Name, mapping.Name, String.Empty, failureMessage);
                }
            }
            if (!string.IsNullOrEmpty(failureMessage))
            {
                retVal.GenerationError = failureMessage;
            }
            return retVal;
        }

        public static DataSlotValue GenerateDataSlotValueForContinuousData(string targetValueString, DataSlot theSetSkeletonDataSlot, ValueEncodingContinuous setValuesEncoding)
        {
            string log = string.Empty, failMessage = string.Empty;
            int minValueContinuous = setValuesEncoding.Min;
            int maxValueContinuous = setValuesEncoding.Max;
            CharacterMapping characterMapping = setValuesEncoding.CharacterMapping;

            int targetValueInt;
            if (!int.TryParse(targetValueString, out targetValueInt))
            {
                failMessage = "Failed to parse target value string " + targetValueString + " in CreateMessageForContinuousData method.";
                return new DataSlotValue { GenerationError = failMessage };
            }
            int possibleTargetValue;
            // The percentage is turned into an absolute display value. possibleTargetValue is the
            // percentage that the absolute value actually represents.
            var absoluteTargetValue = Utilities.GetAbsoluteValueFromPercentage(targetValueInt, setValuesEncoding, out possibleTargetValue);
            var absoluteTargetValueString = absoluteTargetValue.ToString();
            if (targetValueInt != possibleTargetValue)
            {
                log = "The target value " + targetValueString + " can't be set on the display; setting to nearest-possible value " + possibleTargetValue.ToString() + ".";
            }
            // "XX" is the marker meaning the percentage could not be converted into an absolute
            // value.
            if (absoluteTargetValueString == "XX")
            {
                failMessage = failMessage + " CAN\'T SEND SET MESSAGE: Failed to parse an absolute value for percentage= " + targetValueString + ", min= " + minValueContinuous.ToString() + ", max= " + maxValueContinuous.ToString() + ", mapping = " + characterMapping.ToString();
                return new DataSlotValue { GenerationError = failMessage };
            }

            string hexStringDataMessageBytes;
            string hexStringError;
            var message = Utilities.ConvertHexStringToBytes(Utilities.ConvertIntToByteString(absoluteTargetValue, characterMapping), out hexStringError);
            if (hexStringError != string.Empty)
            {
                failMessage = failMessage + "\r\n" + hexStringError;
                return new DataSlotValue { GenerationError = failMessage };
            }

            // The log text about rounding travels in the DataSlotValue, so the caller can report
            // the approximated value.
            return new DataSlotValue(theSetSkeletonDataSlot.PlaceHolder, theSetSkeletonDataSlot.Name, ValueEncodingType.Continuous, message, targetValueString, possibleTargetValue.ToString(), log, hexStringError);
        }

        public static DataSlotValue GenerateDataSlotValueForTextData(string settingValueTargetString, DataSlot theSetSkeletonDataSlot)
        {
            DataSlotValue retVal = new DataSlotValue();

            var byteValueToSend = Utilities.ConvertStringToBytes(settingValueTargetString);
            if (byteValueToSend != Array.Empty<byte>())
            {
                retVal = new DataSlotValue(theSetSkeletonDataSlot.PlaceHolder, theSetSkeletonDataSlot.Name, ValueEncodingType.AsciiText, byteValueToSend, settingValueTargetString, settingValueTargetString, String.Empty, String.Empty );
            }
            return retVal;
        }

        private static DataSlotValue GenerateDataSlotValueForByteStringData(string settingValueTargetString, DataSlot theSetSkeletonDataSlot)
        {
            DataSlotValue retVal = new DataSlotValue();

            var byteValueToSend = Utilities.ConvertHexStringToBytes(settingValueTargetString, out string failString);
            if (byteValueToSend != Array.Empty<byte>())
            {
                retVal = new DataSlotValue(theSetSkeletonDataSlot.PlaceHolder, theSetSkeletonDataSlot.Name, ValueEncodingType.ByteString, byteValueToSend, settingValueTargetString, settingValueTargetString, string.Empty, string.Empty);
            }
            // The hex conversion error always overwrites GenerationError; an empty string means
            // success.
            retVal.GenerationError = failString;
            return retVal;
        }

        /// <summary>
        /// Set value on display
        /// Handles the bytes and sends out the serial port; handles the reply. 
        /// </summary>
        /// <returns>
        /// SetAndGetExchangePair set and get exchange pair containing the DisplayResponseString recieved from the display on the serial port.
        /// The display returns a string to indicate whether the message was a success or failure. 
        /// </returns>
        private SetOrQueryAttempt SendMessage(DataSlotValue dataSlotValue, uint displayId, MonitorCommand command, bool sendRequestMessageToVerify)
        {
            bool success = false;
            string dataSlotName = dataSlotValue.DataSlotName;
            string targetValue = dataSlotValue.TargetValue;
            MessageSkeleton skeleton = command.MessageSkeletonsDict["SetSkeleton"];
            MessageSkeleton skeletonForResponse = command.MessageSkeletonsDict["SetRespSkeleton"];

            List<string> failureMessages = new List<string>();
            List<string> otherErrorMessages = new List<string>();

            Exchange getExchange = new Exchange();

            // Make the message bytes array
            string sentByteString;
            string receivedByteString;
            string receiveParsingError = string.Empty;

            List<string> sendMessageErrors = new List<string> ();

            var messageAndWait = GenerateMessageBytes(_monitorControlConfig.CheckSumComputationScheme, displayId, new List<DataSlotValue> { dataSlotValue }, skeleton);
            if (!string.IsNullOrEmpty(messageAndWait.GenerationError))
            {
                failureMessages.Add("Failed to construct message(s) to set \"" + dataSlotName + "\" with error " + messageAndWait.GenerationError + ". No changes have been made to \"" + dataSlotName + "\".");
                SetOrQueryAttempt failedSetAttempt = new SetOrQueryAttempt
                {
                    TargetValue = dataSlotValue.TargetValue,
                    TargetValueApproximated = dataSlotValue.TargetValueApproximated,
                    FailedAndStopTrying = true
                };
                failedSetAttempt.FailureMessages.Add(messageAndWait.GenerationError); 
                failedSetAttempt.Succeeded = false;
                return failedSetAttempt;
            }

            sentByteString = Utilities.GetHexAsciiStringFromByteArray(messageAndWait.Bytes);

            // Send the bytes to set the desired value:
            var cmdKeyValuePair = "SetRespSkeleton";
            
            string displayResponse;

            // Actually send the display the message:
            var sendBytesError = SendBytes(messageAndWait.Bytes);
            if (!string.IsNullOrEmpty(sendBytesError))
            {
                sendMessageErrors.Add(sendBytesError);
            }
            if (_obeyWait)
            {
                Thread.Sleep(messageAndWait.Wait);
            }
            else // Wait the minimum moment needed, even if we may not receive a response:
            {
                // Even without obeying the configured wait, the port gets a minimal pause before
                // the reply is read.
                Thread.Sleep(DEFAULT_WAIT);
            }
            // Read what the display tells us, if the Set message expects a response:
            Exchange setExchange = ReadMessage(sentByteString, command, skeletonForResponse, cmdKeyValuePair, new Dictionary<string, string> { { dataSlotValue.DataSlotName, dataSlotValue.TargetValue } }, string.Empty);
            bool querrySingleValueResponseMatchesTarget = false;
            // Displays with no query skeleton cannot be read back. Any non-empty reply to the set,
            // with no send error, is taken as a match.
            if (string.IsNullOrEmpty(command.MessageSkeletonsDict["QuerySkeleton"].Value)) // Some displays don't accept requests for their current setting. Just infer that all's well.
            {
                if (!sendMessageErrors.Any() && !string.IsNullOrEmpty(setExchange.ReceivedByteString))
                {
                    querrySingleValueResponseMatchesTarget = true;
                }
            }
            else if (sendRequestMessageToVerify) // There are some messages that say whether a "set" call succeeds; these may not need a requery to verify the setting.
            {
                // The set reply is passed as the mask for the follow-up query, because some
                // displays repeat it ahead of the query answer.
                getExchange = QueryDisplayForSetting(displayId, dataSlotName, setExchange.ReceivedByteString);
                failureMessages.AddRange(getExchange.SendMessageErrors!);
                failureMessages.AddRange(getExchange.OtherErrorMessages!);
            }
            // A query that returns the slot overrides the inference above. The approximated value
            // is preferred over the raw target when comparing.
            if (getExchange.SettingValuePairsReceived != null && getExchange.SettingValuePairsReceived.ContainsKey(dataSlotName))
            {
                querrySingleValueResponseMatchesTarget = false;
                if (!string.IsNullOrEmpty(dataSlotValue.TargetValueApproximated))
                {
                    querrySingleValueResponseMatchesTarget = getExchange.SettingValuePairsReceived[dataSlotName] == dataSlotValue.TargetValueApproximated;
                }
                else if (!string.IsNullOrEmpty(dataSlotValue.TargetValue))
                {
                    querrySingleValueResponseMatchesTarget = getExchange.SettingValuePairsReceived[dataSlotName] == dataSlotValue.TargetValue;
                }
            }

            SetAndGetExchangePair setAndGetExchange = new SetAndGetExchangePair(setExchange, getExchange);
            return new SetOrQueryAttempt(targetValue, setAndGetExchange, false, failureMessages, otherErrorMessages, querrySingleValueResponseMatchesTarget);
        }

        public MessageAndWait GenerateMessageBytes(CheckSumComputationScheme checkSumComputationScheme, uint displayId, List<DataSlotValue> dataSlotValues, MessageSkeleton skeleton)
        {
            string msg = skeleton.Value;
            string encodingError = string.Empty;

            // The length goes in first, while the skeleton still has its full token count. The
            // checksum is encoded last, because it covers the bytes filled in by the earlier
            // steps.
            msg = Utilities.EncodeLength(msg, _monitorControlConfig.LengthEncodingCharacterMapping, skeleton.LengthBytesStart, skeleton.LengthBytesEnd, out encodingError);
            msg = Utilities.EncodeDisplayId(msg, displayId, _monitorControlConfig.AlignValueRight, _monitorControlConfig.PaddingByteString);
            msg = Utilities.EncodeDataSlotValues(msg, dataSlotValues, _monitorControlConfig.AlignValueRight, _monitorControlConfig.PaddingByteString);
            msg = Utilities.EncodeSuccess(msg, _monitorControlConfig.AlignValueRight, _monitorControlConfig.PaddingByteString, _monitorControlConfig.SuccessSubStringBytes);
            // The configured start and end bytes replace the ST and EN markers. The configured
            // strings are trimmed first.
            msg = Utilities.EncodeAByte(msg, _monitorControlConfig.Soh.Trim(), "ST");
            msg = Utilities.EncodeAByte(msg, _monitorControlConfig.Eot.Trim(), "EN");

            msg = Utilities.EncodeWildcard(msg, _monitorControlConfig.AlignValueRight, _monitorControlConfig.PaddingByteString);

            // Checksum encoding may throw on malformed bytes. The exception becomes a
            // GenerationError, so callers receive a message rather than an exception.
            try {
                string errorHex = string.Empty;
                msg = Utilities.EncodeCheckSum(msg, skeleton, checkSumComputationScheme, out errorHex, _monitorControlConfig.AlignValueRight, _monitorControlConfig.PaddingByteString);
                if (errorHex != string.Empty)
                {
                    encodingError = encodingError + "\r\n" + errorHex;
                    return new MessageAndWait { GenerationError = encodingError };
                }
                // return a valid message
                return new MessageAndWait(Utilities.ConvertHexStringToBytes(msg, out errorHex), skeleton.Wait, errorHex);
            } catch (Exception e) {
                encodingError = encodingError + "\r\n\"" + e.Message + "\": Failed to generate a checksum for invalid byte \"" + msg + "\"; the message cannot be created.";
                return new MessageAndWait { GenerationError = encodingError };
            }
        }

        private Exchange ReadMessage(string sentByteString, MonitorCommand monitorAttribute, MessageSkeleton skeletonForResponse, string actionAttempted, Dictionary<string, string> settingValuePairsAttempted, string byteStringToMask)
        {
            // Note: skeleton may not have a length if it's longer than the fixed-size skeleton (e.g., because it includes queryResponses as a strings).
            var expectedLen = skeletonForResponse.Value == null ? 255 : skeletonForResponse.Value.Split(' ').Length;
            if (skeletonForResponse.VariableLengthSlot != null && skeletonForResponse.VariableLengthSlot != string.Empty) // corresponds to a variable-length QueryResponse
            {
                // expectedLen = longest value possible + length of other content in skeleton
                expectedLen = 255; // this is wasteful
            }

            Exchange exchange;
            var responseBytes = ReadGenericReplyAsBytes(out string failureMessage, expectedLen);
            // A read failure, or a command with no response skeleton, skips parsing. The raw bytes
            // are recorded with the read error.
            if (failureMessage != string.Empty || skeletonForResponse.Value == null)
            {
                string receivedByteString;
                receivedByteString = Utilities.GetHexAsciiStringFromByteArray(responseBytes);
                exchange = new Exchange(actionAttempted, sentByteString, receivedByteString, new CheckPlusMessage(), new CheckPlusMessage(), new CheckPlusMessage(), new CheckPlusMessage(), new Dictionary<string, string>(), settingValuePairsAttempted, new List<string>(), new List<string> { failureMessage }, 1);
            } else {
                // Use the bytes as a parsable string to create the Exchange, providing some info to facilitate that parsing.
                exchange = ParseExchange(sentByteString, responseBytes, monitorAttribute, skeletonForResponse, actionAttempted, settingValuePairsAttempted, byteStringToMask);
            }
            return exchange;
        }

        // Given a skeleton with (one or more) placeholders, what is the index of where it starts, and how many parts long is it?
        private static void GetIndexAndLengthOfPlaceholder(string theSkeleton, string placeholderString, out int index, out int length)
        {
            string[] bytes = theSkeleton.Split(' ');
            // When the placeholder is absent, both outputs stay -1. Callers test for this before
            // copying.
            index = -1;
            length = -1;
            bool previousWasPlaceholder = false;
            int count = 0;
            foreach (var byte_ in bytes)
            {
                if (byte_ == "[" + placeholderString + "]")
                {
                    if (index == -1)
                    {
                        index = count;
                        previousWasPlaceholder = true;
                    }
                    // The length counts a contiguous run of identical placeholder tokens from the
                    // first match. For "[ST] [V0] [V0] [EN]" and V0, index is 1 and length is 2.
                    length = (count - index) + 1;
                } else {
                    // The scan stops at the first token after the run, so a later, separate
                    // occurrence of the same placeholder is ignored.
                    if (previousWasPlaceholder)
                    {
                        return;
                    }
                }
                count++;
            }
            return;
        }

        /// <summary>
        /// There may be more than one value placeholder in a message.
        //  This function finds all the value placeholders in a skeleton.
        /// </summary>
        /// <param name="skeleton">the messageSkeleton to get the dataslot placeholders from</param>
        /// <returns></returns>
        public static List<string> GetSkeletonValuePlaceholders(MessageSkeleton skeleton)
        {
            var retval = new List<string>();
            // Placeholders are returned in the V0..V9 order of the static list, not in the order
            // they appear in the skeleton. Matching is by substring, so "V1" also matches inside
            // "V10".
            if (skeleton.Value != null && !string.IsNullOrEmpty(skeleton.Value))
            {
                foreach (var possibleValuePlaceholder in _possibleValuePlaceholders) // this could easily be the value returned in a "Query" response.
                {
                    if (skeleton.Value.Contains(possibleValuePlaceholder))
                    {
                        retval.Add(possibleValuePlaceholder);
                    }
                }
            }
            return retval;
        }

        // In messages where we don't know the size of what's encoded by the message, e.g., Query Response which can be big...
        private static byte[] GetBytesPayloadThroughProcessOfElimination(string theSkeleton, string placeholderString, byte[] messageBytes, out string failureMessage)
        {
            var retval = Array.Empty<byte>();

            failureMessage = string.Empty;
            // A reply exactly one byte shorter than the skeleton means the variable slot carried
            // zero bytes, so an empty payload is returned with no failure message.
            if (messageBytes.Length == theSkeleton.Split(' ').Length - 1)
            {
                return retval; // wasn't found; but there's nothing wrong with the message... 
            } else if (messageBytes.Length >= theSkeleton.Split(' ').Length) {
                int index = 0;
                foreach (var byte_ in theSkeleton.Split(' '))
                {
                    if (byte_ == "[" + placeholderString + "]")
                    {
                        break;
                    }
                    index++;
                }
                // Payload length is the received length minus the fixed tokens before and after
                // the slot. For a skeleton "[ST] [V0] [EN] [CK]" (4 tokens, slot at index 1) and a
                // 6-byte reply: 6 - ((4 - 2) + 1) = 3 bytes, copied from index 1.
                int lenOfPayload = messageBytes.Length - ((theSkeleton.Split(' ').Length - (index + 1)) + index);
                retval = new byte[lenOfPayload];
                Array.Copy(messageBytes, index, retval, 0, lenOfPayload);
            } else if (messageBytes.Length < theSkeleton.Split(' ').Length - 1) {
                failureMessage = "Message received \"" + Utilities.GetHexAsciiStringFromByteArray(messageBytes) + "\" is too short to parse by compairing to the skeleton, \"" + theSkeleton + "\".";
            }
            return retval;
        }

        /// <summary>
        /// Send bytes over the SerialPort instance.
        /// </summary>
        /// <param name="pktBuf"></param>
        public string SendBytes(byte[] pktBuf)
        {
            string error = string.Empty;
            // An empty buffer is reported, but Write is still attempted.
            if (pktBuf.Length == 0)
            {
                error = "Bytes to send is empty! Nothing will be sent.";
            }
            try
            {
                _serialPortAdapter.Write(pktBuf, 0, pktBuf.Length);
            }
            catch (Exception e)
            {
                error = "Error Writing Serial Port to Monitor: " + e.Message;
            }

            return error;
        }

        // Read up to n bytes back from the monitor.
        // the number of bytes to read defaults to trying to read UP TO 256 bytes.
        public byte[] ReadGenericReplyAsBytes(out string failureMessage, int expectedLen)
        {
            var failedMessage = string.Empty;
            byte[] result = new byte[256];
            byte[] shortenedResult = Array.Empty<byte>();
            try
            {
                // With Read, you request a number of bytes, and on most monitors read until you have that many, or read up to the first {\r} and a {\n} if present; 
                // but on NC-532 (for example) that doesn't work within the time-out period.
                int actual = _serialPortAdapter.Read(result, 0, expectedLen);
                // Only the bytes actually read are returned. A zero-byte read gives an empty
                // array, which ParseExchange reports as no response.
                if (actual > 0)
                {
                    shortenedResult = new byte[actual];
                    Array.Copy(result, 0, shortenedResult, 0, actual);
                }
            } catch (Exception e) {
                failedMessage = "Failed to read response with exception: " + e.Message;
            }
            failureMessage = failedMessage;
            return shortenedResult;
        }

        // Utility methods just to allow testting of what is crossed over the serial port without requiring a monitor that responds as expected.
        public Exchange ParseExchange(string sentByteString, byte[] receivedBytes, MonitorCommand ma, MessageSkeleton skeleton, string skeletonForReceivedBytes, Dictionary<string, string> settingValuePairsAttempted, string byteStringToMask)
        {
            List<string> otherErrorMessages = new List<string>();

            var receivedByteString = Utilities.GetHexAsciiStringFromByteArray(receivedBytes);
            if (receivedBytes == null || receivedBytes.Length < 1) // Note that path returns without initializing all the members of the returned Exchange instance.
            {
                otherErrorMessages.Add("Didn't receive a response from the display.");
                return new Exchange(skeletonForReceivedBytes, sentByteString, receivedByteString, new CheckPlusMessage(), new CheckPlusMessage(), new CheckPlusMessage(), new CheckPlusMessage(), new Dictionary<string, string>(), settingValuePairsAttempted,new List<string>(), otherErrorMessages,  1);
            }
            
            var nameValuesDict = new Dictionary<string, string>();
            // Parse the responseBytes according to the skeleton to find each of the reportedName/reported-value pair, and 
            CheckPlusMessage soh = new CheckPlusMessage(Check.NotApplicable, string.Empty);
            CheckPlusMessage eot = new CheckPlusMessage(Check.NotApplicable, string.Empty);
            CheckPlusMessage checksum = new CheckPlusMessage(Check.NotApplicable, string.Empty);
            CheckPlusMessage success = new CheckPlusMessage(Check.NotApplicable, string.Empty);

            // Each check whose marker appears in the skeleton starts as ParseFailure. A check the
            // skeleton never mentions stays NotApplicable.
            if (skeleton.Value.Contains("ST"))
            {
                soh = new CheckPlusMessage(Check.ParseFailure, "(No parse attempt was made)");
            }
            if (skeleton.Value.Contains("EN"))
            {
                eot = new CheckPlusMessage(Check.ParseFailure, "(No parse attempt was made)");
            }
            if (skeleton.Value.Contains("CK"))
            {
                checksum = new CheckPlusMessage(Check.ParseFailure, "(No parse attempt was made)");
            }
            if (skeleton.Value.Contains("OK"))
            {
                success = new CheckPlusMessage(Check.ParseFailure, "(No parse attempt was made)");
            }

            string skeletonReceivedRaw = receivedByteString;

            // For some displays, there is no fixed-size interpretation of the query response skeleton if it's a set of defined values. Go with this kludge:
            if(string.IsNullOrEmpty(skeleton.VariableLengthSlot) && receivedByteString.Split(' ').Length > skeleton.Value.Split(' ').Length && byteStringToMask != string.Empty)
            {
                receivedByteString = receivedByteString.Replace(byteStringToMask, "").Trim();
                int lengthExcludingEndByte = receivedByteString.Split(' ').Length;
                byte[] shortenedResponse = new byte[lengthExcludingEndByte];

                // Only the last bytes are kept, as many as remain in the string after the mask is
                // removed. The leading acknowledgement bytes of the reply are dropped.
                for (int i = receivedBytes.Length - lengthExcludingEndByte; i < receivedBytes.Length; ++i)
                {
                    // discard the first <nUacknowledgeBytes> from the response, i.e. keep only the last <nLengthbytes> of it.
                    shortenedResponse[i-(receivedBytes.Length - lengthExcludingEndByte)] = receivedBytes[i];
                }
                receivedBytes = shortenedResponse;
            }
            // Optimistically parse all we can..
            var receivedByteStringParsedLength = receivedByteString.Split(' ').Length;
            var skeletonLength = skeleton.Value.Split(' ').Length;
            var variableLengthSlot = string.Empty;
            byte[] variableLengthBytes = Array.Empty<byte>();
            
            MessageSkeleton skeletonAdjusted = skeleton;
            // When lengths differ and there is no variable slot, parsing stops here with an error.
            // The returned Exchange has no values, so callers treat it as "no setting received".
            if (receivedByteStringParsedLength != skeletonLength) // if we're going to parse, and this has a variable length slot, we need to first cut that slot out, ignoring its size as given in the attribute
            {
                if (string.IsNullOrEmpty(skeleton.VariableLengthSlot))
                {
                    otherErrorMessages.Add("\r\nExpected message of length " + skeleton.Value.Split(' ').Length + " but received message of length " + receivedByteString.Split(' ').Length + ": " + skeletonReceivedRaw);
                    return new Exchange(skeletonForReceivedBytes, sentByteString, skeletonReceivedRaw, success, soh, eot, checksum, new Dictionary<string, string>(), settingValuePairsAttempted, new List<string>(), otherErrorMessages, 1);
                }
                //look for variable-length content in skeleton:
                variableLengthSlot = skeleton.VariableLengthSlot;
                string failureMessage;
                variableLengthBytes = GetBytesPayloadThroughProcessOfElimination(skeleton.Value, skeleton.VariableLengthSlot, receivedBytes, out failureMessage);
                if (!string.IsNullOrEmpty(failureMessage))
                {
                    otherErrorMessages.Add(failureMessage);
                    return new Exchange(skeletonForReceivedBytes, sentByteString, receivedByteString, success, soh, eot, checksum, nameValuesDict, settingValuePairsAttempted, new List<string>(), otherErrorMessages,1 );
                }

                // The single variable-length token is expanded into one copy per payload byte. The
                // adjusted skeleton then has the same token count as the reply, and the
                // fixed-position parsing below lines up.
                var varLengthPlaceholderSlot = skeleton.Value;
                string placeHolderSlots = string.Empty;
                for (int i = 0; i < variableLengthBytes.Length; ++i)
                {
                    placeHolderSlots = placeHolderSlots + " [" + skeleton.VariableLengthSlot + "]";
                }
                placeHolderSlots = placeHolderSlots.Trim();
                varLengthPlaceholderSlot = varLengthPlaceholderSlot.Replace("[" + skeleton.VariableLengthSlot + "]", placeHolderSlots);
                // The doubled-space cleanup keeps Split(' ') from producing empty tokens where the
                // expansion met the surrounding spaces.
                varLengthPlaceholderSlot = varLengthPlaceholderSlot.Replace("  ", " ");
                
                // The adjusted skeleton has an empty VariableLengthSlot, because its slot is
                // already expanded to the received size.
                skeletonAdjusted = new MessageSkeleton(skeleton.CheckedBytesStart, skeleton.CheckedBytesEnd, skeleton.LengthBytesStart, skeleton.LengthBytesEnd, varLengthPlaceholderSlot, string.Empty, skeleton.Wait);
            }

            foreach (var dataSlot in ma.DataSlots)
            {
                if (skeletonAdjusted.Value.Contains(dataSlot.PlaceHolder))
                {
                    string parsingError, byteStringWeCouldntMap;
                    string nameValue = ParseValue(dataSlot, receivedBytes, skeletonAdjusted, out byteStringWeCouldntMap, out parsingError);
                    if (parsingError != string.Empty)
                    {
                        otherErrorMessages.Add(parsingError);
                    }
                    
                    if (nameValue != string.Empty)
                    {
                        nameValuesDict.Add(dataSlot.Name, nameValue);
                    } else {
                        otherErrorMessages.Add("\r\nFailed to map value \"" + byteStringWeCouldntMap + "\", parsed from the received message, to anything in DataSlot \"" + dataSlot.Name + "\" in Attribute \"" + ma.Name + "\".");
                    }
                }
            }

            // SOH and EOT are compared to the first and last received bytes. This happens after
            // any masking, so the comparison uses the shortened reply.
            ParseEotAndSoh(out soh, out eot, receivedBytes);

            checksum = ParseChecksum(skeletonAdjusted, receivedByteString);

            if(checksum.Check == Check.ParseFailure)
            {
                otherErrorMessages.Add(checksum.Message);
            }

            // Check success or failure, if the skeleton value includes any "OK" bytes; pass in the length of that part of the skeleton, if applicable:
            if (skeletonAdjusted.Value.Contains("OK"))
            {
                // The success bytes are read only when the skeleton contains "OK". Otherwise
                // success stays NotApplicable, which SendSetMessage accepts as a valid set
                // response.
                success = ParseSuccess(variableLengthSlot, variableLengthBytes, skeletonAdjusted, receivedBytes);
            }

            return new Exchange(skeletonForReceivedBytes, sentByteString, receivedByteString, success, soh, eot, checksum, nameValuesDict, settingValuePairsAttempted, new List<string>(), otherErrorMessages, 1 );
        }

        private CheckPlusMessage ParseChecksum(MessageSkeleton skeleton, string msg)
        {
            if (!skeleton.Value.Contains("CK"))
            {
                return new CheckPlusMessage(Check.NotApplicable, string.Empty);
            }

            string[] bytesToSum;
            bool includeCarry;
            string failureMessage, actualCheckSum;

            // Without a configured scheme, the checksum is reported as NotApplicable, not as a
            // failure.
            if (_monitorControlConfig.CheckSumComputationScheme == CheckSumComputationScheme.NotDefined)
            {
                string logMessage = "No known checksum computation scheme was provided in the config file. Checksum cannot be calculated.";
                return new CheckPlusMessage(Check.NotApplicable, logMessage);
            }

            // Get the list of strings that equate to bytes, based on just the regions included for checking the checksum:
            // This calculates the length of the incoming message based on the length byte at the beginning of the message,
            // to get the trailing and leading edge of the checked bytes.
            bytesToSum = Utilities.GetByteStringsToChecksum(msg, skeleton);
            
            // Calculate the checksum from the values inferred from the incoming message:
            includeCarry = true;
            // The Sum scheme drops the carry; every other defined scheme includes it.
            if(_monitorControlConfig.CheckSumComputationScheme == CheckSumComputationScheme.Sum)
            {
                includeCarry = false;
            }
            actualCheckSum = Utilities.CalculateCheckCodeBytes(includeCarry, bytesToSum, out failureMessage);

            if (!string.IsNullOrEmpty(failureMessage))
            {
                return new CheckPlusMessage(Check.ParseFailure, failureMessage);
            }

            // see if the received message has a values that matches the calculated check code value, at that spot:
            string checkSumSent = string.Empty;
            var parts = msg.Split(' ');
            var skeletonPartsArray = skeleton.Value.Split(' ');
            // The received checksum is taken at the position of "[CK]" in the skeleton. This
            // assumes the reply has no more tokens than the skeleton.
            for (int i = 0; i < parts.Length; ++i)
            {
                if (skeletonPartsArray[i] == "[CK]")
                {
                    checkSumSent = parts[i];
                    break;
                }
            }
            // If no checksum byte was found at that position, the message is treated as valid.
            if (!string.IsNullOrEmpty(checkSumSent) && actualCheckSum != checkSumSent) // a checksum that's not set can't be invalid
            {
                string invalidMessage = "Received message appears to be corrupt; we calculate a value of " + actualCheckSum + " but the message has encoded " + checkSumSent;
                return new CheckPlusMessage(Check.Invalid, invalidMessage);
            }
            return new CheckPlusMessage(Check.Valid, string.Empty);
        }
        
        private void ParseEotAndSoh(out CheckPlusMessage soh, out CheckPlusMessage eot, byte[] responseBytes)
        {
            soh = new CheckPlusMessage(Check.NotApplicable, string.Empty);
            eot = new CheckPlusMessage(Check.NotApplicable, string.Empty);

            // The SOH check reads the first byte and the EOT check reads the last byte. Both
            // assume a non-empty reply, which ParseExchange guarantees before calling.
            if (!string.IsNullOrEmpty(_monitorControlConfig.Soh!))
            {
                //do things if the skeleton specifies that SOH is at the beginning
                byte receivedSohByte = responseBytes[0];
                soh = ParseEotOrSoh(receivedSohByte, _monitorControlConfig.Soh!);
            }

            if (!string.IsNullOrEmpty(_monitorControlConfig.Eot))
            {
                //do things if the skeleton specifies that EOT is at the end
                byte receivedEotByte = responseBytes[responseBytes.Length - 1];
                eot = ParseEotOrSoh(receivedEotByte, _monitorControlConfig.Eot!);
            }
        }

        private static CheckPlusMessage ParseEotOrSoh(byte responseByteToCompare, string eotOrSohString)
        {
            string parsingError = string.Empty;
            CheckPlusMessage checkMessage;

            string hexParsingError;
            // Only the first byte of the configured SOH or EOT string is compared.
            var soh = Utilities.ConvertHexStringToBytes(eotOrSohString, out hexParsingError)[0];
            if (hexParsingError != string.Empty)
            {
                parsingError = parsingError + "\r\n" + hexParsingError;
            }

            if (soh != responseByteToCompare)
            {
                parsingError = parsingError + "\r\nExpected \"" + eotOrSohString + "\" but got \"" + Utilities.GetHexAsciiStringFromByteArray(new byte[] { responseByteToCompare }) + "\".";
                checkMessage = new CheckPlusMessage(Check.Invalid, parsingError);
            }
            else
            {
                checkMessage = new CheckPlusMessage(Check.Valid, string.Empty);
            }
            return checkMessage;
        }

        private CheckPlusMessage ParseSuccess(string variableLengthSlot, byte[] variableLengthBytes, MessageSkeleton skeleton, byte[] responseBytes)
        {
            byte[] successBytesReceived; // "SUCCESS or ERROR indicator"
            CheckPlusMessage successDeterminationResult;

            // When the success code is the variable-length slot, the whole variable payload is
            // compared against the configured codes.
            if (variableLengthSlot == "OK") // For display responses where the "OK" is part of the VariableLength Content...
            {
                successBytesReceived = variableLengthBytes;
            } else {
                int index, length;
                // find the indices of the success bytes within the response bytes
                GetIndexAndLengthOfPlaceholder(skeleton.Value, "OK", out index, out length);

                // If the skeleton indicates there are success bytes, take them from the response and compare to the ones in properties
                if (index != -1 && length != -1 && index < responseBytes.Length)
                {
                    successBytesReceived = new byte[length];
                    Array.Copy(responseBytes, index, successBytesReceived, 0, length);
                }
                else
                {
                    string failureAction = "Could not determine the success or failure of the request; the placholder for success bytes, OK could not be parsed from the message skeleton \"" + skeleton.Value + "\". Please check the config file.";
                    successDeterminationResult = new CheckPlusMessage(Check.ParseFailure, failureAction);
                    return successDeterminationResult;
                }
            }

            // Fail bytes are checked before success bytes, so if the config gives both the same
            // value, the reply counts as an error.
            if (_monitorControlConfig.FailSubStringBytes.SequenceEqual(successBytesReceived)) // Fail bytes
            {
                string logMessage = "Display responds with ERROR.";
                successDeterminationResult = new CheckPlusMessage(Check.Invalid, logMessage);
                return successDeterminationResult;
            }
            else if (_monitorControlConfig.SuccessSubStringBytes.SequenceEqual(successBytesReceived)) // Success bytes
            {
                successDeterminationResult = new CheckPlusMessage(Check.Valid, string.Empty);
            }
            else
            {
                // Bytes matching neither configured code are a ParseFailure, not an error from the
                // display.
                string failureAction = "Could not determine the success or failure of the request; received bytes \"" + Utilities.GetHexAsciiStringFromByteArray(successBytesReceived) + "\" don't match anything provided for SUCCESS bytes in the config file.";
                successDeterminationResult = new CheckPlusMessage(Check.ParseFailure, failureAction);
            }
            return successDeterminationResult;
        }

        private static string ParseValue(DataSlot dataSlot, byte[] responseBytes, MessageSkeleton skeleton, out string byteStringWeCouldntMap, out string failureMessage)
        {
            failureMessage = string.Empty;
            byteStringWeCouldntMap = string.Empty;
            byte[] bytes = Array.Empty<byte>();
            int index, length;
            GetIndexAndLengthOfPlaceholder(skeleton.Value, dataSlot.PlaceHolder, out index, out length); // find the indices of the value bytes within the response bytes
            // If the placeholder is missing, the byte array stays empty. The value is then parsed
            // from an empty hex string.
            if (index >= 0) // If the skeleton says there there are data bytes at some point in the response, value those bytes from the response and compare to the ones in properties
            {
                bytes = new byte[length];
                // This assumes the reply holds at least index + length bytes. ParseExchange has
                // already matched the reply length to the (adjusted) skeleton length.
                Array.Copy(responseBytes, index, bytes, 0, length);
            }
            var parsedDataSlotValue = string.Empty;
            string receivedByteString = Utilities.GetHexAsciiStringFromByteArray(bytes);
            IValueEncoding valuesEncoding = dataSlot.ValuesEncoding;

            switch (valuesEncoding.EncodingType()) // (A) For messages that explicitly convey finite value choices using a coding that's simpler than an ASCII encoding of a range of values...
            {
                case ValueEncodingType.Discrete:
                    // Look up the value for the bytes just obtained, which should exist in the dataSlot object.
                    var discreteValues = (ValueEncodingDiscrete)valuesEncoding;
                    foreach (var discreteValue in discreteValues.Mappings)
                    {
                        // Hex strings are compared case-insensitively, so the config may write
                        // mappings in either case.
                        if (discreteValue.HexString.ToUpper() == receivedByteString.ToUpper())
                        {
                            parsedDataSlotValue = discreteValue.Name;
                            break;
                        }
                    }
                    if (parsedDataSlotValue == string.Empty)
                    {
                        byteStringWeCouldntMap = receivedByteString;
                    }
                    break;
                case ValueEncodingType.Continuous:
                    // (B) For messages that explicitly convey a continuous range of value choices using a coding that's a range of integer values delimited
                    // by ASCII characters... it's all about printable characters, no encodings in binary allowed!
                    ValueEncodingContinuous valuesEncodingH = (ValueEncodingContinuous)valuesEncoding;
                    string receivedParsingError;
                    int absoluteValue = Utilities.ConvertByteStringToInt(receivedByteString, valuesEncodingH.CharacterMapping, out receivedParsingError);
                    if (!string.IsNullOrEmpty(receivedParsingError))
                    {
                        failureMessage = failureMessage + "\r\n" + receivedParsingError;
                    }

                    // Continuous values are reported as percentages of the configured Min..Max
                    // range, not as the raw number the display sent.
                    var percentageValue = Utilities.GetPercentageFromAbsoluteValue(absoluteValue, valuesEncodingH);

                    parsedDataSlotValue = percentageValue.ToString(); // always nonNull, so no need for TryParse or similar.
                    break;
                case ValueEncodingType.AsciiText:
                    // (D) For ascii text values.
                    string stringParsingError;
                    parsedDataSlotValue = Utilities.ConvertByteStringToString(receivedByteString, out stringParsingError);
                    if (stringParsingError != string.Empty)
                    {
                        failureMessage = failureMessage + "\r\n" + stringParsingError;
                    }
                    break;
                default:
                    break;
            }
            return parsedDataSlotValue;
        }

        private static byte[] GetBytesFromString(Mapping mapping, out string failureMessage)
        {
            return Utilities.ConvertHexStringToBytes(mapping.HexString, out failureMessage);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The adapter is disposed once and then cleared, so a second Dispose call does
            // nothing.
            if (disposing && _serialPortAdapter != null)
            {
                _serialPortAdapter.Dispose();
                _serialPortAdapter = null;
            }
        }
        #endregion
    }
}
