using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Picks the workflow configuration of an item that carries one (<see cref="IWorkflowConfigurationSource"/>)
    /// from those of the database's workflow settings; the first entry (none) leaves the item to inherit its
    /// parent's.
    /// </summary>
    public class WorkflowConfigurationControl : EntityPropertiesControl
    {
        const string Inherited = "(Inherited)";
        readonly ComboBox _configurationComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        public WorkflowConfigurationControl(IPlayerContext context)
        {
            Context = context;
            var table = AddTable();
            AddRow(table, "&Workflow:", _configurationComboBox);
            Width = 400;
            FitHeight(table);
        }

        public override string Caption => "Workflow";

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _configurationComboBox.Items.Clear();
            _configurationComboBox.Items.Add(Inherited);
            _configurationComboBox.Items.AddRange(provider.Settings.WorkflowSettingsConfig.Configurations.Select(c => (object)c.Name).ToArray());
            var current = ((IWorkflowConfigurationSource)value).WorkflowConfiguration;
            _configurationComboBox.SelectedItem = string.IsNullOrWhiteSpace(current) ? Inherited : current;
            RaiseStateChanged();
        }

        public override void Write(object value)
        {
            base.Write(value);
            var selected = _configurationComboBox.SelectedItem as string;
            ((IWorkflowConfigurationSource)value).WorkflowConfiguration = selected == Inherited ? null : selected;
        }
    }
}
