/*
 * Walks a condition tree and groups its filter rules by the variable that each rule's markup text
 * names. ParseCondition accepts leaf rules and non-negated AND nodes at any depth, and hands each
 * non-negated OR subtree to ParseOrExpression. That method requires OR at every level, a single
 * shared variable and a single shared operator. Any other shape returns false, but the dictionary
 * keeps the rules added before the failure. Variable names are read from the rule's
 * FreeFormTextData text by Evaluator.TryGetVariable.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Markup;
using System.Collections.Generic;
using System.Linq;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    public static class ConditionVariablesParser
    {
        private const string VariableDirective = "var:";

        /// <summary>
        /// Builds the markup token for a variable; for example "x" gives "{&amp;var:x}".
        /// </summary>
        public static string VariableMarkupText(string variable)
        {
            return "{&" + VariableDirective + variable + "}";
        }

        public static bool ParseCondition(BooleanValue expr, IDictionary<string, IList<EventListFilterRule>> variables)
        {
            // A leaf rule must name a variable; rules for the same variable accumulate in the
            // order they are visited, left subtree before right.
            if (expr is EventListFilterRule rule)
            {
                string variable = null;
                if (ParseVariableExpression((EventListFilterRule)expr, out variable))
                {
                    if (variables.TryGetValue(variable, out IList<EventListFilterRule> rules))
                    {
                        rules.Add(rule);
                    }
                    else
                    {
                        variables[variable] = new List<EventListFilterRule> { rule };
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (expr is BinaryOperation operation)
            {
                // A negated node is rejected whatever its operator.
                if (!operation.Not && operation.Operator == BinaryOperator.And)
                {
                    if (!ParseCondition(operation.Left, variables))
                    {
                        return false;
                    }
                    if (!ParseCondition(operation.Right, variables))
                    {
                        return false;
                    }
                }
                else if (!operation.Not && operation.Operator == BinaryOperator.Or)
                {
                    // Passing null makes ParseOrExpression take the variable from the leftmost
                    // leaf of this subtree.
                    if (!ParseOrExpression(operation, null, variables))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        private static bool ParseOrExpression(BinaryOperation orExpression, string variable, IDictionary<string, IList<EventListFilterRule>> variables)
        {
            // Only OR is allowed at every level
            BooleanValue left = orExpression.Left;
            BooleanValue right = orExpression.Right;
            // Only the direct children are checked here; deeper levels are checked by the
            // recursive calls below.
            if (left is BinaryOperation leftExpr)
            {
                if (leftExpr.Operator != BinaryOperator.Or || leftExpr.Not)
                {
                    return false;
                }
            }
            else if (!(left is EventListFilterRule))
            {
                return false;
            }
            if (right is BinaryOperation rightExpr)
            {
                if (rightExpr.Operator != BinaryOperator.Or || rightExpr.Not)
                {
                    return false;
                }
            }
            else if (!(right is EventListFilterRule))
            {
                return false;
            }

            // The variable is resolved once at the top of an OR subtree and passed down, so every
            // leaf beneath it must name the same variable.
            if (variable == null)
            {
                if (!FetchVariable(orExpression, out variable))
                {
                    return false;
                }
            }

            if (left is EventListFilterRule ruleLeft)
            {
                if (!CheckAndAddVariableExpression(ruleLeft, variable, variables))
                {
                    return false;
                }
            }
            else
            {
                if (!ParseOrExpression((BinaryOperation)left, variable, variables))
                {
                    return false;
                }
            }
            if (right is EventListFilterRule ruleRight)
            {
                if (!CheckAndAddVariableExpression(ruleRight, variable, variables))
                {
                    return false;
                }
            }
            else
            {
                if (!ParseOrExpression((BinaryOperation)right, variable, variables))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool CheckAndAddVariableExpression(EventListFilterRule rule, string variable, IDictionary<string, IList<EventListFilterRule>> variables)
        {
            string foundVariable;
            if (ParseVariableExpression(rule, out foundVariable))
            {
                // On every call from ParseOrExpression the variable is already set, so a leaf that
                // names a different variable fails.
                if (variable != null && variable != foundVariable)
                {
                    return false;
                }
                IList<EventListFilterRule> rules = null;
                // All rules of one variable must share the operator of its first stored rule,
                // including rules added earlier through AND branches. For example, x equal 1 OR x
                // equal 2 passes, while x equal 1 OR x NotEqualTo 2 fails.
                if (variables.TryGetValue(variable, out rules) && rules.Count > 0)
                {
                    if (rules.First().Operator != rule.Operator)
                    {
                        return false;
                    }
                }
                else
                {
                    rules = new List<EventListFilterRule>();
                    variables[variable] = rules;
                }
                rules.Add(rule);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Descends only through left children to the leftmost leaf and returns its variable; any
        /// negated or non-OR node on that path fails.
        /// </summary>
        private static bool FetchVariable(BooleanValue expression, out string variable)
        {
            variable = null;
            if (expression is EventListFilterRule rule)
            {
                if (!ParseVariableExpression((EventListFilterRule)expression, out variable))
                {
                    return false;
                }
            }
            else if (expression is BinaryOperation)
            {
                BinaryOperation binaryOperation = (BinaryOperation)expression;
                if (binaryOperation.Not || binaryOperation.Operator != BinaryOperator.Or || !FetchVariable(binaryOperation.Left, out variable))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        private static bool ParseVariableExpression(EventListFilterRule rule, out string variable)
        {
            // The direct cast throws InvalidCastException for another MarkupData type; a null
            // MarkupData gives null text and therefore false.
            string markupText = ((FreeFormTextData)rule.MarkupData)?.Text;
            if (!string.IsNullOrWhiteSpace(markupText))
            {
                Evaluator evaluator = new Evaluator();
                if (evaluator.TryGetVariable(markupText, out variable))
                {
                    return true;
                }
            }
            // Every failure reports a null variable.
            variable = null;
            return false;
        }
    }
}
