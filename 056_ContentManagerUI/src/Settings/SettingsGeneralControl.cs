/*
 * Shows and edits the autosave interval and the shared preview controller's memory cache, disk
 * cache and tracked content errors. Initialize must run before the clear buttons are used, since
 * it stores the preview control the memory handler needs and fills the labels from
 * PreviewControllerServiceHost.Current, blanking counts and disabling buttons while previewing.
 * Read and Write move the interval between the controls and Properties.Settings.Default, with 0
 * meaning autosave is off.
 */
using ContentManager.UI.Preview;
using ContentManager.UI.Properties;
using ContentManager.UI.ViewModels.Preview;

namespace ContentManager.UI.Settings
{
    using System;
    using System.Windows.Forms;

    public partial class SettingsGeneralControl : UserControl
    {
        private PlayerPreviewControl _previewControl;

        public SettingsGeneralControl()
        {
            InitializeComponent();
        }

        public void Initialize(PlayerPreviewControl previewControl)
        {
            _previewControl = previewControl ?? throw new ArgumentNullException(nameof(previewControl));
            var isPreviewing = _previewControl.IsPreviewing;
            _cacheStatusLabel.Text = isPreviewing ? "Cannot modify while previewing." : string.Empty;

            // NOTE: Shared preview controller cache properties only make sense when not previewing.
            var controller = PreviewControllerServiceHost.Current;
            if (!isPreviewing && controller.SupportsMemoryCache)
            {
                _memoryCacheLabel.Text = $"Currently has {ItemOrItems(controller.MemoryCacheDocumentCount)}.";
                _clearMemoryCacheButton.Enabled = true;
            }
            else
            {
                _memoryCacheLabel.Text = string.Empty;
                _clearMemoryCacheButton.Enabled = false;
            }

            // The disk label depends on SupportsDiskCacheDocumentCount but the button on
            // SupportsDiskCache, so the button can be enabled beside a blank label.
            if (!isPreviewing && controller.SupportsDiskCacheDocumentCount)
            {
                _diskCacheLabel.Text = $"Currently has {ItemOrItems(controller.DiskCacheDocumentCount)}.";
            }
            else
            {
                _diskCacheLabel.Text = string.Empty;
            }
            _clearDiskCacheButton.Enabled = !isPreviewing && controller.SupportsDiskCache;

            if (!isPreviewing && controller.SupportsErrorTracking)
            {
                _contentErrorsLabel.Text = $"Currently tracking {ItemOrItems(controller.TrackedErrorCount)}.";
                _clearContentErrorsButton.Enabled = true;
            }
            else
            {
                _contentErrorsLabel.Text = string.Empty;
                _clearContentErrorsButton.Enabled = false;
            }
        }

        /// <summary>
        /// Picks the noun by count: 1 gives "1 item", while 0 or 3 give "0 items" and "3 items".
        /// </summary>
        private static string ItemOrItems(int count)
        {
            return $"{count} {(count == 1 ? "item" : "items")}";
        }

        public void Read()
        {
            var settings = Properties.Settings.Default;
            // An interval of 0 or less reads as off; the spinner then keeps its current value, 5
            // by default, which re-checking the box offers.
            _checkBoxAutosave.Checked = settings.AutosaveInterval > 0;
            if (settings.AutosaveInterval > 0)
            {
                // The stored value must lie within the spinner's 1 to 600 range set in the
                // designer.
                _autosaveMinutesUpDown.Value = settings.AutosaveInterval;
            }
        }

        public void Write()
        {
            // Unchecked stores 0 whatever the spinner shows; checked with 15 stores 15, which Read
            // turns back into a checked box showing 15.
            Properties.Settings.Default.AutosaveInterval = _checkBoxAutosave.Checked
                ? (int) _autosaveMinutesUpDown.Value
                : 0;
        }

        private void _autosaveMinutesUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (((NumericUpDown) sender).Value == 1)
                _labelMinutes.Text = "minute";
            else
                _labelMinutes.Text = "minutes";
        }

        private void _clearMemoryCacheButton_Click(object sender, EventArgs e)
        {
            PreviewControllerServiceHost.Current?.ClearMemoryCache();
            // Relies on _previewControl, which only Initialize sets.
            _previewControl.ClearLabels();
            _memoryCacheLabel.Text = "Cleared.";
        }

        private void _clearDiskCacheButton_Click(object sender, EventArgs e)
        {
            PreviewControllerServiceHost.Current?.ClearDiskCache();
            _diskCacheLabel.Text = "Cleared.";
        }

        private void _clearContentErrorsButton_Click(object? sender, EventArgs e)
        {
            PreviewControllerServiceHost.Current?.ClearTrackedErrors();
            _contentErrorsLabel.Text = "Cleared.";
        }
    }
}
