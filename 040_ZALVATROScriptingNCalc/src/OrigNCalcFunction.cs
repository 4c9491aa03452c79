/*
 * Adapts NCalc's function-call event arguments to the markup layer's INCalcFunction interface.
 * Each NCalc parameter expression is wrapped as an NCalcFunctionArgument, and Result reads and
 * writes the event args directly so a value set here reaches NCalc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Download.Markup;
using NCalc;

namespace ZALVATRO.Scripting.NCalc;

internal class NCalcFunction : INCalcFunction
{
    private readonly FunctionArgs _funcEventArgs;
    private readonly NCalcFunctionArgument[] _args;

    public NCalcFunction(FunctionArgs funcEventArgs)
    {
        _funcEventArgs = funcEventArgs ?? throw new ArgumentNullException(nameof(funcEventArgs));
        // Arguments are wrapped once, up front, so an index out of range in Argument throws from
        // the array.
        _args          = _funcEventArgs.Parameters.Select(p => new NCalcFunctionArgument(p)).ToArray();
    }

    /// <inheritdoc />
    public int ArgumentCount => _args.Length;

    private NCalcFunctionArgument NCalcArgument(int index) => _args[index];

    /// <inheritdoc />
    public INCalcFunctionArgument Argument(int index) => NCalcArgument(index);

    /// <inheritdoc />
    public IEnumerable<INCalcFunctionArgument> Arguments => _args;

    /// <inheritdoc />
    public object? Result
    {
        get => _funcEventArgs.Result;
        set => _funcEventArgs.Result = value;
    }
}

internal class NCalcFunctionArgument : INCalcFunctionArgument
{
    /// <summary>
    /// OrigNCalcEvaluator casts back to this type to evaluate the unevaluated argument expression.
    /// </summary>
    public Expression Expression { get; }

    public NCalcFunctionArgument(Expression expression)
    {
        Expression = expression ?? throw new ArgumentNullException(nameof(expression));
    }
}
