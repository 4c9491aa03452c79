using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// The approval workflow configuration an item uses (one of the database's workflow configurations), or none to take
    /// the one it inherits.
    /// </summary>
    public class WorkflowConfigurationControl : EntityPropertiesControl
    {
        const string InheritedItem = "(Inherited)";
        readonly Label _label = new Label { Text = "&Workflow:", AutoSize = true, Location = new Point(0, 5) };
        readonly ComboBox _configurationComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 2), Width = 268 };

        public WorkflowConfigurationControl(IPlayerContext context)
        {
            Context = context;
            Size = new Size(382, 27);
            Controls.Add(_label);
            Controls.Add(_configurationComboBox);
            _configurationComboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Workflow";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _configurationComboBox.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var names = provider.Settings.WorkflowSettingsConfig.Configurations.Select(c => c.Name).ToList();
            string current = ((IWorkflowConfigurationSource)value).WorkflowConfiguration;
            _configurationComboBox.Items.Clear();
            _configurationComboBox.Items.Add(InheritedItem);
            _configurationComboBox.Items.AddRange(names.Cast<object>().ToArray());
            // A configuration no longer in the settings still shows, so saving keeps it.
            if (!string.IsNullOrEmpty(current) && !names.Contains(current))
                _configurationComboBox.Items.Add(current);
            _configurationComboBox.SelectedItem = string.IsNullOrEmpty(current) ? InheritedItem : current;
        }

        public override void Write(object value)
        {
            base.Write(value);
            string selected = _configurationComboBox.SelectedItem as string;
            ((IWorkflowConfigurationSource)value).WorkflowConfiguration = selected == InheritedItem ? null : selected;
        }
    }
}
