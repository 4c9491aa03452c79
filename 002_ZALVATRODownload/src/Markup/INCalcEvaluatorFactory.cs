namespace ZalvaTro.Download.Markup
{
    /// <summary>
    /// Creates NCalcEvaluator objects for the MarkupParser.
    /// </summary>
    public interface INCalcEvaluatorFactory
    {
        /// <summary>
        /// Returns a new evaluator.
        /// </summary>
        NCalcEvaluator Create();
    }
}
