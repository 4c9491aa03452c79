using System;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.Conditions;
using ContentManager.UI.Wpf.Conditions;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Shows an item's condition (its Condition property) and edits it in the conditions dialog; a content's
    /// conditions see the variables being edited beside them (<see cref="VariablesPropertiesControl"/>).
    /// </summary>
    public class ConditionPropertiesControl : EntityPropertiesControl
    {
        readonly TextBox _conditionTextBox = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
        readonly Button _editButton = new Button { Text = "Conditions...", Dock = DockStyle.Right, Width = 90 };
        object _item;
        BooleanValue _condition;

        public ConditionPropertiesControl()
        {
            _editButton.Click += EditButton_Click;
            Controls.Add(_conditionTextBox);
            Controls.Add(_editButton);
            Height = 25;
        }

        public override string Caption => "Conditions";

        /// <summary>The variables control of the same form (may be null).</summary>
        public VariablesPropertiesControl VariablesPropertiesControl { get; set; }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _editButton.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _item = value;
            _condition = value?.GetType().GetProperty("Condition")?.GetValue(value) as BooleanValue;
            ShowCondition();
        }

        public override void Write(object value)
        {
            base.Write(value);
            var property = value?.GetType().GetProperty("Condition");
            if (!IsReadOnly && property != null && property.CanWrite)
            {
                property.SetValue(value, _condition);
            }
        }

        void ShowCondition() => _conditionTextBox.Text = _condition == null ? "(None)" : _condition.ToString();

        void EditButton_Click(object sender, EventArgs e)
        {
            ConditionsViewModel viewModel = _item is Content content
                ? new ContentConditionsViewModel(content, Provider, null, VariablesPropertiesControl?.Variables)
                : new ConditionsViewModel(Provider, _condition, _item as ExternallyReferencedLevel, null);
            if (ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(new ConditionsDialog(viewModel), this, true) == true)
            {
                _condition = viewModel.Condition;
                ShowCondition();
                RaiseStateChanged();
            }
        }
    }
}
