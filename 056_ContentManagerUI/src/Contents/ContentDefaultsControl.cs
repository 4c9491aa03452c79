using System.Drawing;
using System.Windows.Forms;

using ContentManager.DataModel;

using ZalvaTro.Download.Context;

namespace ContentManager.UI.Contents
{
    /// <summary>
    /// Edits the default item of one content type (the template new items of that type are made
    /// from): the type's media name over a property grid on a copy of the stored default, or on a
    /// fresh item when the type has none yet.
    /// </summary>
    public class ContentDefaultsControl : UserControl
    {
        private readonly GroupBox _groupBox = new GroupBox { Dock = DockStyle.Fill };
        private readonly PropertyGrid _propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };

        public ContentDefaultsControl()
        {
            Size = new Size(520, 260);
            _groupBox.Controls.Add(_propertyGrid);
            Controls.Add(_groupBox);
        }

        public Type ContentType { get; private set; }

        public Content Content { get; private set; }

        public void LoadContent(Type type, IPlayerContext context, IEnumerable<Guid> visibleContents, ImageList imageList)
        {
            Load(type, (Content)Activator.CreateInstance(type));
        }

        public void LoadContent(Content content, IPlayerContext context, IEnumerable<Guid> visibleContents, ImageList imageList)
        {
            Load(content.GetType(), BaseLevel.CopyLevel<Content>(content));
        }

        private void Load(Type type, Content content)
        {
            ContentType = type;
            Content = content;
            _groupBox.Text = ContentDescriptor.MediaType(type);
            _propertyGrid.SelectedObject = content;
        }
    }
}
