/*
 * Records one send-and-receive exchange: the action tried, the byte strings sent and received,
 * four checks with messages, the setting pairs attempted and received, error lists and the attempt
 * count.
 */
using System.Collections.Generic;

namespace ZalvaTro.GenericMonitorControl
{
    public struct Exchange
    {
        public string ActionAttempted { get; }
        public string ByteStringToSend { get; }
        public string ReceivedByteString { get; }
        /// <summary>
        /// Success, Soh, Eot and CheckSum each pair a Check with its message.
        /// </summary>
        public CheckPlusMessage Success { get; }
        public CheckPlusMessage Soh { get; }
        public CheckPlusMessage Eot { get; }
        public CheckPlusMessage CheckSum { get; }
        /// <summary>
        /// Either settings dictionary may be null.
        /// </summary>
        public Dictionary<string, string>? SettingValuePairsReceived { get; }
        public Dictionary<string, string>? SettingValuePairsAttempted { get; }
        /// <summary>
        /// These three have setters and can change after construction, but because this is a
        /// struct, changes made to a copy do not reach the original.
        /// </summary>
        public List<string> SendMessageErrors { get; set; }
        public List<string> OtherErrorMessages { get; set; }
        public int AttemptsMade { get; set; }
        /// <summary>
        /// sentByteString fills ByteStringToSend, and settingValuePairsFromResponse fills
        /// SettingValuePairsReceived. actionAttempted may be null.
        /// </summary>
        public Exchange(
            string? actionAttempted, 
            string sentByteString,
            string receivedByteString, 
            CheckPlusMessage success, 
            CheckPlusMessage soh, 
            CheckPlusMessage eot, 
            CheckPlusMessage checkSum,
            Dictionary<string, string>? settingValuePairsFromResponse,
            Dictionary<string, string>? settingValuePairsAttempted,
            List<string> errorMessagesOnSend,
            List<string> otherErrorMessages,
            int attemptsMade
        )
        {
            ActionAttempted = actionAttempted;
            ByteStringToSend = sentByteString;
            ReceivedByteString = receivedByteString;
            Success = success;
            Soh = soh;
            Eot = eot;
            CheckSum = checkSum;
            SettingValuePairsReceived = settingValuePairsFromResponse;
            SettingValuePairsAttempted = settingValuePairsAttempted;
            SendMessageErrors = errorMessagesOnSend;
            OtherErrorMessages = otherErrorMessages;
            AttemptsMade = attemptsMade;
        }
    }
}
