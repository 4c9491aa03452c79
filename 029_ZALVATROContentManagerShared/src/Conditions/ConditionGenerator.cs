/*
 * Builds one boolean condition tree from filter rules grouped by variable name, plus an optional
 * general condition. CreateExpression combines the rules of each variable into one expression.
 * Create then ANDs these per-variable expressions together in dictionary enumeration order and
 * ANDs the general condition on last, on the right side.
 */
using ContentManager.DataModel;
using System.Collections.Generic;
using System.Linq;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    public static class ConditionGenerator
    {
        public static BooleanValue Create(IDictionary<string, IList<EventListFilterRule>> variableValues, BooleanValue generalCondition)
        {
            // With no variables the general condition is returned unchanged, even when it is null.
            if (variableValues.Count == 0)
            {
                return generalCondition;
            }

            BooleanValue conditionFromVariables = null;

            if (variableValues.Count == 1)
            {
                KeyValuePair<string, IList<EventListFilterRule>> pair = variableValues.First();
                conditionFromVariables = CreateExpression(pair.Key, pair.Value);
            }
            else
            {
                bool isFirst = true;
                // Per-variable expressions are ANDed left-deep, and the accumulated tree is cloned
                // before it is wrapped; variables a, b, c give ((a AND b) AND c).
                foreach (KeyValuePair<string, IList<EventListFilterRule>> pair in variableValues)
                {
                    if (isFirst)
                    {
                        conditionFromVariables = CreateExpression(pair.Key, pair.Value);
                        isFirst = false;
                    }
                    else
                    {
                        conditionFromVariables = new BinaryOperation()
                        {
                            Operator = BinaryOperator.And,
                            Left = (BooleanValue)conditionFromVariables.Clone(),
                            Right = CreateExpression(pair.Key, pair.Value)
                        };
                    }
                }
            }

            if (generalCondition == null)
            {
                return conditionFromVariables;
            }

            if (conditionFromVariables == null)
            {
                return generalCondition;
            }

            // The combined variable part goes on the left and the general condition on the right.
            return new BinaryOperation()
            {
                Operator = BinaryOperator.And,
                Left = conditionFromVariables,
                Right = generalCondition
            };
        }

        private static BooleanValue CreateExpression(string variable, IList<EventListFilterRule> rules)
        {
            if (rules.Count == 1)
            {
                return rules[0];
            }

            // Rules of one variable are joined with AND, or with OR when the first rule's operator
            // is NotEqualTo or DoesNotMatch; the operators of later rules are not consulted. Rules
            // r0, r1, r2 give ((r0 op r1) op r2). An empty rule list makes First throw
            // InvalidOperationException.
            BinaryOperator connectOperator = BinaryOperator.And;

            BooleanValue expr = rules.First();
            EventListFilterOperator id_operator = rules.First().Operator;
            if (id_operator == EventListFilterOperator.NotEqualTo || id_operator == EventListFilterOperator.DoesNotMatch)
            {
                connectOperator = BinaryOperator.Or;
            }

            for (int i = 1; i < rules.Count; ++i)
            {
                expr = new BinaryOperation()
                {
                    Operator = connectOperator,
                    Left = expr,
                    Right = rules[i]
                };
            }

            return expr;
        }
    }
}
