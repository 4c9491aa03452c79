/*
 * Shows audit entries in a modal list in one of four modes: the whole history, the history of one
 * level, one user's activity, or pending changes before a save. Each static Show method builds the
 * dialog, removes the column its mode does not use, sets LevelId and IsUserActivityMode, loads the
 * rows and calls ShowDialog. The history modes page through the data provider 25 entries at a time
 * through FetchPage, or load everything at once. PopulateAuditRows appends every loaded entry to
 * _loadedAuditEntries, which the CSV export reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels;
using ContentManager.Util;
using static Logging;
using System.Windows.Forms;

namespace ContentManager.UI.Saving
{
    public class HistoryDialog : Form
    {
        /// <summary>
        /// These keys become the column Names in the constructor. RemoveByKey and the Columns[name]
        /// lookups depend on them, because a column's position shifts once an earlier column is
        /// removed.
        /// </summary>
        private static string ItemColumnName = "ItemColumn";
        private static string DateColumnName = "DateColumn";
        private static string AuthorColumnName = "AuthorColumn";
        private static string CommentColumnName = "CommentColumn";

        private IContainer components;
        private Button _buttonNextPage;
        private Button _buttonAllPages;
        private Button _buttonOverwrite;
        private Button _buttonCancel;
        private ListView _itemsList;
        private ColumnHeader _itemColumn;
        private ColumnHeader _dateColumn;
        private ColumnHeader _authorColumn;
        private ColumnHeader _commentColumn;
        private Button _buttonExportToCsv;

        /// <summary>
        /// Entries behind the rows currently shown, kept in the same order. The CSV export reads
        /// from this list, not from the ListView.
        /// </summary>
        private List<AuditEntry> _loadedAuditEntries = new List<AuditEntry>();

        public HistoryDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Columns are named by position here, so this relies on the designer order Item, Date,
        /// Author, Comment. It must run before any Show method removes a column.
        /// </summary>
        private HistoryDialog(ImageList treeImages) : this()
        {
            ImageList = treeImages;

            this._itemsList.Columns[0].Name = ItemColumnName;
            this._itemsList.Columns[1].Name = DateColumnName;
            this._itemsList.Columns[2].Name = AuthorColumnName;
            this._itemsList.Columns[3].Name = CommentColumnName;
            for (int i = 0; i < this._itemsList.Columns.Count; i++)
            {
                this._itemsList.Columns[i].Width = -2; // - 2 means AutoSize based on column content
            }

            // Export stays disabled until PopulateAuditRows has added at least one entry.
            _buttonExportToCsv.Enabled = false;
        }

        private void CloseWithResult(DialogResult result)
        {
            this.DialogResult = result;
            this.Close();
        }

        private void NoClick(object sender, EventArgs e)
        {
            this.CloseWithResult(DialogResult.No);
        }

        private void YesClick(object sender, EventArgs e)
        {
            this.CloseWithResult(DialogResult.Yes);
        }

        private void ButtonOverwrite_Click(object sender, EventArgs e)
        {
            this.CloseWithResult(DialogResult.OK);
        }

        public static DialogResult ShowAllHistory(ImageList treeImages, IDataProviderService dataHelper)
        {
            using (HistoryDialog hd = new HistoryDialog(treeImages))
            {
                // A null ConnectionInfo gives an empty prefix, so the caption becomes " -
                // History".
                var caption = dataHelper.ConnectionInfo?.ToString() ?? string.Empty;
                caption += " - History";
                // LevelId is never set here, so it stays Guid.Empty and IsLevelSpecific is false.
                // All four columns are kept, and FetchPage queries the unfiltered history.
                HistoryDialog.CommonHistoryModeSetup(dataHelper, caption, hd);
                hd.FetchPage();
                return hd.ShowDialog();
            }
        }

        public static DialogResult ShowHistory(
            ImageList treeImages,
            IDataProviderService dataHelper,
            ExternallyReferencedLevel level)
        {
            using (HistoryDialog hd = new HistoryDialog(treeImages))
            {
                HistoryDialog.CommonHistoryModeSetup(dataHelper, level.Name + " - History", hd);
                // A non-empty LevelId switches FetchPage and Get All to the per-level queries.
                hd.LevelId = level.UniqueId;
                hd._itemsList.Columns.RemoveByKey(HistoryDialog.ItemColumnName);
                hd.FetchPage();
                return hd.ShowDialog();
            }
        }

        public static DialogResult ShowActivity(
            ImageList treeImages,
            IDataProviderService dataHelper,
            User user)
        {
            using (HistoryDialog hd = new HistoryDialog(treeImages))
            {
                // This flag is set as well as LevelId, which also makes IsLevelSpecific true. The
                // activity queries and the matching row layout are picked only because
                // IsUserActivityMode is tested first.
                hd.IsUserActivityMode = true;
                HistoryDialog.CommonHistoryModeSetup(dataHelper, user.ToString() + " - User Activity", hd);
                hd.LevelId = user.UniqueId;
                hd._itemsList.Columns.RemoveByKey(HistoryDialog.AuthorColumnName);
                hd.FetchPage();
                return hd.ShowDialog();
            }
        }

        private static void CommonHistoryModeSetup(IDataProviderService dataHelper, string caption, HistoryDialog hd)
        {
            hd.DataHelper = dataHelper;
            hd.Text = caption;
            // Enter loads the next page. The save and cancel buttons are hidden because the
            // history modes only browse.
            hd.AcceptButton = hd._buttonNextPage;
            hd._buttonOverwrite.Visible = false;
            hd._buttonCancel.Visible = false;
        }

        public static DialogResult ShowChanges(
            ImageList treeImages,
            IDataProviderService dataHelper,
            IList<AuditEntry> changes)
        {
            using (HistoryDialog hd = new HistoryDialog(treeImages))
            {
                hd.DataHelper = dataHelper;
                hd.Text = "Save Changes";
                hd._buttonAllPages.Visible = false;
                // ButtonOverwrite_Click is already attached by the designer. A click runs it first
                // and then YesClick, so the last DialogResult assigned is Yes.
                hd._buttonOverwrite.Click += new EventHandler(hd.YesClick);
                hd._buttonNextPage.Text = "&Discard Changes";
                // The button is rewired so it discards (No) instead of paging.
                hd._buttonNextPage.Click -= new EventHandler(hd.buttonNextPage_Click);
                hd._buttonNextPage.Click += new EventHandler(hd.NoClick);
                // The button is placed 6 pixels left of Cancel, and Save is placed 6 pixels left
                // of it. For example, with Cancel at 514 and widths of 87, Discard lands at 421
                // and Save at 328.
                hd._buttonNextPage.Left = hd._buttonCancel.Left - 6 - hd._buttonNextPage.Width;
                hd._buttonOverwrite.Left = hd._buttonNextPage.Left - 6 - hd._buttonOverwrite.Width;
                hd.AcceptButton = hd._buttonOverwrite;
                hd._itemsList.Columns.RemoveByKey(HistoryDialog.DateColumnName);
                hd._itemsList.Columns.RemoveByKey(HistoryDialog.AuthorColumnName);
                // Only Item and Comment remain, which gives the two-column case in
                // PopulateAuditRows. The rows come from the caller, not from DataHelper.
                hd.PopulateAuditRows(changes);
                return hd.ShowDialog();
            }
        }

        /// <summary>
        /// This counts the loads done so far and sets the paging offset. Get All also increments
        /// it.
        /// </summary>
        private int _currentPage;
        private int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; }
        }

        private IDataProviderService _dataHelper;
        private IDataProviderService DataHelper
        {
            get { return _dataHelper; }
            set { _dataHelper = value; }
        }

        private ImageList _imageList;
        private ImageList ImageList
        {
            get { return _imageList; }
            set
            {
                _imageList = value;
                this._itemsList.SmallImageList = value;
            }
        }

        /// <summary>
        /// Guid.Empty means no filter. In activity mode this holds the user's id, not a level's.
        /// </summary>
        private Guid _levelId;
        private Guid LevelId
        {
            get { return this._levelId; }
            set { this._levelId = value; }
        }

        private bool IsLevelSpecific
        {
            get { return (Guid.Empty != LevelId); }
        }

        private bool _isUserActivityMode;
        private bool IsUserActivityMode
        {
            get { return this._isUserActivityMode; }
            set { this._isUserActivityMode = value; }
        }

        /// <summary>
        /// Both paging buttons are disabled first, since everything is now loaded. The list and the
        /// export buffer are cleared so that earlier pages are not duplicated.
        /// </summary>
        private void buttonAllPages_Click(object sender, EventArgs e)
        {
            this._buttonNextPage.Enabled = false;
            this._buttonAllPages.Enabled = false;

            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            IList<AuditEntry> aes = IsLevelSpecific
                ? (IsUserActivityMode ? DataHelper.FindAllActivity(LevelId) : DataHelper.FindAllHistory(LevelId))
                : DataHelper.FindAllHistory();

            this._itemsList.Items.Clear();
            _loadedAuditEntries.Clear();

            PopulateAuditRows(aes);

            CurrentPage++;

            Cursor.Current = oldCursor;
        }

        private void buttonNextPage_Click(object sender, EventArgs e)
        {
            FetchPage();
        }

        private void FetchPage()
        {
            int pageSize = 25;
            // For example, on the third call CurrentPage is 2, so entries start at offset 50.
            int start = CurrentPage * pageSize;

            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            IList<AuditEntry> aes = IsLevelSpecific
                ? (IsUserActivityMode ? DataHelper.FindActivity(LevelId, start, pageSize) : DataHelper.FindHistory(LevelId, start, pageSize))
                : DataHelper.FindHistory(start, pageSize);

            // A full page leaves the buttons enabled. If 25 rows come back, 25 % 25 is 0 and
            // paging continues; if 10 come back, the buttons are disabled. When the total is an
            // exact multiple of 25, only the next empty fetch disables them.
            if (aes == null || aes.Count == 0 || aes.Count % pageSize > 0)
            {
                // we have fewer rows than will fit on the page so no one 
                // cares about the next page
                this._buttonNextPage.Enabled = false;
                this._buttonAllPages.Enabled = false;
            }

            PopulateAuditRows(aes);

            // The page counter advances after every fetch, even an empty one.
            CurrentPage++;

            Cursor.Current = oldCursor;
        }

        /// <summary>
        /// Builds all rows into an array and adds them in one call inside BeginUpdate/EndUpdate, so
        /// the list redraws once. Each string array must have one slot per remaining column, in
        /// display order. Empty slots are filled afterwards by the column helpers.
        /// </summary>
        private void PopulateAuditRows(IList<AuditEntry> aes)
        {
            int levelCount = aes.Count;

            this._itemsList.BeginUpdate();
            try
            {
                int index = 0;

                ListViewItem[] lvis = new ListViewItem[levelCount];

                foreach (AuditEntry ae in aes)
                {
                    ListViewItem lvi = null;
                    // Only the save-changes dialog leaves two columns, so this test comes before
                    // the mode flags are checked.
                    if (this._itemsList.Columns.Count == 2) // no date column or user column as filtered by caller
                    {
                        lvi = new ListViewItem(new string[] {string.Empty, EnsureNotNull(ae.Text)});
                        PopulateItemColumn(lvi, ae.LevelType, ae.LevelName);
                    }
                    else if (IsUserActivityMode) // no user column
                    {
                        lvi = new ListViewItem(new string[] { string.Empty, ae.Date.ToString(I18n.LocalCulture), ae.Text });
                        PopulateItemColumn(lvi, ae.LevelType, ae.LevelName);
                    }
                    else if (IsLevelSpecific) // no item column
                    {
                        // The level mode keeps Date, Author and Comment. Author is left empty here
                        // and filled by PopulateUserColumn through its looked-up index.
                        lvi = new ListViewItem(new string[] { ae.Date.ToString(I18n.LocalCulture), string.Empty, ae.Text });
                        PopulateUserColumn(lvi, ae);
                    }
                    else
                    {
                        // The full history keeps all four columns, with Item and Author filled by
                        // the helpers.
                        lvi = new ListViewItem(new string[] { string.Empty, ae.Date.ToString(I18n.LocalCulture), string.Empty, ae.Text });
                        PopulateItemColumn(lvi, ae.LevelType, ae.LevelName);
                        PopulateUserColumn(lvi, ae);
                    }

                    lvis[index] = lvi;

                    index++;
                }

                this._itemsList.Items.AddRange(lvis);
            }
            finally
            {
                this._itemsList.EndUpdate();
            }

            // The export list grows with the rows shown, so after another page loads it holds
            // every page's entries.
            _loadedAuditEntries.AddRange(aes);
            _buttonExportToCsv.Enabled = _loadedAuditEntries.Count > 0;

        }

        private void PopulateItemColumn(ListViewItem lvi, Type levelType, string levelName)
        {
            string name = "?";
            name = levelName;
            // The icon is chosen by image key for the level type. IndexOfKey returns -1 for an
            // unknown key, which leaves the row without an image.
            int iconIndex = this.ImageList.Images.IndexOfKey(LevelManager.ImageKeyForLevelHistory(levelType));
            lvi.ImageIndex = iconIndex;
            // The column is looked up by name because its index depends on which columns the mode
            // removed.
            int index = this._itemsList.Columns[HistoryDialog.ItemColumnName].Index;
            lvi.SubItems[index].Text = name;
        }

        private void PopulateUserColumn(ListViewItem lvi, AuditEntry ae)
        {
            int index = this._itemsList.Columns[HistoryDialog.AuthorColumnName].Index;
            lvi.SubItems[index].Text = UserNameFromAuditEntry(ae);
        }

        private void _buttonExportToCsv_Click(object sender, EventArgs e)
        {
            ExportToCsv();
        }

        /// <summary>
        /// Writes a header row and then one line per loaded entry, across every page loaded so far.
        /// The Type column appears only in the file, not in the list. A cancelled save dialog
        /// writes nothing.
        /// </summary>
        private void ExportToCsv()
        {
            var fileName = string.Empty;
            var fileNameNeeded = ExportToCsvUtils.ShowSaveFileDialog("Export Search Results", "HistoryData", out fileName);

            if (fileNameNeeded == true)
            {
                System.IO.TextWriter tw = null;
                try
                {
                    tw = new System.IO.StreamWriter(fileName);
                    var headers = new List<string>
                    {
                        "Item",
                        "Type",
                        "Date",
                        "Author",
                        "Comment"
                    };

                    int i = 0;
                    foreach (var h in headers)
                    {
                        ViewModels.ExportToCsv.WriteValue(h, tw);
                        if (i < headers.Count - 1) ViewModels.ExportToCsv.WriteSeparator(tw);
                        i++;
                    }
                    tw.WriteLine();

                    foreach (var ae in _loadedAuditEntries)
                    {
                        ViewModels.ExportToCsv.WriteValue(ae.LevelName ?? string.Empty, tw);
                        ViewModels.ExportToCsv.WriteSeparator(tw);
                        ViewModels.ExportToCsv.WriteValue(ae.LevelType != null ? DescriptorForLevelHistory(ae.LevelType) : string.Empty, tw);
                        ViewModels.ExportToCsv.WriteSeparator(tw);
                        // The "G" format follows the current culture, while the list uses
                        // I18n.LocalCulture, so the two texts can differ.
                        ViewModels.ExportToCsv.WriteValue(ae.Date.ToString("G"), tw);
                        ViewModels.ExportToCsv.WriteSeparator(tw);
                        ViewModels.ExportToCsv.WriteValue(UserNameFromAuditEntry(ae), tw);
                        ViewModels.ExportToCsv.WriteSeparator(tw);
                        // Line breaks in the comment become spaces, so each entry stays on one CSV
                        // line.
                        ViewModels.ExportToCsv.WriteValue((ae.Text ?? string.Empty).Replace(System.Environment.NewLine, " ").Replace("\n", " "), tw);
                        tw.WriteLine();
                    }
                    // Returning from inside the try still runs the finally block, so the writer is
                    // disposed on success as well.
                    return;
                }
                catch (Exception ex)
                {
                    // Any failure while writing is logged and not rethrown. The user gets no
                    // message, and a partly written file may remain.
                    Logger.Error("Unexpected error while saving exported results.", ex);
                }
                finally
                {
                    if (tw != null)
                    {
                        tw.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the full name followed by the login in parentheses, for example "Full Name
        /// (login)", when a full name exists. Otherwise it shows the login alone, which may be
        /// null.
        /// </summary>
        private static string UserNameFromAuditEntry(AuditEntry ae)
        {
            string userName = ae.UserName;
            if (!string.IsNullOrEmpty(ae.FullUserName))
            {
                userName = $"{ae.FullUserName} ({ae.UserName})";
            }
            return userName;
        }

        /// <summary>
        /// Any exception from the lookup falls back to the type's plain Name, so one unknown type
        /// does not abort the export.
        /// </summary>
        private static string DescriptorForLevelHistory(Type levelType)
        {
            string result = string.Empty;
            try
            {
                result = LevelManager.DescriptorForLevelHistory(levelType);
            }
            catch
            {
                result = levelType.Name;
            }
            return result;
        }

        private string EnsureNotNull(string s)
        {
            return s ?? string.Empty;
        }

        /// <summary>
        /// Disposes the designer components container when disposing, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The four columns are added in the order Item, Date, Author, Comment,
        /// and the constructor's index-based naming relies on that order.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HistoryDialog));
            this._buttonNextPage = new Button();
            this._buttonAllPages = new Button();
            this._buttonOverwrite = new Button();
            this._buttonCancel = new Button();
            this._itemsList = new ListView();
            this._itemColumn = new ColumnHeader();
            this._dateColumn = new ColumnHeader();
            this._authorColumn = new ColumnHeader();
            this._commentColumn = new ColumnHeader();
            this._buttonExportToCsv = new Button();
            this.SuspendLayout();
            // 
            // _buttonNextPage
            // 
            this._buttonNextPage.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._buttonNextPage.AutoSize = true;
            this._buttonNextPage.Location = new Point(421, 460);
            this._buttonNextPage.Name = "_buttonNextPage";
            this._buttonNextPage.Size = new Size(87, 23);
            this._buttonNextPage.TabIndex = 3;
            this._buttonNextPage.Text = "&Get Next 25";
            this._buttonNextPage.UseVisualStyleBackColor = true;
            this._buttonNextPage.Click += new EventHandler(this.buttonNextPage_Click);
            // 
            // _buttonAllPages
            // 
            this._buttonAllPages.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._buttonAllPages.AutoSize = true;
            this._buttonAllPages.Location = new Point(514, 460);
            this._buttonAllPages.Name = "_buttonAllPages";
            this._buttonAllPages.Size = new Size(87, 23);
            this._buttonAllPages.TabIndex = 4;
            this._buttonAllPages.Text = "Get &All";
            this._buttonAllPages.UseVisualStyleBackColor = true;
            this._buttonAllPages.Click += new EventHandler(this.buttonAllPages_Click);
            // 
            // _buttonOverwrite
            // 
            this._buttonOverwrite.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._buttonOverwrite.AutoSize = true;
            this._buttonOverwrite.Location = new Point(328, 460);
            this._buttonOverwrite.Name = "_buttonOverwrite";
            this._buttonOverwrite.Size = new Size(87, 23);
            this._buttonOverwrite.TabIndex = 2;
            this._buttonOverwrite.Text = "&Save Changes";
            this._buttonOverwrite.UseVisualStyleBackColor = true;
            this._buttonOverwrite.Click += new EventHandler(this.ButtonOverwrite_Click);
            // 
            // _buttonCancel
            // 
            this._buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._buttonCancel.AutoSize = true;
            this._buttonCancel.DialogResult = DialogResult.Cancel;
            this._buttonCancel.Location = new Point(514, 460);
            this._buttonCancel.Name = "_buttonCancel";
            this._buttonCancel.Size = new Size(87, 23);
            this._buttonCancel.TabIndex = 4;
            this._buttonCancel.Text = "Cancel";
            this._buttonCancel.UseVisualStyleBackColor = true;
            // 
            // _itemsList
            // 
            this._itemsList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._itemsList.Columns.AddRange(new ColumnHeader[] {
                this._itemColumn,
                this._dateColumn,
                this._authorColumn,
                this._commentColumn});
            this._itemsList.GridLines = true;
            this._itemsList.Location = new Point(12, 12);
            this._itemsList.Name = "_itemsList";
            this._itemsList.Size = new Size(589, 442);
            this._itemsList.TabIndex = 0;
            this._itemsList.TabStop = false;
            this._itemsList.UseCompatibleStateImageBehavior = false;
            this._itemsList.View = View.Details;
            // 
            // _itemColumn
            // 
            this._itemColumn.Text = "Item";
            // 
            // _dateColumn
            // 
            this._dateColumn.Text = "Date";
            // 
            // _authorColumn
            // 
            this._authorColumn.Text = "Author";
            // 
            // _commentColumn
            // 
            this._commentColumn.Text = "Comment";
            // 
            // _buttonExportToCsv
            // 
            this._buttonExportToCsv.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._buttonExportToCsv.AutoSize = true;
            this._buttonExportToCsv.Location = new Point(12, 460);
            this._buttonExportToCsv.Name = "_buttonExportToCsv";
            this._buttonExportToCsv.Size = new Size(87, 23);
            this._buttonExportToCsv.TabIndex = 1;
            this._buttonExportToCsv.Text = "&Export to CSV";
            this._buttonExportToCsv.UseVisualStyleBackColor = true;
            this._buttonExportToCsv.Click += new EventHandler(this._buttonExportToCsv_Click);
            // 
            // HistoryDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._buttonCancel;
            this.ClientSize = new Size(613, 495);
            this.Controls.Add(this._buttonExportToCsv);
            this.Controls.Add(this._itemsList);
            this.Controls.Add(this._buttonOverwrite);
            this.Controls.Add(this._buttonAllPages);
            this.Controls.Add(this._buttonNextPage);
            this.Controls.Add(this._buttonCancel);
            this.Icon = Properties.Resources.ContentManagerClient;
            this.Name = "HistoryDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "History";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
