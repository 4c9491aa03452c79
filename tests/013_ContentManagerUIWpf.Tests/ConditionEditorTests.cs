using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Conditions;
using Xunit;
using ZALVATRO.ContentManagerShared.Conditions;

namespace ContentManager.UI.Wpf.Tests
{
    /// <summary>
    /// The conditions dialog's model: the variable rows the user ticks and fills in make the content's condition.
    /// </summary>
    public class ConditionEditorTests
    {
        /// <summary>The dialog's rows come from the collector only when it fetches; these tests add rows directly.</summary>
        private sealed class NoVariables : IVariablesCollector
        {
            public IDictionary<string, string> ValueDefinitions { get; } = new Dictionary<string, string>();
            public Task<FindVariablesResult> FindVariables(ExternallyReferencedLevel item) => Task.FromResult<FindVariablesResult>(null);
            public Task<FindVariablesResult> FindVariablesForContent(Content item, IDictionary<string, string> entityVariables) => Task.FromResult<FindVariablesResult>(null);
        }

        /// <summary>A row as the user fills it: ticks it (the check box runs its command), then types the value.</summary>
        private static ConditionVariableViewModel Row(string variable, string value, bool ticked = true)
        {
            var row = new ConditionVariableViewModel(variable, ConditionVariableViewModel.GroupType.Variables, null);
            row.IsSelected = ticked;
            row.IsSelectedCommand.Execute(null);
            row.VariableValue = value;
            return row;
        }

        [Fact]
        public void Condition_HoldsOneRuleATickedRowWithItsTypedValue()
        {
            var editor = new ConditionsViewModel(null, null, null, null, new NoVariables());
            editor.VariableViewModels.Add(Row("Zone", "A"));
            editor.VariableViewModels.Add(Row("Floor", "2"));
            editor.VariableViewModels.Add(Row("Screen", "Left", ticked: false));

            var rules = BooleanValue.FiltersAsRules(editor.Condition)
                .ToDictionary(rule => ((FreeFormTextData)rule.MarkupData).Text,
                              rule => (rule.Operator, Value: (string)((FilterRuleLiteralValue)rule.Value).LiteralValue));

            Assert.Equal(new Dictionary<string, (EventListFilterOperator, string)>
            {
                [ConditionVariablesParser.VariableMarkupText("Zone")] = (EventListFilterOperator.ExactlyMatches, "A"),
                [ConditionVariablesParser.VariableMarkupText("Floor")] = (EventListFilterOperator.ExactlyMatches, "2"),
            }, rules);
        }

        [Fact]
        public void Condition_IsNoneWhenNoRowIsTicked()
        {
            var editor = new ConditionsViewModel(null, null, null, null, new NoVariables());
            editor.VariableViewModels.Add(Row("Zone", "A", ticked: false));

            Assert.Null(editor.Condition);
        }
    }
}
