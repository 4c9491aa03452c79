/*
 * Raw JSON editor whose text box takes keyboard focus each time the control is loaded into a
 * window.
 */
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class JsonEditorControl
    {
        public JsonEditorControl()
        {
            InitializeComponent();

            Loaded += (_, _) => JsonTextBox.Focus();
        }
    }
}
