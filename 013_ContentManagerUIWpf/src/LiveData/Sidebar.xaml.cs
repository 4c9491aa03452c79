/*
 * Code-behind for the live data sidebar: sets the panel width from the property panel width and
 * saves and restores which of its six expanders (Fields, Data, Sort, Filter, Distinct, Cursors)
 * are open, using the Expanders switch map of LayoutUserSettings. ReadSettings and WriteSettings
 * must use the same key for each expander.
 */
using System;
using System.Windows.Controls;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Wpf.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.Wpf.LiveData
{
    public partial class Sidebar : UserControl
    {
        internal const string FieldsExpanderSettingName = "Fields";
        internal const string DataExpanderSettingName = "Data";

        #region Init

        public Sidebar()
        {
            this.InitializeComponent();

            // One unit narrower than the property panel; for example, a property panel width of
            // 300 gives 299.
            this.Panel.Width = PropertyPanel.PropertyPanel.PropertyPanelWidth - 1;
        }

        #endregion

        #region Functions

        public void ReadSettings(LayoutUserSettings settings)
        {
            // Null settings or a null map are ignored, and a missing key leaves that expander
            // unchanged, so a partial map still loads.
            if (settings?.Expanders is null) return;

            if (settings.Expanders.TryGetValue(FieldsExpanderSettingName, out bool isFieldsExpanded))
            {
                this.Fields.IsExpanded = isFieldsExpanded;
            }

            if (settings.Expanders.TryGetValue(DataExpanderSettingName, out bool isDataExpanded))
            {
                this.Data.IsExpanded = isDataExpanded;
            }

            if (settings.Expanders.TryGetValue("Sort", out bool isSortExpanded))
            {
                this.Sort.IsExpanded = isSortExpanded;
            }

            if (settings.Expanders.TryGetValue("Filter", out bool isFilterExpanded))
            {
                this.Filter.IsExpanded = isFilterExpanded;
            }

            if (settings.Expanders.TryGetValue("Distinct", out bool isDistinctExpanded))
            {
                this.Distinct.IsExpanded = isDistinctExpanded;
            }

            // The key is "Cursor" while the expander is named Cursors; WriteSettings uses the same
            // singular key.
            if (settings.Expanders.TryGetValue("Cursor", out bool isCursorsExpanded))
            {
                this.Cursors.IsExpanded = isCursorsExpanded;
            }
        }

        public void WriteSettings(LayoutUserSettings settings)
        {
            // Unlike ReadSettings, null settings is rejected; the new map is built from the
            // existing Expanders and then given all six entries.
            if (settings is null) throw new ArgumentNullException(nameof(settings));

            settings.Expanders = new SwitchSettings(settings.Expanders)
            {
                [FieldsExpanderSettingName] = this.Fields.IsExpanded,
                [DataExpanderSettingName] = this.Data.IsExpanded,
                ["Sort"] = this.Sort.IsExpanded,
                ["Filter"] = this.Filter.IsExpanded,
                ["Distinct"] = this.Distinct.IsExpanded,
                ["Cursor"] = this.Cursors.IsExpanded,
            };
        }

        #endregion
    }
}
