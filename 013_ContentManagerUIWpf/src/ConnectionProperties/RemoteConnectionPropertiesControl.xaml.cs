/*
 * Edits a set of inherited connection properties. When the cloud option is selected, the user can
 * pick a cloud folder, whose id and full name become the connection's CloudPathId and Path. The
 * cloud browsing view model is built only on first use, from whatever CloudSettings holds at that
 * moment, and its errors are shown in message boxes. On load, a stored cloud folder id is looked
 * up again so the shown path follows the folder's current full name.
 */
using ContentManager.UI.Shared;
using ContentManager.Util;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.ViewModels.ConnectionProperties;
using ZalvaTro.Download;
using Signage;
using System.IO;
using System;
using ZALVATRO.CloudClient.ContentLibrary;
using ContentManager.UI.Wpf.Cloud.ContentLibrary;
using ContentManager.UI.Shared.Settings;

namespace ContentManager.UI.Wpf.ConnectionProperties
{
    public partial class RemoteConnectionPropertiesControl : INotifyPropertyChanged
    {
        private InheritedConnectionPropertiesViewModel _viewModel;
        private ItemBrowseDialogViewModel _cloudViewModel;
        
        public RemoteConnectionPropertiesControl()
		{
			InitializeComponent();
			// The view model is built from the layer factory in the static download service
			// settings, so those settings are read when this control is constructed.
			ViewModel = new InheritedConnectionPropertiesViewModel(Signage.Settings.DownloadService.DownloadContext.LayerFactory);
            
            this.Loaded += RemoteConnectionPropertiesControl_Loaded;
		}

        private async void RemoteConnectionPropertiesControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The lookup is skipped when cloud is not selected or no folder id is stored.
            if (ViewModel.IsCloudSelected && !string.IsNullOrWhiteSpace(ViewModel.CloudPathId))
            {
                FolderViewModel folder = await CloudViewModel.ControlViewModel.GetFolderAsync(ViewModel.CloudPathId);
                // If the lookup returns null, both CloudPathId and Path are cleared.
                ViewModel.CloudPathId = folder?.ItemId;
                ViewModel.Path = folder?.FullName;
            }
        }

        private async void CloudBrowseButton_Click(object sender, EventArgs e)
        {
            // Preselects the folder that is stored now, so the dialog opens on it.
            await CloudViewModel.ControlViewModel.SelectItemAsync(new ItemMetadata() { ItemType = ItemType.Folder, ItemId = ViewModel.CloudPathId });
            bool? result = new ItemBrowseDialog(CloudViewModel).ShowDialog();
            // ShowDialog gives null or false when the dialog is closed without accepting, and only
            // true updates the connection.
            if (result == true)
            {
                ItemViewModelBase itemViewModel = CloudViewModel.ControlViewModel.SelectedItem;
                ViewModel.CloudPathId = itemViewModel.ItemId;
                ViewModel.Path = itemViewModel.FullName;
            }
        }

        public InheritedConnectionPropertiesViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (_viewModel != value)
                {
                    _viewModel = value;
                    this.DataContext = _viewModel;
                    this.RaisePropertyChanged("ViewModel");
                }
            }
        }

        private ItemBrowseDialogViewModel CloudViewModel
        {
            get
            {
                // Because the view model is created lazily, CloudSettings has to be assigned
                // before the first browse or load lookup; later changes to CloudSettings do not
                // reach the cached view model.
                if (_cloudViewModel == null)
                {
                    _cloudViewModel = new ItemBrowseDialogViewModel(true, CloudSettings);
                    _cloudViewModel.ControlViewModel.Error += CloudViewModel_Error;
                }

                return _cloudViewModel;
            }
        }

        private void CloudViewModel_Error(object? sender, FieldEventArgs<string> e)
        {
            MessageBox.Show(e.Value,
                                    "Error",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
        }

        /// <summary>
        /// Read only at the moment the cloud view model is first created.
        /// </summary>
        public CloudAccessSettings? CloudSettings { get; set; }

        #region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(string propertyName)
        {
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion INotifyPropertyChanged Members
    }
}
