/*
 * Builds one defaults editor per content type from the database settings and writes the edited
 * defaults back. Context must be set first so the settings are captured. VisibleContents and
 * ImageList are handed unchanged to each editor. Read lists the types ordered by media type,
 * skipping Flash and Mixer contents. Write walks the same panel children to store each editor's
 * content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ContentManager.DataModel;

using ContentManager.UI.Properties;

using ZalvaTro.Download.Context;

namespace ContentManager.UI.Settings
{
    public partial class DatabaseSettingsContentControl : System.Windows.Forms.UserControl
    {
        private DatabaseSettings _databaseSettings;
        private IPlayerContext _context;
        private IEnumerable<Guid> _visibleContents;
        private ImageList _imageList;

        public IPlayerContext Context
        {
            get { return _context; }
            set
            {
                _context = value;

                if (_context != null)
                {
                    _databaseSettings = _context.DataHelper.Settings;
                }
            }
        }

        public IEnumerable<Guid> VisibleContents { get { return _visibleContents; } set { _visibleContents = value; } }
        public ImageList ImageList { get { return _imageList; } set { _imageList = value; } }

        public DatabaseSettingsContentControl()
        {
            InitializeComponent();
        }

        public void Read()
        {
            // Layout is suspended while the editors are added, so the panel lays out once at the
            // end.
            flowLayoutPanel.SuspendLayout();

            var types = ContentDescriptor.AllTypes.OrderBy(c => ContentDescriptor.MediaType(c));
            foreach (var type in types)
            {
                if (type == typeof(FlashContent) || type == typeof(MixerContent))
                    continue;

                var control = new ContentManager.UI.Contents.ContentDefaultsControl();
                var content = _databaseSettings.GetDefault(type);

                // With no stored default, the editor is built from the type alone. Otherwise it is
                // loaded from the saved default content object.
                if (content == null)
                {
                    control.LoadContent(type, _context, _visibleContents, _imageList);
                }
                else
                {
                    control.LoadContent(content, _context, _visibleContents, _imageList);
                }

                flowLayoutPanel.Controls.Add(control);
            }

            flowLayoutPanel.ResumeLayout();
        }

        public void Write()
        {
            // The cast requires every child of the panel to be a ContentDefaultsControl, which
            // holds while only Read adds children. Any other control would throw
            // InvalidCastException.
            foreach (Contents.ContentDefaultsControl control in flowLayoutPanel.Controls)
            {
                _databaseSettings.SetDefault(control.ContentType, control.Content);
            }
        }
    }
}
