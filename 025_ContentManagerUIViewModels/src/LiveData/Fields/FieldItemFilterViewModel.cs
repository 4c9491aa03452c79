/*
 * Edits one filter rule for a live-data list. The rule has three parts: the item being tested (a
 * field name, a builtin or an expression), the operator, and a right-hand value, which is a
 * literal, a field name, a machine variable or another FilterRuleValue. FilterRule converts
 * between these editable parts and an EventListFilterRule in both directions. LiteralValue,
 * FieldValue and VariableValue exclude each other: setting one of them to non-null rebuilds Value
 * and nulls the other two. Each of these setters, and Operator, runs inside its own labelled
 * ExecuteUndoTransaction.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.Util;
using Infragistics.Undo;
using ZalvaTro.Base;
using Signage;
using ZalvaTro.Download.LiveData;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class FieldItemFilterViewModel : FieldItemViewModel
    {
        #region Fields

        /// <summary>
        /// The operator starts as Equals and Value starts as a literal "Value", which matches
        /// _literalValue, so the fields agree before any rule is loaded.
        /// </summary>
        private EventListFilterOperator _operator = EventListFilterOperator.Equals;
        private FilterRuleValue _value = new FilterRuleLiteralValue("Value");
        private FieldDataBuiltin _builtin;

        private string _literalValue = "Value";
        private bool _isDate;
        private string _fieldValue;
        private string _variableValue;

        #endregion

        #region Constructors

        public FieldItemFilterViewModel(LayoutSettings settings) : base(settings)
        {
            SetLiteralValueCommand = new RelayCommand<string>(SetLiteralValue);
            SetFieldValueCommand = new RelayCommand<string>(SetFieldValue);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The getter builds a fresh EventListFilterRule on every read, so edits made to the
        /// returned object do not flow back into this view model.
        /// </summary>
        public EventListFilterRule FilterRule
        {
            get
            {
                EventListFilterRule result = new EventListFilterRule
                {
                    Operator = Operator,
                    Value = Value
                };

                // Expression items store Text as MarkupData, trimmed, and null stays null. Builtin
                // items store Builtin. Every other ItemType stores the untrimmed Text as
                // FieldName.
                switch (ItemType)
                {
                    case FieldItemType.Expression:
                        result.MarkupData = new FreeFormMarkupData { Text = Text?.Trim() };
                        break;
                    case FieldItemType.Builtin:
                        result.BuiltinData = new FreeFormBuiltinData { Builtin = Builtin };
                        break;
                    default:
                        result.FieldName = Text;
                        break;
                }

                return result;
            }
            set
            {
                // A null rule is ignored. BuiltinData takes precedence over MarkupData, and
                // MarkupData takes precedence over FieldName.
                if (value != null)
                {
                    if (value.BuiltinData != null)
                    {
                        Builtin = value.BuiltinData.Builtin;
                        ItemType = FieldItemType.Builtin;
                    }
                    else if (value.MarkupData != null)
                    {
                        Text = value.MarkupData.Text;
                        ItemType = FieldItemType.Expression;
                    }
                    else
                    {
                        Text = value.FieldName;
                        ItemType = FieldItemType.Field;
                    }

                    // Known value kinds go through their own setters, which clear the sibling
                    // strings. A literal whose value is null becomes "", and that still yields a
                    // literal Value. Any other kind is cloned, and it becomes null if the clone is
                    // not a FilterRuleValue.
                    if (value.Value is FilterRuleLiteralValue literalValue)
                        LiteralValue = literalValue.LiteralValue?.ToString() ?? "";
                    else if (value.Value is FilterRuleFieldValue fieldValue)
                        FieldValue = fieldValue.FieldName;
                    else if (value.Value is FilterRuleMachineVariableValue variableValue)
                        VariableValue = variableValue.VariableName;
                    else
                        Value = value.Value?.Clone() as FilterRuleValue;

                    // Operator is assigned last so that its setter's FilterRule snapshot and check
                    // see the value set just above. If Set reports no change, the check is
                    // skipped.
                    Operator = value.Operator;
                }
            }
        }

        public FieldDataBuiltin Builtin
        {
            get { return _builtin; }
            set { Set(ref _builtin, value); }
        }

        public EventListFilterOperator Operator
        {
            get { return _operator; }
            set
            {
                ExecuteUndoTransaction(() =>
                {
                    if (Set(ref _operator, value))
                    {
                        IsDate = EventListFilterRule.DateOperators.Contains(value);

                        // The snapshot pairs the new operator with the current Value. When
                        // EnsureValueMatchesOperator returns true, the rule's Value is copied back
                        // into Value.
                        var rule = FilterRule;
                        if (Signage.Settings.DownloadService.LiveDataEvaluator.EnsureValueMatchesOperator(rule))
                            Value = rule.Value;
                    }
                },
                    "Change Filter Operator");
            }
        }

        public bool IsDate
        {
            get { return _isDate; }
            set { Set(ref _isDate, value); }
        }

        public FilterRuleValue Value
        {
            get { return _value; }
            set { Set(ref _value, value); }
        }

        public string LiteralValue
        {
            get { return _literalValue; }
            set
            {
                ExecuteUndoTransaction(() =>
                    {
                        if (Set(ref _literalValue, value))
                        {
                            // A null literal only clears the stored string, and Value keeps its
                            // contents. This null branch, present in all three setters, stops the
                            // cross-clearing from recursing, because nulling a sibling never
                            // touches Value or the other siblings.
                            if (value != null)
                            {
                                // The literal is not passed through AsNullIfWhiteSpace, so an
                                // empty string still becomes a literal Value.
                                Value = new FilterRuleLiteralValue(value);
                                FieldValue = VariableValue = null;
                            }
                        }
                    },
                    "Change Filter Literal Value");
            }
        }

        public string FieldValue
        {
            get { return _fieldValue; }
            set
            {
                ExecuteUndoTransaction(() =>
                    {
                        string valueAsNullIfNull = value.AsNullIfWhiteSpace();

                        if (Set(ref _fieldValue, valueAsNullIfNull))
                        {
                            if (valueAsNullIfNull != null)
                            {
                                Value = new FilterRuleFieldValue(valueAsNullIfNull);
                                // The chained assignment nulls VariableValue first and then
                                // LiteralValue. Both nested sets run inside this transaction.
                                LiteralValue = VariableValue = null;
                            }
                        }
                    },
                    "Change Filter Field Value");
            }
        }

        public string VariableValue
        {
            get { return _variableValue; }
            set
            {
                ExecuteUndoTransaction(() =>
                    {
                        string valueAsNullIfNull = value.AsNullIfWhiteSpace();

                        if (Set(ref _variableValue, valueAsNullIfNull))
                        {
                            if (valueAsNullIfNull != null)
                            {
                                Value = new FilterRuleMachineVariableValue(valueAsNullIfNull);
                                LiteralValue = FieldValue = null;
                            }
                        }
                    },
                    "Change Filter Variable Value");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command passes its string parameter to the matching setter, so command input gets
        /// the same undo transaction and clearing as a direct set.
        /// </summary>
        public IRelayCommand SetLiteralValueCommand { get; }

        private void SetLiteralValue(string value)
        {
            LiteralValue = value;
        }

        public IRelayCommand SetFieldValueCommand { get; }

        private void SetFieldValue(string value)
        {
            FieldValue = value;
        }

        #endregion
    }
}
