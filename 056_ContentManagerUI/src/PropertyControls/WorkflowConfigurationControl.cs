using System;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Picks the workflow configuration a category (or other configuration source) applies to the items below it: one
    /// of the database's workflow configurations, or none, so that the parent's (finally the root configuration) holds.
    /// </summary>
    public class WorkflowConfigurationControl : EntityPropertiesControl
    {
        const string InheritedItem = "(Same as parent)";
        readonly ComboBox _configurationComboBox = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };

        public WorkflowConfigurationControl(IPlayerContext context)
        {
            Context = context;
            _configurationComboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
            Controls.Add(_configurationComboBox);
            Controls.Add(new Label { Text = "Workflow configuration:", Dock = DockStyle.Left, AutoSize = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft });
            Height = 23;
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _configurationComboBox.Items.Clear();
            _configurationComboBox.Items.Add(InheritedItem);
            foreach (var configuration in provider.Settings.WorkflowSettingsConfig.Configurations)
            {
                _configurationComboBox.Items.Add(configuration.Name);
            }

            string current = (value as IWorkflowConfigurationSource)?.WorkflowConfiguration;
            int index = string.IsNullOrWhiteSpace(current) ? 0 : _configurationComboBox.Items.IndexOf(current);
            _configurationComboBox.SelectedIndex = Math.Max(0, index);
        }

        public override void Write(object value)
        {
            if (value is IWorkflowConfigurationSource source)
            {
                source.WorkflowConfiguration = _configurationComboBox.SelectedIndex > 0 ? (string)_configurationComboBox.SelectedItem : null;
            }
        }
    }
}
