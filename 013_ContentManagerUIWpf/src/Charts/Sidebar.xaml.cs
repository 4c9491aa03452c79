/*
 * A side panel of four expanders (Fields, Data, Sort and Filter). Their expanded states are saved
 * to and restored from LayoutUserSettings.Expanders, keyed by each expander's name.
 */
using System;
using System.Windows.Controls;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Wpf.PropertyPanel;

namespace ContentManager.UI.Wpf.Charts
{
    public partial class Sidebar : UserControl
    {
        public Sidebar()
        {
            this.InitializeComponent();
            this.Panel.Width = PropertyPanel.PropertyPanel.PropertyPanelWidth - 1;
        }

        public void ReadSettings(LayoutUserSettings settings)
        {
            // Missing settings or a missing map leave every expander as the XAML declares it; a
            // key absent from the map leaves only that expander unchanged.
            if (settings?.Expanders == null)
            {
                return;
            }

            if (settings.Expanders.TryGetValue(nameof(this.Fields), out var expanded))
            {
                this.Fields.IsExpanded = expanded;
            }

            if (settings.Expanders.TryGetValue(nameof(this.Data), out expanded))
            {
                this.Data.IsExpanded = expanded;
            }

            if (settings.Expanders.TryGetValue(nameof(this.Sort), out expanded))
            {
                this.Sort.IsExpanded = expanded;
            }

            if (settings.Expanders.TryGetValue(nameof(this.Filter), out expanded))
            {
                this.Filter.IsExpanded = expanded;
            }
        }

        public void WriteSettings(LayoutUserSettings settings)
        {
            // Unlike ReadSettings, writing treats null settings as an error.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // A new SwitchSettings is built from the existing one, the four entries are set
            // through its indexer, and the result replaces the property.
            settings.Expanders = new SwitchSettings(settings.Expanders)
            {
                [nameof(this.Fields)] = this.Fields.IsExpanded,
                [nameof(this.Data)] = this.Data.IsExpanded,
                [nameof(this.Sort)] = this.Sort.IsExpanded,
                [nameof(this.Filter)] = this.Filter.IsExpanded,
            };
        }
    }
}
