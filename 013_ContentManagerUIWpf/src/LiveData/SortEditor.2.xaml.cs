/*
 * Code-behind for the sort editor, exposing the open state of the Expander that forms its content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.LiveData
{
    public partial class SortEditor
    {
        internal const string ExpanderSettingName = "Sort";

        public SortEditor()
        {
            this.InitializeComponent();
        }

        public bool IsExpanded
        {
            // The cast throws if the content is not an Expander.
            get => ((Expander)this.Content).IsExpanded;
            set => ((Expander)this.Content).IsExpanded = value;
        }
    }
}
