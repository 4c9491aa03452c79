using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// A category's name (required) and description.
    /// </summary>
    public class CategoryPropertiesControl : NamedEntityPropertiesControl
    {
        readonly TextBox _descriptionTextBox = new TextBox { MaxLength = 1024 };

        public CategoryPropertiesControl()
        {
            AddRow(Table, "&Description:", _descriptionTextBox);
            FitHeight(Table);
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _descriptionTextBox.Text = ((CategoryBase)value).Description;
        }

        public override void Write(object value)
        {
            base.Write(value);
            ((CategoryBase)value).Description = _descriptionTextBox.Text;
        }
    }
}
