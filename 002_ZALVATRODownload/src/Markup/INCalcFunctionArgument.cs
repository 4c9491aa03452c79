namespace ZalvaTro.Download.Markup
{
    /// <summary>
    /// One argument of a custom function call. It carries no members here: the evaluator that
    /// made it (NCalcEvaluator's subclass) knows its concrete type and turns it into text through
    /// EvaluateFunctionArgument.
    /// </summary>
    public interface INCalcFunctionArgument
    {
    }
}
