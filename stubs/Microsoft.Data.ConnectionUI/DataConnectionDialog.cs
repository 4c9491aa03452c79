// Stand-in for Microsoft's data connection dialog (Microsoft.Data.ConnectionUI, served by no registry): a plain
// WinForms dialog listing the data sources it is given and the chosen source's providers, with the connection
// string as text and a "save my selection" check box. Only the members 050's DataConnectionConfiguration calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Data.ConnectionUI
{
    /// <summary>A data provider (the ADO.NET provider a connection uses).</summary>
    public class DataProvider
    {
        public static readonly DataProvider SqlDataProvider =
            new DataProvider("System.Data.SqlClient", ".NET Framework Data Provider for SQL Server");

        public DataProvider(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public override string ToString() => DisplayName;
    }

    /// <summary>A data source (a kind of database) and the providers that reach it.</summary>
    public class DataSource
    {
        public static readonly DataSource SqlDataSource = WithProvider(
            new DataSource("MicrosoftSqlServer", "Microsoft SQL Server"), DataProvider.SqlDataProvider);

        public static readonly DataSource SqlFileDataSource = WithProvider(
            new DataSource("MicrosoftSqlServerFile", "Microsoft SQL Server Database File"), DataProvider.SqlDataProvider);

        public DataSource(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public ICollection<DataProvider> Providers { get; } = new List<DataProvider>();

        public override string ToString() => DisplayName;

        static DataSource WithProvider(DataSource source, DataProvider provider)
        {
            source.Providers.Add(provider);
            return source;
        }
    }

    /// <summary>Asks for a data source, a provider and the connection string.</summary>
    public class DataConnectionDialog : Form
    {
        readonly ComboBox _sourceBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly ComboBox _providerBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly TextBox _connectionStringBox = new TextBox();
        readonly CheckBox _saveSelectionBox = new CheckBox { Text = "Always use this selection", AutoSize = true };

        public DataConnectionDialog()
        {
            Text = "Connection Properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 190);

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 155) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 155) };
            AcceptButton = okButton;
            CancelButton = cancelButton;

            AddRow("Data source:", _sourceBox, 10);
            AddRow("Data provider:", _providerBox, 45);
            AddRow("Connection string:", _connectionStringBox, 80);
            _saveSelectionBox.Location = new Point(130, 115);
            Controls.AddRange(new Control[] { _saveSelectionBox, okButton, cancelButton });

            _sourceBox.SelectedIndexChanged += (s, e) => FillProviders();
        }

        void AddRow(string label, Control editor, int top)
        {
            Controls.Add(new Label { Text = label, Location = new Point(10, top + 3), AutoSize = true });
            editor.Location = new Point(130, top);
            editor.Width = 280;
            Controls.Add(editor);
        }

        /// <summary>The sources offered; filled by the caller before the dialog shows.</summary>
        public ICollection<DataSource> DataSources { get; } = new List<DataSource>();

        /// <summary>The source standing for "another kind of database".</summary>
        public DataSource UnspecifiedDataSource { get; } = new DataSource(string.Empty, "<other>");

        public DataSource SelectedDataSource { get; set; }

        public DataProvider SelectedDataProvider { get; set; }

        public string ConnectionString { get; set; } = string.Empty;

        /// <summary>Whether the user asked to keep the chosen source and provider.</summary>
        public bool SaveSelection
        {
            get => _saveSelectionBox.Checked;
            set => _saveSelectionBox.Checked = value;
        }

        void FillProviders()
        {
            _providerBox.Items.Clear();
            if (_sourceBox.SelectedItem is DataSource source)
            {
                foreach (var provider in source.Providers)
                    _providerBox.Items.Add(provider);
            }
            if (SelectedDataProvider != null && _providerBox.Items.Contains(SelectedDataProvider))
                _providerBox.SelectedItem = SelectedDataProvider;
            else if (_providerBox.Items.Count > 0)
                _providerBox.SelectedIndex = 0;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _sourceBox.Items.Clear();
            foreach (var source in DataSources)
                _sourceBox.Items.Add(source);
            if (SelectedDataSource != null && _sourceBox.Items.Contains(SelectedDataSource))
                _sourceBox.SelectedItem = SelectedDataSource;
            else if (_sourceBox.Items.Count > 0)
                _sourceBox.SelectedIndex = 0;
            FillProviders();
            _connectionStringBox.Text = ConnectionString ?? string.Empty;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                SelectedDataSource = _sourceBox.SelectedItem as DataSource;
                SelectedDataProvider = _providerBox.SelectedItem as DataProvider;
                ConnectionString = _connectionStringBox.Text;
            }
            base.OnFormClosing(e);
        }

        /// <summary>Shows the dialog modally over the owner.</summary>
        public static DialogResult Show(DataConnectionDialog dialog, IWin32Window owner)
        {
            if (dialog == null)
                throw new ArgumentNullException(nameof(dialog));
            return dialog.ShowDialog(owner);
        }
    }
}
