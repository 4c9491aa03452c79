using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Variables;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Edits an item's own variables (its Variables dictionary: content, scheduled items, regions, apps) in a
    /// variables grid.
    /// </summary>
    public class VariablesPropertiesControl : EntityPropertiesControl
    {
        readonly VariablesControl _variablesControl = new VariablesControl { Dock = DockStyle.Fill };

        public VariablesPropertiesControl()
        {
            Controls.Add(_variablesControl);
            Height = 140;
        }

        public override string Caption => "Variables";

        public override ZalvaTro.Download.Context.IPlayerContext Context
        {
            get => base.Context;
            set
            {
                base.Context = value;
                _variablesControl.Context = value;
            }
        }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _variablesControl.Enabled = !value;
            }
        }

        /// <summary>The variables as edited.</summary>
        public IDictionary<string, string> Variables
        {
            get
            {
                _variablesControl.CommitCurrentCell();
                return _variablesControl.Variables;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _variablesControl.Level = value as ILevel;
            var variables = VariablesOf(value);
            _variablesControl.Variables = variables == null ? new Dictionary<string, string>() : new Dictionary<string, string>(variables);
        }

        public override void Write(object value)
        {
            base.Write(value);
            var property = value?.GetType().GetProperty(nameof(Variables));
            if (!IsReadOnly && property != null && property.CanWrite)
            {
                property.SetValue(value, Variables);
            }
        }

        static IDictionary<string, string> VariablesOf(object value) =>
            value?.GetType().GetProperty(nameof(Variables))?.GetValue(value) as IDictionary<string, string>;
    }
}
