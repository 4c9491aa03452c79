/*
 * Lets the user pick a computer name by first choosing a domain and, optionally, a set of computer
 * types, then choosing from the computers found there. On load, a BackgroundWorker fetches the
 * domain list into the combo box. Selecting a domain runs CheckSelectedDomain, which either shows
 * that domain's cached names or starts a second worker to enumerate it. Results are cached per
 * domain in _listsByDomain, and the cache is cleared whenever a computer-type box changes, so
 * domains are searched again with the new types. While a search runs or finds nothing, each list
 * shows a disabled placeholder message, and OK stays disabled until a real computer is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Channels
{
    public class ComputerPickerDialog : Form
    {
        /// <summary>
        /// Defaults to false, so SelectedComputerTypes uses only the Workstations tag until
        /// ShowComputerTypes is set to true.
        /// </summary>
        private bool _showComputerTypes = false;
        /// <summary>
        /// Non-null only while the domain search runs; StartDomainListWorker checks it so a second
        /// search is not started, and the completion handler resets it to null.
        /// </summary>
        protected BackgroundWorker _domainListWorker;

        /// <summary>
        /// Each key is a domain name. The value is the BackgroundWorker while a search for that
        /// domain runs, or its List&lt;string&gt; of computer names once the search finishes. A
        /// missing key means the domain has not been searched yet for the current computer types.
        /// </summary>
        protected readonly Hashtable _listsByDomain = new Hashtable();

        public ComputerPickerDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A disabled list holds only a placeholder message, so OK needs an enabled, non-empty list
        /// with a selection.
        /// </summary>
        private void CheckOkButton()
        {
            okButton.Enabled = lbComputers.Enabled && lbComputers.Items.Count > 0 && lbComputers.SelectedIndex >= 0;
        }

        private void lbComputers_SelectedValueChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }

        #region "Domain and Computer Selection"

        /// <summary>
        /// Parses each checked box's Tag as hexadecimal and adds the values; with Workstations "1"
        /// and Domain Controllers "8" checked, the result is 0x9. The shown tags are distinct
        /// single bits, so adding them gives the same result as OR-ing. The SQL Servers box is
        /// skipped. When the type group is hidden, only the Workstations tag is used, giving 1.
        /// </summary>
        private uint SelectedComputerTypes
        {
            get
            {
                uint result;

                if (ShowComputerTypes)
                {
                    result = 0;

                    // Every control in the group is cast to CheckBox, so the group must contain
                    // only check boxes.
                    foreach (CheckBox cb in computerTypesGroupBox.Controls)
                    {
                        if (cb.Checked && !(cb == checkBoxSqlServers))
                        {
                            result += uint.Parse((string)cb.Tag, System.Globalization.NumberStyles.HexNumber);
                        }
                    }
                }
                else
                {
                    result = uint.Parse((string)this.checkBoxWorkstations.Tag, System.Globalization.NumberStyles.HexNumber);
                }

                return result;
            }
        }

        /// <summary>
        /// Detaches the selection handler while the placeholder is shown, so selecting the message
        /// line never reaches CheckOkButton; ClearComputerListMessage reattaches it.
        /// </summary>
        protected void SetComputerListMessage(string value)
        {
            lbComputers.SelectedValueChanged -= lbComputers_SelectedValueChanged;
            lbComputers.Enabled = false;
            lbComputers.Items.Clear();
            lbComputers.Items.Add(value);
        }

        protected void ClearComputerListMessage()
        {
            lbComputers.SelectedValueChanged += lbComputers_SelectedValueChanged;
            lbComputers.Items.Clear();
            lbComputers.Enabled = true;
        }

        /// <summary>
        /// The handler is detached before the message line is selected, so selecting the
        /// placeholder does not start a computer search for it.
        /// </summary>
        protected void SetDomainListMessage(string value)
        {
            cbDomainList.SelectedValueChanged -= cbDomainList_SelectedValueChanged;
            cbDomainList.Enabled = false;
            cbDomainList.Items.Clear();
            cbDomainList.Items.Add(value);
            cbDomainList.SelectedIndex = 0;
        }

        protected void ClearDomainListMessage()
        {
            // Reattached before the domains are added, so the later selection of the first domain
            // triggers CheckSelectedDomain.
            cbDomainList.SelectedValueChanged += cbDomainList_SelectedValueChanged;
            cbDomainList.Items.Clear();
            cbDomainList.Enabled = true;
        }

        protected struct ComputerListWorkerArgs
        {
            public string DomainName;
            public uint ComputerTypes;
        }

        private void StartComputerListWorker(string domainName, uint computerTypes)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ComputerListWorker_DoWork;
            worker.RunWorkerCompleted += ComputerListWorker_RunWorkerCompleted;

            ComputerListWorkerArgs args;
            args.DomainName = domainName;
            args.ComputerTypes = computerTypes;

            // Storing the worker before it starts marks the domain as being searched, and lets the
            // completion handler tell whether its result is still current.
            _listsByDomain[args.DomainName] = worker;

            worker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Runs on a thread-pool thread and touches no controls; the enumerator is handed back
        /// through e.Result and read on the UI thread.
        /// </summary>
        protected virtual void ComputerListWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ComputerListWorkerArgs args = (ComputerListWorkerArgs)(e.Argument);
            e.Result = new CompEnum(args.ComputerTypes, args.DomainName);
        }

        protected virtual void ComputerListWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Results that arrive after the form is disposed or has lost its window handle are
            // dropped.
            if (e.Cancelled || Disposing || !IsHandleCreated)
            {
                return;
            }

            CompEnum enumerator = (CompEnum)(e.Result);

            // A search started for earlier computer types is no longer the stored entry.
            if (_listsByDomain[enumerator.DomainName] != sender)
            {
                enumerator.Dispose();
                return;
            }

            List<string> computerNames = new List<string>();

            // On an enumeration error an empty list is cached, so the domain shows the "No
            // computers were found" message instead of being searched again.
            if (enumerator.LastError.Length == 0)
            {
                foreach (CompEnum.NetworkComputers computer in enumerator)
                {
                    computerNames.Add(computer.Name);
                }
            }

            _listsByDomain[enumerator.DomainName] = computerNames;

            // The display is refreshed only if the user is still viewing this domain; other
            // domains keep their cached list until they are selected.
            if (enumerator.DomainName == SelectedDomainName)
            {
                CheckSelectedDomain();
            }

            enumerator.Dispose();
        }

        private void StartDomainListWorker()
        {
            if (_domainListWorker == null)
            {
                SetDomainListMessage("Searching for network domains...");

                _domainListWorker = new BackgroundWorker();
                _domainListWorker.DoWork += DomainListWorker_DoWork;
                _domainListWorker.RunWorkerCompleted += DomainListWorker_RunWorkerCompleted;
                _domainListWorker.RunWorkerAsync();
            }
        }

        protected virtual void DomainListWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // No domain is given; the completion handler treats each returned Name as a domain
            // name.
            e.Result = new CompEnum(0x80000000, null);
        }

        protected virtual void DomainListWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || Disposing || !IsHandleCreated)
            {
                return;
            }

            CompEnum o = (CompEnum)(e.Result);

            cbDomainList.BeginUpdate();

            try
            {
                cbDomainList.Items.Clear();

                // The user's own domain is appended when missing, so it can be chosen even if the
                // search did not return it.
                if (o.Length > 0)
                {
                    ClearDomainListMessage();

                    foreach (CompEnum.NetworkComputers computer in o)
                    {
                        cbDomainList.Items.Add(computer.Name);
                    }

                    if (!cbDomainList.Items.Contains(DefaultDomainName))
                    {
                        cbDomainList.Items.Add(DefaultDomainName);
                    }

                    cbDomainList.Enabled = true;
                }
                else
                {
                    SetDomainListMessage("No domains found.");
                }
            }
            finally
            {
                cbDomainList.EndUpdate();
            }

            o.Dispose();

            // Selecting the first item raises SelectedValueChanged, which starts the computer
            // search for that domain. After "No domains found." the box stays disabled and no item
            // is selected.
            if (cbDomainList.Enabled && cbDomainList.Items.Count > 0)
            {
                cbDomainList.SelectedIndex = 0;
            }

            // Released once finished; OnFormClosed disposes it if the form closes while it still
            // runs.
            _domainListWorker.Dispose();
            _domainListWorker = null;
        }

        /// <summary>
        /// An empty list shows a disabled message naming the domain instead of names.
        /// </summary>
        protected void PopulateComputerList(List<string> computerNames)
        {
            lbComputers.BeginUpdate();

            try
            {
                lbComputers.Items.Clear();

                if (computerNames.Count > 0)
                {
                    ClearComputerListMessage();

                    foreach (string computerName in computerNames)
                    {
                        lbComputers.Items.Add(computerName);
                    }

                    lbComputers.Sorted = true;
                    lbComputers.Enabled = true;
                }
                else
                {
                    SetComputerListMessage("No computers were found in " + SelectedDomainName + ".");
                }
            }
            finally
            {
                lbComputers.EndUpdate();
            }
        }

        /// <summary>
        /// A missing entry starts a search, a running worker keeps the searching message, and a
        /// finished list is shown. Example: selecting a new domain stores a worker and shows the
        /// message; when the worker completes, its handler stores the names and calls this again,
        /// which now fills the list.
        /// </summary>
        protected virtual void CheckSelectedDomain()
        {
            if (string.IsNullOrEmpty(SelectedDomainName))
            {
                return;
            }

            object value = _listsByDomain[SelectedDomainName];

            if ((value == null) || value is BackgroundWorker)
            {
                SetComputerListMessage("Searching for computers in " + SelectedDomainName + "...");

                if (value == null)
                {
                    // A zero mask, with no counted type box checked, starts no search.
                    if (SelectedComputerTypes != 0)
                    {
                        StartComputerListWorker(SelectedDomainName, SelectedComputerTypes);
                    }
                }
            }
            else
            {
                if (value is List<string> computerNames)
                {
                    PopulateComputerList(computerNames);
                }
            }

            CheckOkButton();
        }

        protected string DefaultDomainName
        {
            get
            {
                return Environment.UserDomainName;
            }
        }

        /// <summary>
        /// Falls back to the user's domain when the combo box is hidden or disabled by a
        /// placeholder; can be null when the box is enabled with nothing selected.
        /// </summary>
        public string SelectedDomainName
        {
            get
            {
                if (ShowDomainList && cbDomainList.Enabled)
                {
                    return cbDomainList.SelectedItem as string;
                }
                else
                {
                    return DefaultDomainName;
                }
            }
        }

        public string SelectedComputerName
        {
            get
            {
                // The disabled list holds a placeholder, so its text is never returned as a
                // computer name.
                if (!lbComputers.Enabled)
                {
                    return null;
                }

                return lbComputers.SelectedItem as string;
            }
        }

        private void ComputerTypeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Every cached list and running worker is dropped; results from those workers then
            // fail the sender check and are discarded.
            _listsByDomain.Clear();
            CheckSelectedDomain();
        }

        private void cbDomainList_SelectedValueChanged(object sender, EventArgs e)
        {
            CheckSelectedDomain();
        }

        #endregion

        #region SQL Server Discovery

        private bool CanUseSqlDmo
        {
            get
            {
                return false;
            }
        }

        private IList<string> SqlServersUsingSqlDmo
        {
            get
            {
                return new List<string>();
            }
        }

        #endregion
        #region Server Show Boxes

        public bool ShowDomainList
        {
            get
            {
                return _showDomainList;
            }

            // Setting this lays out the group boxes again and may start the domain search.
            set
            {
                _showDomainList = value;
                CheckShowDomainList();
            }
        }

        public bool ShowComputerTypes
        {
            get
            {
                return _showComputerTypes;
            }

            set
            {
                _showComputerTypes = value;
                CheckShowComputerTypes();
            }
        }

        private bool _showDomainList = true;

        private void CheckShowDomainListVisibility()
        {
            domainGroupBox.Visible = ShowDomainList;
            CheckGroupBoxPositions();
        }

        private void CheckShowDomainList()
        {
            CheckShowDomainListVisibility();

            if (ShowDomainList && cbDomainList.Items.Count == 0)
            {
                StartDomainListWorker();
            }
        }

        private void CheckShowComputerTypesVisibility()
        {
            computerTypesGroupBox.Visible = ShowComputerTypes;
            CheckGroupBoxPositions();
        }

        private void CheckShowComputerTypes()
        {
            CheckShowComputerTypesVisibility();
        }

        /// <summary>
        /// Stacks the group boxes 6 pixels apart and fills the space above OK. With both groups
        /// visible: the domain box spans 12 to 66, so the types box moves to 72 and ends at 181;
        /// the computers box then starts at 187 with height 286 - 6 - 187 = 93. A hidden group's
        /// successor moves up to the hidden group's Top.
        /// </summary>
        private void CheckGroupBoxPositions()
        {
            computerTypesGroupBox.Top = domainGroupBox.Visible ? domainGroupBox.Bottom + 6 : domainGroupBox.Top;
            computersGroupBox.Top = computerTypesGroupBox.Visible ? computerTypesGroupBox.Bottom + 6 : computerTypesGroupBox.Top;
            computersGroupBox.Height = okButton.Top - 6 - computersGroupBox.Top;
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            CheckShowDomainList();
            CheckShowComputerTypes();

            // With the domain list hidden, no combo selection event will fire, so the default
            // domain's search is started directly.
            if (!ShowDomainList)
            {
                CheckSelectedDomain();
            }

            CheckOkButton();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // Workers still running are disposed here; their completion handlers return early
            // because the handle is gone or the form is disposing.
            if (_domainListWorker != null)
            {
                _domainListWorker.Dispose();
                _domainListWorker = null;
            }

            foreach (object value in _listsByDomain.Values)
            {
                if (value is BackgroundWorker bgw)
                {
                    bgw.Dispose();
                }
            }
        }

        #region Windows Forms Designer generated code

        /// <summary>
        /// Disposes the designer components container, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.ListBox lbComputers;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox computerTypesGroupBox;
        private System.Windows.Forms.CheckBox checkBoxWorkstations;
        private System.Windows.Forms.CheckBox checkBoxSqlServers;
        private System.Windows.Forms.CheckBox checkBoxDomainControllers;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.CheckBox checkBox3;
        private System.Windows.Forms.CheckBox checkBox4;
        private System.Windows.Forms.GroupBox computersGroupBox;
        private System.Windows.Forms.ComboBox cbDomainList;
        private System.Windows.Forms.GroupBox domainGroupBox;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbComputers = new System.Windows.Forms.ListBox();
            this.okButton = new System.Windows.Forms.Button();
            this.computerTypesGroupBox = new System.Windows.Forms.GroupBox();
            this.checkBox4 = new System.Windows.Forms.CheckBox();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBoxDomainControllers = new System.Windows.Forms.CheckBox();
            this.checkBoxSqlServers = new System.Windows.Forms.CheckBox();
            this.checkBoxWorkstations = new System.Windows.Forms.CheckBox();
            this.computersGroupBox = new System.Windows.Forms.GroupBox();
            this.cbDomainList = new System.Windows.Forms.ComboBox();
            this.domainGroupBox = new System.Windows.Forms.GroupBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.computerTypesGroupBox.SuspendLayout();
            this.computersGroupBox.SuspendLayout();
            this.domainGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbComputers
            // 
            this.lbComputers.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lbComputers.Location = new System.Drawing.Point(6, 24);
            this.lbComputers.Name = "lbComputers";
            this.lbComputers.Size = new System.Drawing.Size(244, 56);
            this.lbComputers.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(114, 286);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            // 
            // computerTypesGroupBox
            // 
            this.computerTypesGroupBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.computerTypesGroupBox.Controls.Add(this.checkBox4);
            this.computerTypesGroupBox.Controls.Add(this.checkBox3);
            this.computerTypesGroupBox.Controls.Add(this.checkBox2);
            this.computerTypesGroupBox.Controls.Add(this.checkBox1);
            this.computerTypesGroupBox.Controls.Add(this.checkBoxDomainControllers);
            this.computerTypesGroupBox.Controls.Add(this.checkBoxSqlServers);
            this.computerTypesGroupBox.Controls.Add(this.checkBoxWorkstations);
            this.computerTypesGroupBox.Location = new System.Drawing.Point(12, 72);
            this.computerTypesGroupBox.Name = "computerTypesGroupBox";
            this.computerTypesGroupBox.Size = new System.Drawing.Size(258, 109);
            this.computerTypesGroupBox.TabIndex = 1;
            this.computerTypesGroupBox.TabStop = false;
            this.computerTypesGroupBox.Text = "Computer Types";
            // 
            // checkBox4
            // 
            this.checkBox4.Location = new System.Drawing.Point(144, 62);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new System.Drawing.Size(96, 16);
            this.checkBox4.TabIndex = 7;
            this.checkBox4.Tag = "400";
            this.checkBox4.Text = "Dialin Servers";
            this.checkBox4.CheckedChanged += new System.EventHandler(this.ComputerTypeCheckBox_CheckedChanged);
            // 
            // checkBox3
            // 
            this.checkBox3.Location = new System.Drawing.Point(6, 84);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(120, 16);
            this.checkBox3.TabIndex = 6;
            this.checkBox3.Tag = "2000000";
            this.checkBox3.Text = "Terminal Servers";
            this.checkBox3.CheckedChanged += new System.EventHandler(this.ComputerTypeCheckBox_CheckedChanged);
            // 
            // checkBox2
            // 
            this.checkBox2.Location = new System.Drawing.Point(144, 40);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(96, 16);
            this.checkBox2.TabIndex = 5;
            this.checkBox2.Tag = "200";
            this.checkBox2.Text = "Print Servers";
            this.checkBox2.CheckedChanged += new System.EventHandler(this.ComputerTypeCheckBox_CheckedChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.Location = new System.Drawing.Point(144, 18);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(96, 16);
            this.checkBox1.TabIndex = 4;
            this.checkBox1.Tag = "20";
            this.checkBox1.Text = "Time Servers";
            this.checkBox1.CheckedChanged += new System.EventHandler(this.ComputerTypeCheckBox_CheckedChanged);
            // 
            // checkBoxDomainControllers
            // 
            this.checkBoxDomainControllers.Location = new System.Drawing.Point(6, 62);
            this.checkBoxDomainControllers.Name = "checkBoxDomainControllers";
            this.checkBoxDomainControllers.Size = new System.Drawing.Size(120, 16);
            this.checkBoxDomainControllers.TabIndex = 3;
            this.checkBoxDomainControllers.Tag = "8";
            this.checkBoxDomainControllers.Text = "Domain Controllers";
            this.checkBoxDomainControllers.CheckedChanged += new System.EventHandler(this.ComputerTypeCheckBox_CheckedChanged);
            // 
            // checkBoxSqlServers
            // 
            this.checkBoxSqlServers.Location = new System.Drawing.Point(6, 40);
            this.checkBoxSqlServers.Name = "checkBoxSqlServers";
            this.checkBoxSqlServers.Size = new System.Drawing.Size(96, 16);
            this.checkBoxSqlServers.TabIndex = 2;
            this.checkBoxSqlServers.Tag = "4";
            this.checkBoxSqlServers.Text = "SQL Servers";
            this.checkBoxSqlServers.CheckedChanged += new System.EventHandler(this.ComputerTypeCheckBox_CheckedChanged);
            // 
            // checkBoxWorkstations
            // 
            this.checkBoxWorkstations.Location = new System.Drawing.Point(6, 18);
            this.checkBoxWorkstations.Name = "checkBoxWorkstations";
            this.checkBoxWorkstations.Size = new System.Drawing.Size(96, 16);
            this.checkBoxWorkstations.TabIndex = 0;
            this.checkBoxWorkstations.Tag = "1";
            this.checkBoxWorkstations.Text = "Workstations";
            this.checkBoxWorkstations.CheckedChanged += new System.EventHandler(this.ComputerTypeCheckBox_CheckedChanged);
            // 
            // computersGroupBox
            // 
            this.computersGroupBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.computersGroupBox.Controls.Add(this.lbComputers);
            this.computersGroupBox.Location = new System.Drawing.Point(13, 187);
            this.computersGroupBox.Name = "computersGroupBox";
            this.computersGroupBox.Size = new System.Drawing.Size(257, 93);
            this.computersGroupBox.TabIndex = 2;
            this.computersGroupBox.TabStop = false;
            this.computersGroupBox.Text = "Computers";
            // 
            // cbDomainList
            // 
            this.cbDomainList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cbDomainList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDomainList.ItemHeight = 13;
            this.cbDomainList.Location = new System.Drawing.Point(6, 19);
            this.cbDomainList.Name = "cbDomainList";
            this.cbDomainList.Size = new System.Drawing.Size(246, 21);
            this.cbDomainList.TabIndex = 0;
            // 
            // domainGroupBox
            // 
            this.domainGroupBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.domainGroupBox.Controls.Add(this.cbDomainList);
            this.domainGroupBox.Location = new System.Drawing.Point(12, 12);
            this.domainGroupBox.Name = "domainGroupBox";
            this.domainGroupBox.Size = new System.Drawing.Size(258, 54);
            this.domainGroupBox.TabIndex = 0;
            this.domainGroupBox.TabStop = false;
            this.domainGroupBox.Text = "Domain";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(195, 286);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            // 
            // ComputerPickerDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(282, 320);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.domainGroupBox);
            this.Controls.Add(this.computersGroupBox);
            this.Controls.Add(this.computerTypesGroupBox);
            this.Controls.Add(this.okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ComputerPickerDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Computer";
            this.computerTypesGroupBox.ResumeLayout(false);
            this.computersGroupBox.ResumeLayout(false);
            this.domainGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
