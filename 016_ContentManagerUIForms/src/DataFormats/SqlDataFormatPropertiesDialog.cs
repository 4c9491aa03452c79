/*
 * A dialog that collects a database connection string and SQL command text, enabling OK only when
 * both boxes are non-empty. The connection is normally chosen through the Data Links prompt and
 * shown read-only in its display form. The edit button makes the box editable and shows the string
 * with its credentials masked. Each typed change is then merged back into the real string through
 * ConnectionUtil.ApplyMaskedEdit. ConnectionString returns that real string, not the box text.
 */
using ContentManager.UI.Forms.Utilities;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ADODB;

using MSDASC;

namespace ContentManager.UI.Forms.DataFormats
{
    public partial class SqlDataFormatPropertiesDialog : Form
    {
        String _connectionString;

        /// <summary>
        /// The text the box showed for _connectionString while editable: the masked text at Edit,
        /// then each typed change. Each change is made in _connectionString at the same place.
        /// </summary>
        String _shownConnectionString;

        public SqlDataFormatPropertiesDialog()
        {
            InitializeComponent();
            CheckControls();
        }

        private void CheckControls()
        {
            okButton.Enabled = (!String.IsNullOrEmpty(connectionStringTextBox.Text) && !String.IsNullOrEmpty(commandTextTextBox.Text));
        }

        public String ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                _connectionString = value;
                // While the box is editable it already shows the masked text being typed, so it is
                // left alone. Setting Text here would refire TextChanged from inside its own
                // handler.
                if (connectionStringTextBox.ReadOnly)
                {
                    connectionStringTextBox.Text = ZALVATRO.CmCpWebShared.ConnectionInfo.DatabaseDisplayConnectionString(value);
                }
            }
        }

        public String CommandText
        {
            get
            {
                return commandTextTextBox.Text;
            }
            set
            {
                commandTextTextBox.Text = value;
            }
        }

        void ConnectionButton_Click(object sender, EventArgs e)
        {
            MSDASC.DataLinks dataLinks = new DataLinksClass();

            ADODB._Connection connection = null;

            // With no string yet, the prompt starts blank. Otherwise an ADO connection carrying
            // the current string is passed, so the prompt opens on the existing settings.
            if (String.IsNullOrEmpty(ConnectionString))
            {
                connection = (ADODB._Connection)dataLinks.PromptNew();
            }
            else
            {
                ADODB._Connection conn = new ADODB.ConnectionClass();
                conn.ConnectionString = ConnectionString;

                object o = conn;
                // A false return means the prompt was cancelled, which leaves connection null and
                // the current string unchanged.
                if (dataLinks.PromptEdit(ref o))
                {
                    connection = (ADODB._Connection)o;
                }
            }

            if (connection != null)
            {
                // Returning to read-only before the assignment makes the setter refresh the box
                // with the display form.
                connectionStringTextBox.ReadOnly = true;
                ConnectionString = connection.ConnectionString;
            }
        }

        void CommandTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckControls();
        }

        void EditButton_Click(object sender, EventArgs e)
        {
            if (connectionStringTextBox.ReadOnly)
            {
                connectionStringTextBox.ReadOnly = false;
                // The handler is detached while the masked text is loaded, so the load is not
                // treated as a typed edit and merged into the real string.
                connectionStringTextBox.TextChanged -= ConnectionStringTextBox_TextChanged;

                String maskedConnectionString = ConnectionUtil.MaskCredentials(ConnectionString);
                connectionStringTextBox.Text = maskedConnectionString;
                _shownConnectionString = maskedConnectionString;

                connectionStringTextBox.TextChanged += ConnectionStringTextBox_TextChanged;
            }

            connectionStringTextBox.Focus();
            CheckControls();
        }

        void ConnectionStringTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!connectionStringTextBox.ReadOnly)
            {
                ConnectionString = ConnectionUtil.ApplyMaskedEdit(ConnectionString, _shownConnectionString, connectionStringTextBox.Text);
                _shownConnectionString = connectionStringTextBox.Text;
            }

            CheckControls();
        }

        void CommandTextTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            UiUtil.TextBoxSelectAllText(sender as TextBox, e);
        }
    }
}
