/*
 * Shows a small top-most window for editing the attribute dictionary of a hit-tested route
 * feature, and hands the result back through RoutingAttributesEventArgs. The constructor builds
 * the form around a VariablesControl seeded from the args. When the form closes, the edited keys
 * are validated, and only a close that passes validation stores them in NewFeatureAttributes.
 * Pressing Escape closes the form through the same path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ContentManager.UI.Forms.Variables;
using IListFunction = System.Func<System.Collections.Generic.IList<string>>;
using DataModel = ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Wayfinding {
    class RoutingAttributesForm {
        private readonly RoutingAttributesEventArgs _args;
        private readonly Form _routingAttributesForm;
        private readonly VariablesControl _routingAttributesControl;

        public RoutingAttributesForm(RoutingAttributesEventArgs args, Point screenLocation) {
            _args = args;

            _routingAttributesControl = new VariablesControl() {
                Dock = DockStyle.Fill,
                Variables = args.FeatureAttributes,
                CanEditObjects = false
            };

            // The manual start position makes the given screen location take effect, and
            // KeyPreview lets the form see Escape before the grid does.
            _routingAttributesForm = new Form() {
                ClientSize = _routingAttributesControl.Size,
                Name = "_pathPointPropertiesForm",
                Text = _args.HitTestInfo.Description,
                FormBorderStyle = FormBorderStyle.Sizable,
                KeyPreview = true,
                Location = screenLocation,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowIcon = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                TopMost = true
            };

            _routingAttributesForm.Controls.Add(_routingAttributesControl);
            _routingAttributesForm.FormClosing += RoutingAttributesForm_FormClosing;
            _routingAttributesForm.KeyDown += RoutingAttributesForm_KeyDown;
        }

        private void RoutingAttributesForm_KeyDown(object sender, KeyEventArgs e) {
            if( e.KeyCode == Keys.Escape ) {
                e.Handled = true;
                ((Form)sender).Close();
            }
        }

        private void RoutingAttributesForm_FormClosing(object sender, FormClosingEventArgs e) {            
            // Commits a cell that is still being edited so its text is included in Variables.
            _routingAttributesControl.CommitCurrentCell();
            IDictionary<string, string> newVariables = _routingAttributesControl.Variables;

            // Keys containing a comma are allowed only on intersections. Keys containing + or -
            // are allowed only on locations whose asset has an egress id. The asset is null for
            // hits that are not LocationHitTestInfo, which skips the second check.
            bool isIntersection = _args.HitTestInfo is IntersectionHitTestInfo;
            ContentManager.DataModel.Wayfinding.Asset asset = (_args.HitTestInfo as LocationHitTestInfo)?.AssetFromRow;
 
            foreach( KeyValuePair<string, string> kvp in newVariables ) {
                if( !isIntersection && kvp.Key.Contains(",") ) {
                    MessageBox.Show("Intersection annotations are only valid on intersections. Ensure that you've clicked on an intersection before entering an intersection annotation.", "Invalid Annotation", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Cancelling keeps the window open at the first invalid key so the user can
                    // correct it; later keys are not checked.
                    e.Cancel = true;
                    break;
                }

                if( asset != null && !IsLocationAnnotationAllowed(kvp.Key, asset) ) {
                    MessageBox.Show("Directional annotations are only valid on egress-type locations.", "Invalid Annotation", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    break;
                }
            }

            // Any accepted close, including one by Escape, sets NewFeatureAttributes and so marks
            // the attributes as changed.
            if( !e.Cancel )
                _args.NewFeatureAttributes = newVariables;
        }

        private bool IsLocationAnnotationAllowed(string name, DataModel.Wayfinding.Asset asset) {
            // For example, a key "Exit+" on an asset with an empty EgressId is refused, while a
            // key without + or - always passes.
            if( name.Contains("+") || name.Contains("-") ) {
                if( string.IsNullOrEmpty(asset.EgressId) ) {
                    return false;
                }
            }
            return true;
        }

        public DialogResult ShowDialog(IWin32Window owner) {
            return _routingAttributesForm.ShowDialog(owner);
        }
    }
}
