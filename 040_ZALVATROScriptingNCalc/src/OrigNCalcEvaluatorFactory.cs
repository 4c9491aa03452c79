using ZalvaTro.Download.Markup;
using NCalc;

namespace ZALVATRO.Scripting.NCalc;

/// <summary>
/// Factory class to onstantiate <see cref="OrigNCalcEvaluator"/> instances.
/// </summary>
public class OrigNCalcEvaluatorFactory : INCalcEvaluatorFactory
{
    /// <inheritdoc />
    public NCalcEvaluator Create() => new OrigNCalcEvaluator();
}
