using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>Shows what was read from a video's file: its frame size and running time (nothing when unknown).</summary>
    public class VideoMetadataPropertiesControl : EntityPropertiesControl
    {
        readonly Label _sizeLabel = new Label { Text = "Video size:", AutoSize = true, Location = new Point(0, 5) };
        readonly TextBox _sizeTextBox = new TextBox { ReadOnly = true, Location = new Point(110, 2), Width = 268 };
        readonly Label _durationLabel = new Label { Text = "Running time:", AutoSize = true, Location = new Point(0, 32) };
        readonly TextBox _durationTextBox = new TextBox { ReadOnly = true, Location = new Point(110, 29), Width = 268 };

        public VideoMetadataPropertiesControl()
        {
            Size = new Size(382, 54);
            Controls.AddRange(new Control[] { _sizeLabel, _sizeTextBox, _durationLabel, _durationTextBox });
        }

        public override string Caption => "Metadata";

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var metadata = ((VideoContent)value).Metadata;
            _sizeTextBox.Text = metadata != null ? metadata.Width + " x " + metadata.Height : string.Empty;
            _durationTextBox.Text = metadata != null ? metadata.Duration.ToString() : string.Empty;
        }
    }
}
