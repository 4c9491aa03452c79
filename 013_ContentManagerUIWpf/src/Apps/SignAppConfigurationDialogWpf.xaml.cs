/*
 * Hosts an app configuration view model in a WPF window and answers its requests to show dialogs.
 * SetViewModel stores the view model and two dialog factories, makes the view model the
 * DataContext, subscribes to its request events and restores saved window and column sizes. Each
 * request handler opens a WPF, WinForms or common dialog owned by this window. On acceptance it
 * writes the result back into the event args, and it sets EditWasAccepted where the args have that
 * flag. When the view model raises Closing, the window unsubscribes, saves its size and column
 * proportions, and closes with a true DialogResult. WpfImageDimensionsProvider passes image size
 * queries on to a WPF helper.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Wpf.DynamicUrls;
using Forms = System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ContentManager.UI.Forms.DynamicUrls;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using Microsoft.Win32;
using ContentManager.UI.Forms.Variables;
using ContentManager.UI.Wpf.PropertyPanel;
using ContentManager.UI.Wpf.Preview;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared.Triggers;

namespace ContentManager.UI.Wpf.Apps
{
    /// <summary>
    /// Interaction logic for SignAppConfigurationDialogWpf.xaml
    /// </summary>
    public partial class SignAppConfigurationDialogWpf : Window
    {
        #region Construction

        /// <summary>
        /// Only builds the XAML content. SetViewModel must run before the window closes, because
        /// the handlers, LoadSettings and Window_Closing all read ViewModel.
        /// </summary>
        public SignAppConfigurationDialogWpf()
        {
            InitializeComponent();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Set only by SetViewModel and null until then.
        /// </summary>
        private AppConfigurationManagerViewModel ViewModel { get; set; }
        private ITextFormatDialogFactory TextFormatDialogFactory { get; set; }
        /// <summary>
        /// Passed into the UISettings that each text format dialog receives.
        /// </summary>
        private IListBehaviorControlFactory ListBehaviorControlFactory { get; set; }

        /// <summary>
        /// Fills e.Path only when the folder dialog reports success; on cancel the args are not
        /// touched.
        /// </summary>
        private void ViewModel_ShowFolderBrowseDialogRequested(object sender, ShowBrowseDialogEventArgs e)
        {
            String path;
            // The dialog starts with no preselected path, allows creating folders and is owned by
            // this window through its Win32 handle.
            if (ContentManager.UI.Forms.DialogHelper.ShowFolderBrowserDialog(selectedPath: null, 
                                                   showNewFolderButton: true, 
                                                   description: null, 
                                                   owner: this.GetIWin32Window(), 
                                                   path: out path))
            {
                e.Path = path;
            }
        }

        private void ViewModel_ShowFileBrowseDialogRequested(object sender, ShowBrowseDialogEventArgs e)
        {
            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog();

            // Open document
            bool? result = dlg.ShowDialog(this);

            // Get the selected file name and assign to Source property
            if (result == true)
            {
                // No filter is set, so any file can be picked; a false or null result leaves
                // e.Path unchanged.
                e.Path = dlg.FileName;
            }
        }

        private void ViewModel_ShowUrlBrowseDialogRequested(object sender, ShowParameterEditorEventArgs<UrlBrowseViewModel> e)
        {
            // The dialog works on the UrlBrowseViewModel in e.Data itself, so acceptance only
            // needs to be flagged.
            UrlBrowseDialog dialog = new UrlBrowseDialog(e.Data, this.ViewModel.UserSettings);
            dialog.Owner = this;
            bool? result = dialog.ShowDialog();

            // A null result counts the same as cancel.
            if (result.HasValue && result.Value)
            {
                e.EditWasAccepted = true;
            }
        }

        private void ViewModel_ShowTableEditorRequested(object sender, ShowTableEditorEventArgs e)
        {
            // The WinForms table dialog lets rows be deleted but locks the columns to the names
            // supplied in the args; the using block disposes it afterwards.
            using (TableDialog dialog = new TableDialog(e.TableTranslations)
            {
                CanAddColumns = false,
                CanDeleteColumns = false,
                CanRenameColumns = false,
                CanDeleteRows = true,
                ColumnNames = e.ColumnNames
            })
            {
                if (e.TableData != null)
                {
                    // With no prior data the dialog keeps its own default Value.
                    dialog.Value = e.TableData.ToList();
                }

                if (dialog.ShowDialog(this.GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
                {
                    List<IDictionary<String, String>> addedRows = dialog.Value;
                    // An empty result is stored as null, so "no rows" and "never set" look alike
                    // to the view model; for example, deleting both of two rows yields null.
                    e.TableData = addedRows.Any() ? addedRows : null;
                    e.EditWasAccepted = true;
                }
            }
        }

        private void ViewModel_ShowTextFormatEditorRequested(object sender, ShowParameterEditorEventArgs<TextFormat> e)
        {
            // A fresh UISettings is built for every request from the event's player context and
            // the view model's settings and content creator.
            UISettings uiSettings = new UISettings(e.PlayerContext, ViewModel.UserSettings, ViewModel.ContentCreator, ListBehaviorControlFactory);

            using (ITextFormatDialog dialog = TextFormatDialogFactory.Create(uiSettings, new DialogFactory()))
            {
                // Only these three size behaviors are offered in the dialog.
                dialog.AvailableSizeBehaviors = new TextSizeBehavior[] { TextSizeBehavior.AutoSizeText, TextSizeBehavior.AutoSizeTextbox, TextSizeBehavior.ScaleText };
                dialog.TextFormat = e.Data;

                if (dialog.ShowDialog(this.GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
                {
                    e.Data = dialog.TextFormat;
                    e.EditWasAccepted = true;
                }
            }
        }

        private void ViewModel_ShowColorPickerRequested(object sender, ShowParameterEditorEventArgs<String> e)
        {
            // The default Color is used when the string is blank or cannot be parsed. The
            // conversion exception is swallowed, so bad input just opens the picker on that
            // default.
            Color startingColor = new Color();
            if (!String.IsNullOrWhiteSpace(e.Data))
            {
                try
                {
                    startingColor = (Color)ColorConverter.ConvertFromString(e.Data);
                }
                catch (Exception)
                {
                }
            }

            // A null result means the picker was cancelled, and e stays untouched.
            Color? color = UiUtil.ShowColorDialog(this, startingColor, ViewModel.UserSettings, "Color Parameter");
            if (color.HasValue)
            {
                // The chosen color is stored back as a string produced by ColorUtil.
                e.Data = ZalvaTro.UtilWpf.ViewModels.ColorUtil.ColorToString(color.Value);
                e.EditWasAccepted = true;
            }
        }

        private void ViewModel_ShowContentFeedDialogRequested(object sender, ShowContentFeedEditorEventArgs e)
        {
            // The selection view model starts from the current feed data and the allowed content
            // types.
            AppContentFeedSelectionViewModel feedViewModel = new AppContentFeedSelectionViewModel(ViewModel.Context, e.Data, e.ContentTypes, this.ViewModel.ContentCreator);
            AppContentFeedParameterDialog dlg = new AppContentFeedParameterDialog(feedViewModel);
            dlg.Owner = this;
            bool? result = dlg.ShowDialog();

            if (result.HasValue && result.Value)
            {
                // Select is lazy, so SelectedContentItems is read only when the caller enumerates
                // e.Data, pairing each item's unique id with its table data.
                e.Data = feedViewModel.SelectedContentItems.Select(x => new AppContentFeedTableData(x.ContentUniqueId, x.TableData));

                e.EditWasAccepted = true;
            }
        }

        private void ViewModel_WantUrlBrowseInputData(object sender, UrlBrowseInputDataEventArgs e)
        {
            // Answers a data request rather than showing UI, taking both values from the current
            // view model.
            e.ZalvatroCloudServerUrl = this.ViewModel.UserSettings.ZalvatroCloudServerUrl;
            e.ContentCreator = this.ViewModel.ContentCreator;
        }

        /// <summary>
        /// Handlers are removed first so no further request reaches a closing window. Sizes are
        /// then saved while the layout still has its actual widths. Settings are saved only on this
        /// path, because Window_Closing does not save them. Removing a handler that is no longer
        /// attached does nothing, so a second detach in Window_Closing is harmless.
        /// </summary>
        private void ViewModel_Closing(object sender, EventArgs e)
        {
            DetachEventHandlers();

            SaveSettings();

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Removes the subscriptions for the events listed below; it assumes ViewModel is already
        /// set.
        /// </summary>
        private void DetachEventHandlers()
        {
            AppConfigurationManagerViewModel vm = this.ViewModel;

            vm.Closing                  -= this.ViewModel_Closing;

            vm.ShowFileBrowseDialogRequested -= this.ViewModel_ShowFileBrowseDialogRequested;
            vm.ShowFolderBrowseDialogRequested -= this.ViewModel_ShowFolderBrowseDialogRequested;
            vm.ShowTableEditorRequested -= this.ViewModel_ShowTableEditorRequested;
            vm.ShowTextFormatEditorRequested -= this.ViewModel_ShowTextFormatEditorRequested;
            vm.ShowColorPickerRequested -= this.ViewModel_ShowColorPickerRequested;
            vm.ShowContentFeedDialogRequested -= this.ViewModel_ShowContentFeedDialogRequested;
            vm.WantUrlBrowseInputData -= this.ViewModel_WantUrlBrowseInputData;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A second call would add each handler again. Arguments are checked factories first, and a
        /// null view model throws ArgumentException rather than ArgumentNullException.
        /// </summary>
        public void SetViewModel(AppConfigurationManagerViewModel viewModel, ITextFormatDialogFactory textFormatDialogFactory, IListBehaviorControlFactory listBehaviorControlFactory)
        {
            if (null == textFormatDialogFactory)
                throw new ArgumentNullException("textFormatDialogFactory");

            if (null == listBehaviorControlFactory)
                throw new ArgumentNullException("listBehaviorControlFactory");

            if(null == viewModel)
                throw new ArgumentException("A view model must be supplied.", "viewModel");

            this.TextFormatDialogFactory = textFormatDialogFactory;
            this.ListBehaviorControlFactory = listBehaviorControlFactory;
            this.ViewModel = viewModel;
            // Setting DataContext lets the XAML bindings resolve against the view model.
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
            // The preview panel is given the view model's own preview view model.
            this.PreviewPanel.SetViewModel(viewModel.AppPreviewViewModel);

            LoadSettings();
        }

        /// <summary>
        /// Shows this window modally over a WinForms control through the ShowDialogFromWinForms
        /// helper.
        /// </summary>
        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return this.ShowDialogFromWinForms(control, true);
        }

        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cleanup runs before detaching; this handler saves no settings.
            this.ViewModel.Cleanup();
            DetachEventHandlers();
        }

        #region Settings

        private void LoadSettings()
        {
            // A width or height of zero or less means nothing usable was saved, and the current
            // window size is kept.
            double width = this.ViewModel.UserSettings.AppConfigurationDialogWpfWidth;
            double height = this.ViewModel.UserSettings.AppConfigurationDialogWpfHeight;
            double propertiesWidth = this.ViewModel.UserSettings.AppConfigurationDialogWpfPropertiesStarWidth;
            double previewWidth = this.ViewModel.UserSettings.AppConfigurationDialogWpfPreviewStarWidth;

            // A zero preview share is derived from the properties share; for example, 35 gives 65.
            if (previewWidth == 0)
            {
                previewWidth = 100 - propertiesWidth;
            }

            // Column widths are restored only together with a valid saved window size and a
            // positive properties share.
            if (width > 0 && height > 0)
            {
                this.Width = width;
                this.Height = height;

                if (propertiesWidth > 0)
                {
                    GridLength propertiesLength = new GridLength(propertiesWidth, GridUnitType.Star);
                    GridLength previewLength = new GridLength(previewWidth, GridUnitType.Star);

                    // Columns 0 and 2 are set and column 1 is left as it is, so the grid needs at
                    // least three columns for ElementAt(2).
                    this.mainGrid.ColumnDefinitions.First().Width = propertiesLength;

                    this.mainGrid.ColumnDefinitions.ElementAt(2).Width = previewLength;
                }
            }
        }

        private void SaveSettings()
        {
            this.ViewModel.UserSettings.AppConfigurationDialogWpfWidth = this.ActualWidth;
            this.ViewModel.UserSettings.AppConfigurationDialogWpfHeight = this.ActualHeight;

            // ActualWidth reflects the current layout, so this must run while the window is still
            // laid out.
            double propertiesWidth = this.mainGrid.ColumnDefinitions.First().ActualWidth;
            double previewWidth = this.mainGrid.ColumnDefinitions.ElementAt(2).ActualWidth;
            // Widths are saved as percentages of the grid, which LoadSettings reuses as star
            // weights; for example, 300 of 1200 pixels gives 25. A grid with zero width would make
            // these NaN or infinite.
            double propertiesPercentWidth = 100 * propertiesWidth / this.mainGrid.ActualWidth;
            double previewPercentWidth = 100 * previewWidth / this.mainGrid.ActualWidth;
            this.ViewModel.UserSettings.AppConfigurationDialogWpfPropertiesStarWidth = propertiesPercentWidth;
            this.ViewModel.UserSettings.AppConfigurationDialogWpfPreviewStarWidth = previewPercentWidth;
        }

        #endregion
    }

    /// <summary>
    /// Passes each call straight to Presentation.GetImageDimensions, whose results come back
    /// through the out parameters.
    /// </summary>
    public class WpfImageDimensionsProvider : ContentManager.UI.ViewModels.Apps.IImageDimensionsProvider
    {
        public void GetImageDimensions(string path, out double width, out double height)
        {
            ZalvaTro.UtilWpf.Presentation.GetImageDimensions(path, out width, out height);
        }
    }
}
