/*
 * Contract for a named scheduled item whose variables can be looked up by name.
 */
namespace ZalvaTro.Contracts.Contents
{
    public interface IScheduledAny
    {
        string Name { get; }

        bool TryGetVariableValue(string name, bool includeContext, out string value);
    }
}
