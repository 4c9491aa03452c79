using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ContentManager.DataModel;
using static Logging;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Property-grid editor that opens the transitions dialog with the in transition only; the
    /// edited value is replaced only when the dialog returns OK.
    /// </summary>
    class TransitionDataEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider?.GetService(typeof(IWindowsFormsEditorService)) is Control)
            {
                using (var dlg = new TransitionsDialog { ShowBothTransitionControls = false, InTransition = value as TransitionData })
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        value = dlg.InTransition;
                    }
                }
            }
            else
            {
                Logger.Error("TransitionDataEditor.EditValue: EditorService is null or not a Control.");
            }
            return value;
        }
    }
}
