using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// Base of the property pages built in code for an entity with a required name: the name row comes
    /// first and gives the caption and the validity; subclasses add their rows to <see cref="Table"/>
    /// and then fit the height to it.
    /// </summary>
    public abstract class NamedEntityPropertiesControl : EntityPropertiesControl
    {
        readonly TextBox _nameTextBox = new TextBox { MaxLength = 128 };
        protected readonly TableLayoutPanel Table;

        protected NamedEntityPropertiesControl()
        {
            Table = AddTable();
            AddRow(Table, "&Name*:", _nameTextBox).TextChanged += (s, e) => RaiseStateChanged();
            Width = 400;
        }

        public override string Caption => string.IsNullOrEmpty(_nameTextBox.Text) ? "Properties" : _nameTextBox.Text + " Properties";

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid => _nameTextBox.Text.Trim().Length > 0;

        public override void FocusFirstControl()
        {
            _nameTextBox.Focus();
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _nameTextBox.Text = ((ILevel)value).Name;
            RaiseStateChanged();
        }

        public override void Write(object value)
        {
            base.Write(value);
            // Trimmed, as the validity check counts a name of spaces as empty.
            ((ILevel)value).Name = _nameTextBox.Text.Trim();
        }
    }
}
