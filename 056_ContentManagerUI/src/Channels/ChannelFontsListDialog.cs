/*
 * Lets the user edit a list of custom fonts and shows fonts inherited from ancestor levels in a
 * separate read-only grid. The caller sets Context, Fonts and AncestorFonts before showing the
 * form. On Load the ancestor grid is filled and each font URL is re-resolved against Context. Add,
 * Edit and double-click all go through AddOrEditItem, which runs the URL browse dialog, turns the
 * chosen location into a local file Uri (existing file, uploaded file or download), reads the
 * glyph typeface to fill in style, weight, stretch and family, and writes the result into the
 * bound list.
 */
using ContentManager.DataModel;
using ContentManager.UI.Controls;
using ContentManager.UI.Settings;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Wpf.DynamicUrls;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using ContentManager.UI.Shared;
using ZalvaTro.Download;
using static Logging;

namespace ContentManager.UI.Channels
{
    public partial class ChannelFontsListDialog : Form
    {
        /// <summary>
        /// Cell positions used when UpdateRowFromFontDataSource overwrites an existing row; they
        /// match the order in which it appends cells to a new row, URL first and family second.
        /// </summary>
        private const int UrlIndex = 0;
        private const int FontFamilyIndex = 1;
        /// <summary>
        /// Passed to the browse dialog as its file filter; each display label is followed by its
        /// semicolon-separated patterns.
        /// </summary>
        private readonly string _fileFilter = "Font files (*.ttf;*.otf;)|*.ttf;*.otf;|All files (*.*)|*.*";
        /// <summary>
        /// Bound to fontsGridView through a BindingSource, so changes here show in the grid; Delete
        /// and Edit use the grid's selected row index directly as an index into this list.
        /// </summary>
        private readonly SortableBindingList<CustomFont> _fonts = new SortableBindingList<CustomFont>();
        /// <summary>
        /// Remembered on mouse down so that FontGrid_DataBindingComplete can reselect the same
        /// object after the list is reset.
        /// </summary>
        private CustomFont _selectedFont;

        /// <summary>
        /// Each entry pairs an ancestor level with its fonts; the level's Name fills the Source
        /// column.
        /// </summary>
        private readonly List<Tuple<ILevel, IList<CustomFont>>> _ancestorFonts =
            new List<Tuple<ILevel, IList<CustomFont>>>();

        public ChannelFontsListDialog()
        {
            InitializeComponent();
            // Set after InitializeComponent because the grid's columns, with DataPropertyName
            // FontUrl and Family and AutoGenerateColumns off, are created there.
            fontsGridView.DataSource = new BindingSource(_fonts, null);
        }

        /// <summary>
        /// Runs only after a Reset of the bound list; it looks for the row whose bound item is the
        /// same object as _selectedFont, so a font replaced by a new instance is not matched and
        /// nothing is selected.
        /// </summary>
        private void FontGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            if (_selectedFont != null && e.ListChangedType == ListChangedType.Reset)
            {
                var rows = fontsGridView.Rows.Cast<DataGridViewRow>();
                if (rows.Any())
                {
                    var selectedRow =
                        rows.FirstOrDefault(x =>
                            x.DataBoundItem == (object)_selectedFont);
                    if (selectedRow != null)
                    {
                        selectedRow.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Records the bound font of the currently selected row; rows whose item is not a
        /// CustomFont leave the old value in place.
        /// </summary>
        private void FontGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (fontsGridView.SelectedRows.Count > 0)
            {
                var item = fontsGridView.SelectedRows[0].DataBoundItem as CustomFont;
                if (item != null)
                {
                    _selectedFont = item;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IPlayerContext Context { get; set; }

        /// <summary>
        /// For each font, resolves its dynamic URL against Context; only when the resolved form
        /// differs from the stored one is the file fetched and the entry rebuilt, keeping the
        /// unresolved FontUrl so the stored location is unchanged.
        /// </summary>
        private async Task UpdateFontFamiliesAsync()
        {
            for (var i = 0; i < _fonts.Count; ++i)
            {
                var font = _fonts[i];
                var oldUrl = font.FontUrl;
                var resolvedUrl = DynamicUrlUtil.GetResolved(font.FontUrl, Context);
                if (!oldUrl.Equals(resolvedUrl))
                {
                    // No uploaded path is passed here, so only the existing-file or download
                    // branch can produce the Uri.
                    var customFontUri = await GetCustomFontUriAsync(resolvedUrl, null);
                    // Setting by index replaces the list item, which the BindingSource passes on
                    // to the grid.
                    _fonts[i] = CreateCustomFont(customFontUri, font.FontUrl);
                }
            }
        }

        /// <summary>
        /// Tries in order: an existing file location, then a freshly uploaded file path, then a
        /// remote download. Returns null when a file location cannot be turned into a Uri, when the
        /// location is empty with no upload, or when the download yields nothing.
        /// </summary>
        private async Task<Uri> GetCustomFontUriAsync(DynamicUrl location, string uploadedFilePath)
        {
            Uri result = null;
            if (DynamicUrlUtil.IsFile(location, Context))
            {
                try
                {
                    // Any exception from converting the location is logged at debug level and
                    // leaves the result null.
                    result = new Uri(DynamicUrlUtil.ToUri(location, Context).AbsoluteUri);
                }
                catch (Exception ex)
                {
                    Logger.Debug($"Invalid font URL entered \"{location}\".", ex);
                }
            }
            else if (!string.IsNullOrEmpty(uploadedFilePath))
            {
                result = new Uri(uploadedFilePath);
            }
            else if (!DynamicUrl.IsNullOrEmpty(location))
            {
                result = await DownloadRemoteFontFileAsync(DynamicUrlUtil.GetResolved(location, Context));
            }

            return result;
        }

        /// <summary>
        /// Shows the download with this form as owner; a null or empty local path, or a path that
        /// is not an absolute URI, gives null.
        /// </summary>
        private async Task<Uri> DownloadRemoteFontFileAsync(DynamicUrl url)
        {
            Uri result = null;
            var message = "Downloading file from remote location.";
            var caption = "Download font file";
            var localFile = await DialogHelper.DownloadFileAndSaveAsync(url, Context, this, message, caption);
            if (!string.IsNullOrEmpty(localFile))
            {
                Uri.TryCreate(localFile, UriKind.Absolute, out result);
            }

            return result;
        }

        /// <summary>
        /// Always returns a new CustomFont carrying fontUrl. The typeface is read only when both
        /// the Uri and fontUrl are present; if loading fails the user sees a message and the font
        /// comes back with only its URL set.
        /// </summary>
        private static CustomFont CreateCustomFont(Uri customFontUri, DynamicUrl fontUrl)
        {
            System.Windows.Media.GlyphTypeface typeface = null;
            if (customFontUri != null && !DynamicUrl.IsNullOrEmpty(fontUrl))
            {
                try
                {
                    typeface = FontUtil.GetGlyph(customFontUri.LocalPath);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Unable to load font. Check the URL and try again.",
                        "Error loading font");
                }
            }

            var customFont = new CustomFont {FontUrl = fontUrl};
            if (typeface != null)
            {
                customFont.Style = typeface.Style.ToString();
                customFont.Stretch = typeface.Stretch.ToString();
                customFont.Weight = typeface.Weight.ToString();
                // Takes the first Win32 family name, or an empty string when the typeface has
                // none.
                customFont.Family = typeface.Win32FamilyNames.Count >= 1
                    ? typeface.Win32FamilyNames.First().Value
                    : "";
            }

            return customFont;
        }

        private async void AddButton_Click(object sender, EventArgs e)
        {
            // An index of -1 tells AddOrEditItem to append instead of replace.
            await AddOrEditItem(-1);
        }

        /// <summary>
        /// With newRow true, creates two text cells and appends them in URL, family order; with
        /// false, overwrites the cells already at UrlIndex and FontFamilyIndex. A null URL or
        /// family is shown as an empty string.
        /// </summary>
        private static void UpdateRowFromFontDataSource(DataGridViewRow row, CustomFont cf, bool newRow)
        {
            DataGridViewCell urlCell = (newRow) ? new DataGridViewTextBoxCell() : row.Cells[UrlIndex];
            urlCell.Value = cf.FontUrl != null ? cf.FontUrl.ToString() : string.Empty;

            DataGridViewCell fontFamilyCell = (newRow) ? new DataGridViewTextBoxCell() : row.Cells[FontFamilyIndex];
            fontFamilyCell.Value = cf.Family ?? string.Empty;

            // only add the cells to the row if the caller wants a new one.
            if (newRow)
            {
                row.Cells.Add(urlCell);
                row.Cells.Add(fontFamilyCell);
            }
        }

        /// <summary>
        /// Gives -1 when nothing is selected; MultiSelect is off, so at most one row is selected.
        /// </summary>
        private int SelectedRowIndex => fontsGridView.SelectedRows.Count > 0 ? fontsGridView.SelectedRows[0].Index : -1;

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            var index = SelectedRowIndex;
            if (index >= 0)
            {
                // Removing from the bound list removes the grid row; CheckButtonState then
                // reflects whatever selection is left.
                _fonts.RemoveAt(index);
                CheckButtonState();
            }
        }

        public IEnumerable<Tuple<ILevel, IList<CustomFont>>> AncestorFonts
        {
            get { return _ancestorFonts; }
            // Copies the entries into the private list; null just clears it.
            set
            {
                _ancestorFonts.Clear();
                if (value != null)
                {
                    _ancestorFonts.AddRange(value);
                }
            }
        }

        public IEnumerable<CustomFont> Fonts
        {
            // Returns clones; for fonts whose URL deployment behavior is Auto or None the family
            // is cleared, while any other behavior keeps it.
            get
            {
                IList<CustomFont> clonedFonts = new List<CustomFont>(_fonts.Count);
                foreach (var font in _fonts)
                {
                    var cloned = (CustomFont)font.Clone();
                    if (cloned.FontUrl.DeploymentBehavior == DeploymentBehavior.Auto ||
                        cloned.FontUrl.DeploymentBehavior == DeploymentBehavior.None)
                        //only strip font family if we are not deploying the underlying font.
                    {
                        cloned.Family = null;
                    }
                    clonedFonts.Add(cloned);
                }
                return clonedFonts;
            }
            // Replaces the contents with a Clone of each incoming font; null leaves the list
            // empty.
            set
            {
                _fonts.Clear();
                if (value != null)
                {
                    foreach (var font in value)
                    {
                        _fonts.Add((CustomFont) font.Clone());
                    }
                }
            }
        }

        /// <summary>
        /// Add is always enabled; Edit and Delete need a selected row.
        /// </summary>
        private void CheckButtonState()
        {
            var index = SelectedRowIndex;
            addButton.Enabled = true;
            deleteButton.Enabled = editButton.Enabled = index >= 0;
        }

        /// <summary>
        /// The ancestor grid is unbound, so rows are built by hand: URL and family cells from
        /// UpdateRowFromFontDataSource, then a Source cell holding the level name, matching the
        /// grid's three columns.
        /// </summary>
        private void RenderAncestorGridFromFonts()
        {
            ancestorFontsGridView.SuspendLayout();
            foreach (var group in AncestorFonts)
            {
                var source = group.Item1.Name;
                foreach (var font in group.Item2)
                {
                    var row = new DataGridViewRow();
                    UpdateRowFromFontDataSource(row, font, true);
                    var sourceCell = new DataGridViewTextBoxCell() {Value = source};
                    row.Cells.Add(sourceCell);
                    ancestorFontsGridView.Rows.Add(row);
                }
            }

            ancestorFontsGridView.ResumeLayout();
        }

        private void FontsGridView_SelectionChanged(object sender, EventArgs e)
        {
            CheckButtonState();
        }

        private async void EditButton_Click(object sender, EventArgs e)
        {
            var index = SelectedRowIndex;
            if (index >= 0)
            {
                await AddOrEditItem(index);
            }
        }

        /// <summary>
        /// Configures the browse dialog for otf and ttf files and three URL behaviors only, and
        /// preloads the current URL when editing. After OK with a chosen URL, builds the font and
        /// either replaces the entry at index or appends it, then selects that row. When the Uri
        /// came from a download, the local copy is deleted once the typeface has been read.
        /// </summary>
        private async Task AddOrEditItem(int index)
        {
            var isEditing = index >= 0;
            var dialogContent = new UrlBrowseViewModel(
                Context, 
                Enumerable.Empty<Type>(), 
                UiUtil.GetZalvatroCloudUrl(),
                MainFormControllerHost.HostedController)
                                {
                                    AllowAllMethods = false,
                                    DialogCaption = "Select Font",
                                    FileDialogFilter = _fileFilter,
                                    HideDoNotCache = true,
                                    IsContentBrowseVisible = false,
                                    ValidExtensions = new List<string>
                                                      {
                                                          "otf",
                                                          "ttf"
                                                      },
                                    BehaviorFilter = new HashSet<DynamicUrlBehavior>
                                                         {
                                                             DynamicUrlBehavior.UseCurrentLocation,
                                                             DynamicUrlBehavior.DownloadSource,
                                                             DynamicUrlBehavior.CopySource
                                                         }
                                };
            dialogContent.SetDynamicUrl(isEditing ? _fonts[index].FontUrl : null);
            // The result is a nullable bool; only an explicit true with a chosen URL continues.
            var r = new UrlBrowseDialog(dialogContent, new UserSettings()).ShowFromWinForms(this);

            if (r != null && r.Value && dialogContent.DynamicUrl != null)
            {
                var customFontUri = await GetCustomFontUriAsync(dialogContent.DynamicUrl, dialogContent.UploadedFilePath);

                var customFont = CreateCustomFont(customFontUri, dialogContent.DynamicUrl);

                if (customFont != null)
                {
                    UpdateRowFromFontDataSource(new DataGridViewRow(), customFont, true);
                    var selectIndex = index;
                    if (isEditing)
                    {
                        // Removing then inserting at the same index keeps the position: editing
                        // index 2 of 4 fonts leaves 4 fonts with the new one at 2.
                        _fonts.RemoveAt(index);
                        _fonts.Insert(index, customFont);
                    }
                    else
                    {
                        _fonts.Add(customFont);
                        // The appended font is found by IndexOf so its row can be selected.
                        selectIndex = _fonts.IndexOf(customFont);
                    }
                    // select the row we inserted
                    fontsGridView.Rows[selectIndex].Selected = true;
                    CheckButtonState();
                    Refresh();
                }

                // cleanup any temp file
                if (!DynamicUrlUtil.IsFile(dialogContent.DynamicUrl, Context)
                    && string.IsNullOrEmpty(dialogContent.UploadedFilePath)
                    && customFontUri != null)
                {
                    // Neither a file location nor an upload was used, so this Uri points at the
                    // downloaded copy; a failed delete is only logged.
                    var localFile = customFontUri.LocalPath;
                    try
                    {
                        File.Delete(localFile);
                    }
                    catch (Exception ex)
                    {
                        var message = string.Format("Unexpected error deleting file {0}.", localFile);
                        Logger.ErrorFormat(message, ex);
                    }
                }
            }
        }

        private async void FontsGridView_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Edits the selected row rather than the clicked cell's row.
            var index = SelectedRowIndex;
            if (index >= 0)
            {
                await AddOrEditItem(index);
            }
        }

        /// <summary>
        /// Awaits HandleLoadAsync, which catches its own exceptions.
        /// </summary>
        private async void ChannelFontsListDialog_Load(object sender, EventArgs e)
        {
            await HandleLoadAsync();
        }

        /// <summary>
        /// Fills the ancestor grid before re-resolving fonts, which may show download dialogs, and
        /// sets button state last; any exception shows an error box and skips the remaining steps.
        /// </summary>
        private async Task HandleLoadAsync()
        {
            try
            {
                RenderAncestorGridFromFonts();
                await UpdateFontFamiliesAsync();
                CheckButtonState();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Unexpected error loading fonts: " + ex.Message + ".",
                    @"Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
    }
}
