/*
 * Supplies a modal property-grid editor for RouteAnimation values. GetEditStyle asks the grid for
 * a dialog-style button. EditValue opens RouteAnimationDialog seeded with the current value and
 * returns the dialog's RouteAnimation only when the user clicks OK; in every other case it hands
 * back the incoming value unchanged.
 */
using System;
using static Logging;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Wayfinding {
    class RouteAnimationEditor : UITypeEditor {
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {            
            if( provider != null ){
                IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if( editorService != null ) {
                    // The dialog is shown only when the editor service is a Control; otherwise the
                    // problem is logged and nothing is edited.
                    if( editorService is Control ) {
                        // A value that is not a RouteAnimation reaches the dialog as null.
                        using( RouteAnimationDialog dlg = new RouteAnimationDialog() {RouteAnimation = value as RouteAnimation} ) {
                            if( dlg.ShowDialog() == DialogResult.OK ) {
                                value = dlg.RouteAnimation;
                            }
                        }
                    } else {
                        Logger.Error("DynamicUrlTypeEditor.EditValue: Needed EditorService to be a Control, but it was of type " + editorService.GetType());
                    }
                } else {
                    Logger.Error("DynamicUrlTypeEditor.EditValue: EditorService is null.");
                }
            }
            
            return value;
        }
    }
}
