using System.Drawing;
using System.Windows.Forms;

using ContentManager.UI.Controls;

using ZalvaTro.Download.Context;

namespace ContentManager.UI.Settings
{
    /// <summary>
    /// The open database's settings: the general, connection, content default and advanced pages
    /// on tabs, all editing the context's database settings. Read fills the pages, Write stores
    /// them back (the caller calls it after OK).
    /// </summary>
    public class DatabaseSettingsDialog : Form
    {
        private readonly IPlayerContext _context;
        private readonly DatabaseSettingsGeneralControl _generalControl = new DatabaseSettingsGeneralControl();
        private readonly DatabaseSettingsConnectionControl _connectionControl = new DatabaseSettingsConnectionControl();
        private readonly DatabaseSettingsContentControl _contentControl = new DatabaseSettingsContentControl();
        private readonly DatabaseSettingsAdvancedControl _advancedControl = new DatabaseSettingsAdvancedControl();

        public DatabaseSettingsDialog(IPlayerContext context, IEnumerable<Guid> visibleContentIds, ImageList imageList)
        {
            _context = context;
            _generalControl.Context = context;
            _connectionControl.Context = context;
            _contentControl.VisibleContents = visibleContentIds;
            _contentControl.ImageList = imageList;
            _contentControl.Context = context;
            _advancedControl.Context = context;

            DialogLayout.Initialize(this, "Database Settings", new Size(620, 560));
            DialogLayout.AddTabs(this, ("General", _generalControl), ("Connections", _connectionControl),
                ("Content Defaults", _contentControl), ("Advanced", _advancedControl));
        }

        public void Read()
        {
            _generalControl.Read();
            _connectionControl.Read();
            _contentControl.Read();
            _advancedControl.Read(_context.DataHelper.Settings);
            _generalControl.UpdateState();
            _advancedControl.UpdateState();
        }

        public void Write()
        {
            _generalControl.Write();
            _connectionControl.Write();
            _contentControl.Write();
            _advancedControl.Write(_context.DataHelper.Settings);
        }
    }
}
