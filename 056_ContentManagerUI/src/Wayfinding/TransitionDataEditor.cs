using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using ContentManager.DataModel;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Edits a <see cref="TransitionData"/> property (the floor transition of the wayfinding settings) in a drop-down
    /// holding a <see cref="TransitionDataControl"/>; the value taken back is the transition the control shows when the
    /// drop-down closes (null for none).
    /// </summary>
    internal class TransitionDataEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without the editor service the value is returned unchanged.
            if (provider?.GetService(typeof(IWindowsFormsEditorService)) is IWindowsFormsEditorService editorService)
            {
                using var control = new TransitionDataControl { Data = value as TransitionData };
                editorService.DropDownControl(control);
                value = control.Data;
            }
            return value;
        }
    }
}
