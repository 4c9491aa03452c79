/*
 * Edits an IZipCode's zip code and variable name in two text boxes, copying the values in with
 * Read and back with Write, and reporting each text change through RaiseStateChanged.
 */
using System;
using System.Windows.Forms;

using ContentManager.Services;
using ContentManager.DataModel;

namespace ContentManager.UI
{
    public partial class ZipCodePropertiesControl : EntityPropertiesControl
    {
        public ZipCodePropertiesControl()
        {
            InitializeComponent();
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            IZipCode zipCode = (IZipCode)value;
            // Setting Text fires TextChanged, so loading the values also raises state changed.
            zipCodeTextBox.Text = zipCode.ZipCode;
            zipCodeVariableNameTextBox.Text = zipCode.ZipCodeVariableName;
        }

        public override void Write(object value)
        {
            IZipCode zipCode = (IZipCode)value;
            zipCode.ZipCode = zipCodeTextBox.Text;
            zipCode.ZipCodeVariableName = zipCodeVariableNameTextBox.Text;
        }

        private void zipCodeTextBox_TextChanged(object sender, EventArgs e) {
            RaiseStateChanged();
        }

        private void zipCodeVariableNameTextBox_TextChanged(object sender, EventArgs e) {
            RaiseStateChanged();
        }

        public override bool IsValid {
            // Valid for default content or when either box has text; both boxes empty on
            // non-default content is invalid.
            get { return IsDefaultContent || !string.IsNullOrEmpty(zipCodeTextBox.Text) || !string.IsNullOrEmpty(zipCodeVariableNameTextBox.Text); }
        }
    }
}
