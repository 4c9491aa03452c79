using System.Collections.Generic;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// One try at setting or querying a setting on one display, with its exchanges and verdict.
    /// </summary>
    public class SetOrQueryAttempt
    {
        public string TargetValue { get; set; }
        public string TargetValueApproximated { get; set; }
        public SetAndGetExchangePair SetAndGetExchangePair { get; set; }
        public bool FailedAndStopTrying { get; set; }
        public List<string> FailureMessages { get; set; } = new List<string>();
        public List<string> OtherErrorMessages { get; set; } = new List<string>();
        public bool Succeeded { get; set; }

        public SetOrQueryAttempt() { }

        public SetOrQueryAttempt(string targetValue, SetAndGetExchangePair setAndGetExchangePair, bool failedAndStopTrying, List<string> failureMessages, List<string> otherErrorMessages, bool succeeded)
        {
            TargetValue = targetValue;
            SetAndGetExchangePair = setAndGetExchangePair;
            FailedAndStopTrying = failedAndStopTrying;
            FailureMessages = failureMessages;
            OtherErrorMessages = otherErrorMessages;
            Succeeded = succeeded;
        }
    }
}
