/*
 * Holds the state of the parameter import dialog. The state covers whether to import from the
 * variables report or from a file, the bulk name and value checkboxes, and the chosen file path.
 * The view model never opens windows itself. It raises events carrying DialogEventArgs or
 * SaveConfigurableAppEventArgs, lets handlers fill in DialogResult, and reads the result back
 * after the call returns. Fetch loads the variables report only until its completion callback sets
 * IsSelectedEnabled. After a confirmed dialog, ParameterListViewModel reads IsFromVariables,
 * Variables.ReportItems, IsFromFile and FilePath.
 */
using ContentManager.UI.ViewModels.Variables;
using Infragistics.Undo;
using System;
using System.IO;
using System.IO.Compression;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Cloud.Apps.Serialization;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps {
    /// <summary>
    /// View model for importing parameters into the appmaker.
    /// </summary>
    public class ParameterImportViewModel : CloudAppViewModelBase {
        /* FIELDS */
        private string _filePath;
        private bool _isFromFile;
        private bool _isNameSelected;
        private bool _isSelectedEnabled;
        /// <summary>
        /// Importing from variables, with each item's value included, is the mode preselected when
        /// the dialog first opens.
        /// </summary>
        private bool _isFromVariables = true;
        private bool _isValueSelected = true;
        /* CONSTRUCTOR */
        public ParameterImportViewModel(CloudAppSettings settings) : base(settings) {
            // The report's ReportItems are what the bulk checkboxes below toggle and what the list
            // view model turns into parameters on import.
            Variables = new VariablesReportViewModel(settings.Context.DataHelper, settings.OriginalApp);

            // Wire up commands
            CloseCommand = new RelayCommand<bool>(Close);
            CloseVariablesCommand = new RelayCommand<bool>(CloseVariables);
            SelectVariablesCommand = new RelayCommand(SelectVariables);
            SelectFileCommand = new RelayCommand(SelectFile);
        }
        /* PUBLIC PROPERTIES */
        [UndoIgnoreProperty]
        public bool IsFromVariables {
            get => _isFromVariables;
            set => Set(ref _isFromVariables, value);
        }
        public VariablesReportViewModel Variables { get; }
        /// <summary>
        /// These dialog-only flags are marked with UndoIgnoreProperty so the undo manager ignores
        /// them, and toggling options does not create undo entries.
        /// </summary>
        [UndoIgnoreProperty]
        public bool IsSelectedEnabled {
            // Stays false until the variables fetch started by Fetch calls back, so selection can
            // only be enabled once report items exist.
            get => _isSelectedEnabled;
            set => Set(ref _isSelectedEnabled, value);
        }
        [UndoIgnoreProperty]
        public bool IsNameSelected {
            get => _isNameSelected;
            set {
                // Bulk toggle runs only when Set reports a change, and then overwrites every
                // item's individual selection with the new value.
                if (Set(ref _isNameSelected, value)) {
                    foreach (var item in Variables.ReportItems) {
                        item.IsSelected = value;
                    }
                }
            }
        }
        [UndoIgnoreProperty]
        public bool IsValueSelected {
            get => _isValueSelected;
            set {
                if (Set(ref _isValueSelected, value)) {
                    foreach (var item in Variables.ReportItems) {
                        // Only items already selected get the value flag. Unselected items keep
                        // theirs, and import ignores them anyway because it checks IsSelected
                        // first.
                        if (item.IsSelected)
                            item.IsValueSelected = value;
                    }
                }
            }
        }
        [UndoIgnoreProperty]
        public bool IsFromFile {
            get => _isFromFile;
            set => Set(ref _isFromFile, value);
        }
        [UndoIgnoreProperty]
        public string FilePath {
            get => _filePath;
            set => Set(ref _filePath, value);
        }
        public IRelayCommand CloseCommand { get; }
        public IRelayCommand CloseVariablesCommand { get; }
        public IRelayCommand SelectVariablesCommand { get; }
        public IRelayCommand SelectFileCommand { get; }
        /* EVENTS */
        public event EventHandler<DialogEventArgs> ShowVariablesDialogRequested;
        protected void OnShowVariablesDialogRequested(DialogEventArgs e) {
            ShowVariablesDialogRequested?.Invoke(this, e);
        }
        public event EventHandler<SaveConfigurableAppEventArgs> ShowOpenFileDialogRequested;
        protected void OnShowOpenFileDialogRequested(SaveConfigurableAppEventArgs e) {
            ShowOpenFileDialogRequested?.Invoke(this, e);
        }
        public event EventHandler<FieldEventArgs<bool>> CloseRequested;
        protected void OnCloseRequested(FieldEventArgs<bool> e) {
            CloseRequested?.Invoke(this, e);
        }
        /* METHODS */
        private void Close(bool result) {
            OnCloseRequested(FieldEventArgs.Create(result));
        }
        public event EventHandler<FieldEventArgs<bool>> CloseVariablesRequested;
        protected void OnCloseVariablesRequested(FieldEventArgs<bool> e) {
            CloseVariablesRequested?.Invoke(this, e);
        }
        private void CloseVariables(bool result) {
            OnCloseVariablesRequested(FieldEventArgs.Create(result));
        }
        private void SelectVariables() {
            // Handlers set DialogResult on this shared object during the synchronous invoke. If no
            // handler sets it to true, the import dialog stays open.
            var dialogResult = new DialogEventArgs();
            OnShowVariablesDialogRequested(dialogResult);
            if (dialogResult.DialogResult == true) {
                Close(true);
            }
        }
        private void SelectFile() {
            // The current FilePath is passed in so the file dialog can start from the previous
            // choice. The app name is asserted non-null with the null-forgiving operator.
            var dialogResult = new SaveConfigurableAppEventArgs(Settings.OriginalApp.Name!) { SavedFilePath = FilePath };
            OnShowOpenFileDialogRequested(dialogResult);
            if (dialogResult.DialogResult == true) {
                // The path is stored only on a confirmed pick, so cancelling keeps the earlier
                // value.
                FilePath = dialogResult.SavedFilePath;
                Close(true);
            }
        }
        public void Fetch() {
            // Repeat calls after a completed fetch do nothing. Until the callback has run,
            // IsSelectedEnabled is still false and another call starts the fetch again.
            if (!IsSelectedEnabled) {
                Variables.FetchResourcesAndVariables(() => IsSelectedEnabled = true);
            }
        }
    }
}
