/*
 * A drop-down list for choosing an ImageScaleMode, where the item index is cast directly to and
 * from the enum value. Items are added only once the control is created outside design mode. A
 * ScaleMode set before then is held as pending and applied when the items arrive, and until then
 * the getter reports the pending value.
 */
using ContentManager.DataModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.Controls {
    public partial class ImageScaleModeComboBox : ComboBox {
        bool _itemsInitialized;

        bool _havePendingScaleMode;
        ImageScaleMode _pendingScaleMode;

        public ImageScaleModeComboBox() {
            InitializeComponent();
        }

        protected override void OnCreateControl() {
            base.OnCreateControl();

            if (!DesignMode) {
                InitializeItems();
            }
        }

        void InitializeItems() {
            BeginUpdate();
            Items.Clear();
            // This order must match ImageScaleMode's numeric values, because ScaleMode casts
            // SelectedIndex straight to the enum. For example, index 3, the stretch item, reads
            // back as (ImageScaleMode)3.
            Items.Add("Don't Scale / Original Size");
            Items.Add("Center and Shrink-to-Container");
            Items.Add("Center and Fit-to-Container");
            Items.Add("Stretch-to-Fill Container");
            Items.Add("Zoom-to-Fill Container");
            Items.Add("Left and Fit-to-Container");
            Items.Add("Right and Fit-to-Container");
            Items.Add("Top and Fit-to-Container");
            Items.Add("Bottom and Fit-to-Container");
            EndUpdate();

            _itemsInitialized = true;

            if (_havePendingScaleMode) {
                ScaleMode = _pendingScaleMode;
                _havePendingScaleMode = false;
            } else {
                SelectedIndex = 0;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ImageScaleMode ScaleMode {
            get {
                if (SelectedIndex >= 0) {
                    return (ImageScaleMode)SelectedIndex;
                } else {
                    // With neither a selection nor a pending value, DontScale is reported.
                    return _havePendingScaleMode ? _pendingScaleMode : ImageScaleMode.DontScale;
                }
            }
            set {
                if (_itemsInitialized) {
                    SelectedIndex = (int)value;
                } else {
                    _pendingScaleMode = value;
                    _havePendingScaleMode = true;
                }
            }
        }
    }
}
