using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// A cloud app's (or a player marked as one) name (required) and description; a CloudApp also
    /// shows its version and its notes.
    /// </summary>
    public class CloudAppPropertiesControl : NamedEntityPropertiesControl
    {
        readonly TextBox _descriptionTextBox = new TextBox { MaxLength = 1024 };
        readonly TextBox _versionTextBox = new TextBox { ReadOnly = true };
        readonly TextBox _notesTextBox = new TextBox { Multiline = true, Height = 60, ScrollBars = ScrollBars.Vertical };

        public CloudAppPropertiesControl()
        {
            AddRow(Table, "&Description:", _descriptionTextBox);
            AddRow(Table, "Version:", _versionTextBox);
            AddRow(Table, "N&otes:", _notesTextBox);
            FitHeight(Table);
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _descriptionTextBox.Text = ((Machine)value).Description;
            var cloudApp = value as CloudApp;
            _versionTextBox.Text = cloudApp?.Version;
            _notesTextBox.Text = cloudApp?.Notes;
            _notesTextBox.Enabled = cloudApp != null;
        }

        public override void Write(object value)
        {
            base.Write(value);
            ((Machine)value).Description = _descriptionTextBox.Text;
            if (value is CloudApp cloudApp)
            {
                cloudApp.Notes = _notesTextBox.Text;
            }
        }
    }
}
