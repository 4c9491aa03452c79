/*
 * Immutable pair of a Check and a message string, both set once in the constructor.
 */
namespace ZalvaTro.GenericMonitorControl
{
    public struct CheckPlusMessage
    {
        public Check Check { get; }
        public string Message { get; }
        public CheckPlusMessage(Check check, string message)
        {
            Check = check;
            Message = message;
        }
    }
}
