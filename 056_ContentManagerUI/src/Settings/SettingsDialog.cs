using System.Drawing;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.UI.Controls;
using ContentManager.UI.Preview;

namespace ContentManager.UI.Settings
{
    /// <summary>
    /// The user's application settings: the general, advanced and cloud pages on tabs. Read fills
    /// the pages from the settings, Write stores them back (the caller calls it after OK).
    /// </summary>
    public class SettingsDialog : Form
    {
        private readonly SettingsGeneralControl _generalControl = new SettingsGeneralControl();
        private readonly SettingsAdvancedControl _advancedControl = new SettingsAdvancedControl();
        private readonly SettingsZalvatroCloudControl _cloudControl = new SettingsZalvatroCloudControl();

        public SettingsDialog(IDataLookupHelper dataHelper, PlayerPreviewControl previewControl)
        {
            _generalControl.Initialize(previewControl);
            _advancedControl.Initialize(dataHelper);

            DialogLayout.Initialize(this, "Settings", new Size(560, 520));
            DialogLayout.AddTabs(this, ("General", _generalControl), ("Advanced", _advancedControl), ("ZALVATRO Cloud", _cloudControl));
        }

        /// <summary>True when Write changed the cloud hosts, so the cloud whitelist must be built again.</summary>
        public bool IsZalvatroCloudHostsDirty => _cloudControl.IsZalvatroCloudHostsDirty;

        public void SetBrowserNeedsRestart()
        {
            _advancedControl.SetBrowserNeedsRestart();
        }

        public void Read()
        {
            _generalControl.Read();
            _advancedControl.Read();
            _cloudControl.Read();
        }

        public void Write()
        {
            _generalControl.Write();
            _advancedControl.Write();
            _cloudControl.Write();
        }
    }
}
