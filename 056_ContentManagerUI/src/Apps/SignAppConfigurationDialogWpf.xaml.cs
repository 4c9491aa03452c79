/*
 * Edits one sign app configuration in a window whose DataContext is the configuration view model.
 * SetViewModel must be called before the window is shown. It subscribes handlers for the view
 * model's requests to browse files, folders and URLs and to edit tables, text formats, colors and
 * content feeds, connects the preview panel, and restores the saved window size and column split.
 * Each handler opens a modal editor and, on acceptance, writes the new value and EditWasAccepted
 * into the event args. When the view model raises Closing, the window saves its size and split and
 * closes with a true result, which the list dialogs read as OK.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

using ContentManager.DataModel;
using ContentManager.UI.DynamicUrls;
using ContentManager.UI.Forms;
using ContentManager.UI.Properties;
using ContentManager.UI.Settings;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Preview;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using UiUtil = ContentManager.UI.Utilities.UiUtil;

namespace ContentManager.UI.Apps
{
    /// <summary>
    /// Interaction logic for SignAppConfigurationDialogWpf.xaml
    /// </summary>
    public partial class SignAppConfigurationDialogWpf : Window
    {
        public SignAppConfigurationDialogWpf() : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Throws on null before anything is attached. The view model is kept in ViewModel because
        /// later handlers and the detach step read it from there.
        /// </summary>
        public void SetViewModel(AppConfigurationManagerViewModel viewModel)
        {
            if (null == viewModel)
            {
                throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
            }
            this.ViewModel = viewModel;

            this.DataContext = viewModel;

            viewModel.ShowFileBrowseDialogRequested += this.ViewModel_ShowFileBrowseDialogRequested;
            viewModel.ShowFolderBrowseDialogRequested += this.ViewModel_ShowFolderBrowseDialogRequested;
            viewModel.ShowUrlBrowseDialogRequested += this.ViewModel_ShowUrlBrowseDialogRequested;
            viewModel.ShowTableEditorRequested += this.ViewModel_ShowTableEditorRequested;
            viewModel.ShowTextFormatEditorRequested += this.ViewModel_ShowTextFormatEditorRequested;
            viewModel.ShowColorPickerRequested += this.ViewModel_ShowColorPickerRequested;
            viewModel.ShowContentFeedDialogRequested += this.ViewModel_ShowContentFeedDialogRequested;
            viewModel.WantUrlBrowseInputData += this.ViewModel_WantUrlBrowseInputData;
            viewModel.Closing += this.ViewModel_Closing;

            // The preview panel receives the view model's preview child, not the whole
            // configuration view model.
            this.PreviewPanel.SetViewModel(viewModel.AppPreviewViewModel);

            // Restoring here, after InitializeComponent has run, means mainGrid and its column
            // definitions already exist.
            this.LoadSettings();
        }

        private AppConfigurationManagerViewModel ViewModel { get; set; }

        void ViewModel_ShowFolderBrowseDialogRequested(object sender, ShowBrowseDialogEventArgs e)
        {
            // On cancel, e.Path keeps its previous value.
            if (DialogHelper.ShowFolderBrowserDialog(null, true, null, this.GetIWin32Window(), out string folderPath))
            {
                e.Path = folderPath;
            }
        }

        void ViewModel_ShowFileBrowseDialogRequested(object sender, ShowBrowseDialogEventArgs e)
        {
            // No filter or starting folder is set, so any file can be picked; the path is written
            // only on OK.
            OpenFileDialog dialog = new OpenFileDialog();

            bool? dialogResult = dialog.ShowDialog(this);
            if (dialogResult.HasValue && dialogResult.Value)
            {
                e.Path = dialog.FileName;
            }
        }

        void ViewModel_ShowUrlBrowseDialogRequested(object sender, ShowParameterEditorEventArgs<UrlBrowseViewModel> e)
        {
            UrlBrowseDialog dialog = new UrlBrowseDialog(e.Data)
            {
                Owner = this
            };

            // Nothing is copied back, because the dialog was given e.Data itself; on OK only
            // EditWasAccepted is set.
            bool? dialogResult = dialog.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                e.EditWasAccepted = true;
            }
        }

        void ViewModel_ShowTableEditorRequested(object sender, ShowTableEditorEventArgs e)
        {
            // The table's columns are fixed: they cannot be added, removed or renamed, while rows
            // may be deleted. The using block disposes the WinForms dialog.
            using (ContentManager.UI.Variables.TableDialog dialog = new ContentManager.UI.Variables.TableDialog(e.TableTranslations)
            {
                CanAddColumns = false,
                CanDeleteColumns = false,
                CanRenameColumns = false,
                CanDeleteRows = true,
                ColumnNames = e.ColumnNames
            })
            {
                if (null != e.TableData)
                {
                    // ToList gives the dialog its own list rather than the caller's sequence. With
                    // no incoming data, the dialog keeps its default value.
                    dialog.Value = e.TableData.ToList();
                }

                if (dialog.ShowDialog(this.GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
                {
                    var returnData = dialog.Value;

                    // An empty table comes back as null rather than as an empty list. For example,
                    // deleting every row yields TableData null with EditWasAccepted still true.
                    e.TableData = returnData.Any() ? returnData : null;
                    e.EditWasAccepted = true;
                }
            }
        }

        void ViewModel_ShowTextFormatEditorRequested(object sender, ShowParameterEditorEventArgs<TextFormat> e)
        {
            using (TextFormatDialog dialog = new TextFormatDialog(e.PlayerContext))
            {
                // Limits the size behaviors offered to Grow, Fit and Fixed.
                dialog.AvailableSizeBehaviors = new[]
                {
                    TextSizeBehavior.Grow,
                    TextSizeBehavior.Fit,
                    TextSizeBehavior.Fixed
                };

                dialog.TextFormat = e.Data;

                dialog.ShowDialog(this.GetIWin32Window());
                // The return value of ShowDialog is ignored; acceptance is read from the dialog's
                // DialogResult property afterwards.
                if (dialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    e.Data = dialog.TextFormat;
                    e.EditWasAccepted = true;
                }
            }
        }

        void ViewModel_ShowColorPickerRequested(object sender, ShowParameterEditorEventArgs<string> e)
        {
            // If the text is blank, or ColorConverter cannot parse it and the exception is
            // swallowed, the default Color is the dialog's starting value. Text such as "#FF0000"
            // or "Red" parses.
            Color chosenColor = new Color();
            if (!string.IsNullOrWhiteSpace(e.Data))
            {
                try
                {
                    chosenColor = (Color)ColorConverter.ConvertFromString(e.Data);
                }
                catch (Exception) { }
            }

            // A null result leaves e.Data unchanged. A chosen color is turned back into text with
            // ColorUtil.ColorToString.
            Color? newColor = UiUtil.ShowColorDialog(this, chosenColor, new UserSettings(), "Color Parameter");

            if (newColor.HasValue)
            {
                e.Data = ColorUtil.ColorToString(newColor.Value);
                e.EditWasAccepted = true;
            }
        }

        void ViewModel_ShowContentFeedDialogRequested(object sender, ShowContentFeedEditorEventArgs e)
        {
            ContentManager.UI.ViewModels.Apps.AppContentFeedSelectionViewModel viewModel = new
                ContentManager.UI.ViewModels.Apps.AppContentFeedSelectionViewModel(this.ViewModel.Context, e.Data, e.ContentTypes, MainFormControllerHost.HostedController);

            AppContentFeedParameterDialog dialog = new AppContentFeedParameterDialog(viewModel);
            dialog.Owner = this;

            bool? dialogResult = dialog.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Select is deferred, so the ContentUniqueId and TableData pairs are built when
                // the caller enumerates e.Data, from the selection held at that moment.
                e.Data = viewModel.SelectedContentItems.Select(x => new AppContentFeedTableData(x.ContentUniqueId, x.TableData));
                e.EditWasAccepted = true;
            }
        }

        void ViewModel_WantUrlBrowseInputData(object sender, UrlBrowseInputDataEventArgs e)
        {
            // Supplies the settings factory and content creator the view model asks for; the
            // content creator is the hosted main controller.
            e.SettingsFactory = new SettingsResolverFactory();
            e.ContentCreator = MainFormControllerHost.HostedController;
        }

        void ViewModel_Closing(object sender, EventArgs e)
        {
            // Handlers are detached first, so no further request reaches this window while it
            // closes.
            this.DetachEventHandlers();

            // Settings are saved only on this path; a close that does not come through the view
            // model's Closing skips SaveSettings.
            this.SaveSettings();

            // cause OK
            this.DialogResult = true;
            // Setting DialogResult to true requires the window to have been opened with
            // ShowDialog, and it makes that call return true. In AppConfigurationsListDialog, that
            // return becomes SaveSettings or RequestApproval.
            this.Close();
        }

        private void DetachEventHandlers()
        {
            // Reads the stored view model, so SetViewModel must have run first.
            AppConfigurationManagerViewModel viewModel = this.ViewModel;

            viewModel.Closing -= this.ViewModel_Closing;
            viewModel.ShowFileBrowseDialogRequested -= this.ViewModel_ShowFileBrowseDialogRequested;
            viewModel.ShowFolderBrowseDialogRequested -= this.ViewModel_ShowFolderBrowseDialogRequested;
            viewModel.ShowTableEditorRequested -= this.ViewModel_ShowTableEditorRequested;
            viewModel.ShowTextFormatEditorRequested -= this.ViewModel_ShowTextFormatEditorRequested;
            viewModel.ShowColorPickerRequested -= this.ViewModel_ShowColorPickerRequested;
            viewModel.ShowContentFeedDialogRequested -= this.ViewModel_ShowContentFeedDialogRequested;
            viewModel.WantUrlBrowseInputData -= this.ViewModel_WantUrlBrowseInputData;
        }

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        /// <summary>
        /// Cleans up the view model through ViewModelBase.Cleanup, then detaches the handlers. When
        /// the close came from ViewModel_Closing the handlers are already gone, and removing a
        /// handler that is not attached does nothing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((ViewModelBase)this.ViewModel).Cleanup();
            this.DetachEventHandlers();
        }

        #region Settings
        /// <summary>
        /// Restores the window size only when both saved dimensions are positive. It restores the
        /// column split only when the saved properties width is also positive.
        /// </summary>
        private void LoadSettings()
        {
            double width = Properties.Settings.Default.AppConfigurationDialogWpfWidth;
            double height = Properties.Settings.Default.AppConfigurationDialogWpfHeight;
            double propsStarWidth = Properties.Settings.Default.AppConfigurationDialogWpfPropertiesStarWidth;
            double previewStarWidth = Properties.Settings.Default.AppConfigurationDialogWpfPreviewStarWidth;

            // A zero preview width is derived from the properties width. A saved 40 gives 100 - 40
            // = 60, so the columns get 40* and 60*.
            if (previewStarWidth == 0)
            {
                previewStarWidth = 100 - propsStarWidth;
            }

            if (width > 0 && height > 0)
            {
                this.Width = width;
                this.Height = height;

                if (propsStarWidth > 0)
                {
                    var propsStar = new GridLength(propsStarWidth, GridUnitType.Star);
                    var previewStar = new GridLength(previewStarWidth, GridUnitType.Star);
                    // Only the first and third column definitions are sized; the column between
                    // them keeps its XAML width.
                    this.mainGrid.ColumnDefinitions.First().Width = propsStar;
                    this.mainGrid.ColumnDefinitions.ElementAt(2).Width = previewStar;
                }
            }
        }

        private void SaveSettings()
        {
            // ActualWidth and ActualHeight capture the rendered size, including any resize by the
            // user.
            Properties.Settings.Default.AppConfigurationDialogWpfWidth = this.ActualWidth;
            Properties.Settings.Default.AppConfigurationDialogWpfHeight = this.ActualHeight;

            var propsTabWidth = this.mainGrid.ColumnDefinitions.First().ActualWidth;
            var previewTabWidth = this.mainGrid.ColumnDefinitions.ElementAt(2).ActualWidth;

            // Stores each column as a percentage of the grid's actual width. With the grid at
            // 1000, columns of 380 and 600 give 38 and 60. LoadSettings uses these as star
            // weights, so the proportion survives a different window size.
            var propertiesStarWidth = 100 * propsTabWidth / this.mainGrid.ActualWidth;
            var previewStarWidth = 100 * previewTabWidth / this.mainGrid.ActualWidth;
            Properties.Settings.Default.AppConfigurationDialogWpfPropertiesStarWidth = propertiesStarWidth;
            Properties.Settings.Default.AppConfigurationDialogWpfPreviewStarWidth = previewStarWidth;
        }

        #endregion
    }
}
