using System;
using System.Text;
using ZalvaTro.Download.Markup;
using NCalc;

namespace ZALVATRO.Scripting.NCalc;

/// <summary>
/// NCalc evaluator implementation that uses the Ncalc NuGet package to evaluate expressions.
/// Basically the original implementation as it was used in ZalvaTro-Download.
/// </summary>
internal class OrigNCalcEvaluator : NCalcEvaluator
{
    private global::NCalc.Expression? _nCalcExpression; // Initialized in Evaluate().
    private Evaluator? _markupEvaluator;                 // Initialized in Evaluate().

    /// <summary>
    /// Evaluates this evaluators expression provided by <see cref="Text"/>.
    /// </summary>
    /// <remarks>
    /// This implements a small trick. The expression is first evaluated with a local evaluator method that converts
    /// parameter values to typed values. This results in a FormatException if values of different types have to be
    /// compared. If such an excpetion occurs, the evaluation is done a second time with a local evaluator method that
    /// passes the parameter values as strings. An exception of this second run is not caught. The related fields are
    /// set for the duration of the evaluation, so all evaluator methods assume non-null related fields.
    /// </remarks>
    protected override string Evaluate()
    {
        _nCalcExpression = new global::NCalc.Expression(Text);
        _markupEvaluator = new Evaluator();

        try
        {
            return EvaluateExpression(_nCalcExpression);
        }
        finally
        {
            // Resetting in finally keeps a later call from seeing a stale expression or evaluator,
            // even after the second run throws.
            _markupEvaluator = null;
            _nCalcExpression = null;
        }
    }

    /// <inheritdoc />
    protected override string EvaluateFunctionArgument(INCalcFunctionArgument arg)
    {
        // Arguments are evaluated with the same fields and retry rule as the main formula, so this
        // is only valid while Evaluate() is running.
        return EvaluateExpression(((NCalcFunctionArgument)arg).Expression);
    }

    private string EvaluateExpression(global::NCalc.Expression expression)
    {
        expression.EvaluateFunction += EvaluateFunction;

        // Clearing the cached parameters makes every placeholder go through the handler again, so
        // a retry cannot reuse values typed in an earlier run.
        expression.EvaluateParameter += EvaluateParameterNormally;
        expression.Parameters.Clear();

        try
        {
            return expression.Evaluate().ToString()!;
        }
        catch (FormatException f)
        {
            if (Logging.IsDebugEnabled)
                Logging.Logger.Debug($"Error while evaluating original expression \"{Text}\". Types are incompatible.", f);
            // Only the parameter handler is swapped; the function handler stays attached, so the
            // second run still passes custom functions on to the host.
            expression.EvaluateParameter -= EvaluateParameterNormally;
            expression.EvaluateParameter += EvaluateParameterAfterFormatError;
            return expression.Evaluate().ToString()!;
        }
        finally
        {
            // Handlers are removed on every exit, including when the retry throws, so a
            // function-argument expression evaluated again later never fires the same handler
            // twice.
            expression.EvaluateFunction -= EvaluateFunction;
            expression.EvaluateParameter -= EvaluateParameterNormally;
            expression.EvaluateParameter -= EvaluateParameterAfterFormatError;
        }
    }

    private void EvaluateFunction(string name, FunctionArgs eventArgs)
    {
        base.EvaluateFunction(name, new NCalcFunction(eventArgs));
    }

    private void EvaluateParameterNormally(string name, ParameterArgs eventArgs)
    {
        eventArgs.Result = TypedValue(ParameterValue(name));
    }

    private void EvaluateParameterAfterFormatError(string name, ParameterArgs eventArgs)
    {
        eventArgs.Result = ParameterValue(name);
    }

    /// <summary>
    /// Wraps the name in braces, e.g. "price" becomes "{price}", and resolves it against the
    /// surrounding document data.
    /// </summary>
    private string ParameterValue(string name)
    {
        const int addChars = 2; // "{" and "}"
        var markupExpression = new StringBuilder(name.Length + addChars);
        markupExpression.Append('{');
        markupExpression.Append(name);
        markupExpression.Append('}');
        return _markupEvaluator!.Value(markupExpression.ToString(), Container);
    }
}
