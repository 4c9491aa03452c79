using ADODB;
using ContentManager.DataModel; 
using System; 
using System.Windows.Forms;
using ContentManager.UI.Forms;

namespace ContentManager.UI.DataFormats
{
    /// <summary>
    /// This dialog displays/edits the database connection string and the SQL
    /// query to select data from the database.
    /// </summary>
    public partial class SqlDataFormatPropertiesDialog : Form
    {
        /// <summary>
        /// Holds the real connection string. The text box shows a display or masked form, and the
        /// user's edits of that form are made in this value at the same place.
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// The text the box showed for _connectionString while editable: the masked text at Edit,
        /// then each typed change. Each change is made in _connectionString at the same place.
        /// </summary>
        private string _shownConnectionString;

        public SqlDataFormatPropertiesDialog()
        {
            InitializeComponent();
            this.CheckControls();
        }

        private void CheckControls()
        {
            // OK needs both a connection and SQL text. Whitespace counts as text.
            this.okButton.Enabled = !string.IsNullOrEmpty(this.connectionStringTextBox.Text) &&
                !string.IsNullOrEmpty(this.commandTextTextBox.Text);
        }

        public string ConnectionString
        {
            get { return this._connectionString; }
            set 
            { 
                this._connectionString = value;
                // Only in read-only mode is the box rewritten with the display form. In editable
                // mode the box text is the source and is left alone.
                if (this.connectionStringTextBox.ReadOnly)
                {
                    this.connectionStringTextBox.Text = ZALVATRO.CmCpWebShared.ConnectionInfo.DatabaseDisplayConnectionString(value);
                }
            }
        }

        public string CommandText
        {
            get { return this.commandTextTextBox.Text; }
            set { this.commandTextTextBox.Text = value; }
        }

        private void ConnectionButton_Click(object sender, EventArgs e)
        {
            MSDASC.DataLinks dataLinks = new MSDASC.DataLinksClass();
            _Connection newConnection = null;
            // With no current string a new connection is prompted for. Otherwise the prompt edits
            // a connection preloaded with the current string. If the prompt yields no connection,
            // the current value is kept.
            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                newConnection = (_Connection)dataLinks.PromptNew();
            }
            else
            {
                object connObj = new ConnectionClass();
                ((_Connection)connObj).ConnectionString = this.ConnectionString;

                if (dataLinks.PromptEdit(ref connObj))
                {
                    newConnection = (_Connection)connObj;
                }
            }

            if (newConnection != null)
            {
                // ReadOnly is set before ConnectionString, so the setter refreshes the box with
                // the display form.
                this.connectionStringTextBox.ReadOnly = true;
                this.ConnectionString = newConnection.ConnectionString;
            }
        }

        private void CommandTextBox_TextChanged(object sender, EventArgs e)
        {
            this.CheckControls();
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            if (this.connectionStringTextBox.ReadOnly)
            {
                this.connectionStringTextBox.ReadOnly = false;
                // The handler is detached while the masked text is shown. Otherwise the masked
                // string would be copied back into ConnectionString.
                this.connectionStringTextBox.TextChanged -= new EventHandler(this.ConnectionStringTextBox_TextChanged);
                string maskedConnectionString = Utilities.ConnectionUtil.MaskCredentials(this.ConnectionString);
                this.connectionStringTextBox.Text = maskedConnectionString;
                this._shownConnectionString = maskedConnectionString;
                this.connectionStringTextBox.TextChanged += new EventHandler(this.ConnectionStringTextBox_TextChanged);
            }
            this.connectionStringTextBox.Focus();
            this.CheckControls();
        }

        private void ConnectionStringTextBox_TextChanged(object sender, EventArgs e)
        {
            // Only typed text in editable mode updates ConnectionString. Read-only updates come
            // through the setter.
            if (!this.connectionStringTextBox.ReadOnly)
            {
                this.ConnectionString = ContentManager.UI.Forms.Utilities.ConnectionUtil.ApplyMaskedEdit(this.ConnectionString, this._shownConnectionString, this.connectionStringTextBox.Text);
                this._shownConnectionString = this.connectionStringTextBox.Text;
            }
            this.CheckControls();
        }

        void CommandTextTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            UiUtil.TextBoxSelectAllText(sender as TextBox, e);
        }
    }
}
