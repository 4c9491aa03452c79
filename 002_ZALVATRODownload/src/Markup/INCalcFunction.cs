/*
 * A function call's arguments, reachable by index or by enumeration, and a settable result.
 */
using System.Collections.Generic;

namespace ZalvaTro.Download.Markup
{
    public interface INCalcFunction
    {
        int ArgumentCount { get; }
        INCalcFunctionArgument Argument(int index);
        IEnumerable<INCalcFunctionArgument> Arguments { get; }
        object Result { get; set; }
    }
}
