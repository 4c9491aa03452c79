using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>Shows what was read from an image's file: its size in pixels (nothing when unknown).</summary>
    public class ImageMetadataPropertiesControl : EntityPropertiesControl
    {
        readonly Label _sizeLabel = new Label { Text = "Image size:", AutoSize = true, Location = new Point(0, 5) };
        readonly TextBox _sizeTextBox = new TextBox { ReadOnly = true, Location = new Point(110, 2), Width = 268 };

        public ImageMetadataPropertiesControl()
        {
            Size = new Size(382, 27);
            Controls.Add(_sizeLabel);
            Controls.Add(_sizeTextBox);
        }

        public override string Caption => "Metadata";

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var metadata = ((ImageContent)value).Metadata;
            _sizeTextBox.Text = metadata != null ? metadata.Width + " x " + metadata.Height : string.Empty;
        }
    }
}
