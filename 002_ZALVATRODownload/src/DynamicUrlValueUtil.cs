using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Gives the value a query parameter has in a player context. A machine attribute is read from
    /// the context's variables (empty when it has none), a date is taken from the context's clock;
    /// any other value gives its own Value().
    /// </summary>
    public static class DynamicUrlValueUtil
    {
        public static string Value(DynamicUrlValue value, IPlayerContext context)
        {
            switch (value)
            {
                case null:
                    return null;

                case DynamicUrlMachineAttribute attribute:
                    if (context != null && context.TryGetVariableValue(attribute.Name, out string variableValue))
                    {
                        return variableValue ?? string.Empty;
                    }
                    return string.Empty;

                case DynamicUrlDateTime dateTime when context?.TimeSource != null:
                    try
                    {
                        return (context.TimeSource.Now + dateTime.Offset).ToString(dateTime.Format);
                    }
                    catch (FormatException)
                    {
                        // Same as DynamicUrlDateTime.Value(): a bad format gives an empty value.
                        return string.Empty;
                    }

                default:
                    return value.Value();
            }
        }
    }
}
