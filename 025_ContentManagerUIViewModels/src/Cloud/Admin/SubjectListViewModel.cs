/*
 * Supplies the shared base for the user and group list screens: the subject base class, the event
 * argument types, and a list view model that wires the delete, close, permissions and history
 * commands. The list view model owns no data itself; it reads and changes the SubjectContainer and
 * reaches the server through the container's helper. The view is driven through events: ShowDialog
 * asks for a dialog, Deleting lets the view veto a delete, OperationCompleted and Error report
 * outcomes, and CloseRequested asks the view to close. IsBusy stops a second server operation from
 * starting while one is running.
 */
using CommunityToolkit.Mvvm.Input;
using ZALVATRO.CloudClient.Admin;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

#nullable enable
namespace ContentManager.UI.ViewModels.Cloud.Admin
{
    public enum ShowDialogType
    {
        None, Activity, Permissions, History
    }

    public enum OperationType
    {
        Add, Copy, Edit, ActivationLinkSent, Delete
    }

    public class OperationCompletedEventArgs : EventArgs
    {
        public OperationCompletedEventArgs(SubjectViewModel? vm, OperationType type)
        {
            Type = type;
            ViewModel = vm;
        }

        public OperationType Type { get; }
        public SubjectViewModel? ViewModel { get; }
    }

    public class ShowDialogEventArgs : EventArgs
    {
        public ShowDialogEventArgs(string? subjectId, ShowDialogType dialogType)
        {
            SubjectId = subjectId;
            DialogType = dialogType;
        }

        public string? SubjectId { get; }
        public ShowDialogType DialogType { get; }
    }

    /// <summary>
    /// Handlers of Deleting set Canceled to true to stop the delete before any server call is made.
    /// </summary>
    public class DeletingEventArgs : SubjectViewModelEventArgs
    {
        public DeletingEventArgs(SubjectViewModel vm) : base(vm) { }

        public bool Canceled { get; set; } = false;
    }

    /// <summary>
    /// Id is fixed at construction. GetName supplies the name used in error messages, and SelfLink
    /// gives the server address used for deletion.
    /// </summary>
    public abstract class SubjectViewModel : MvvmViewModelBase
    {
        public SubjectViewModel(string id, string? description)
        {
            Id = id;
            Description = description;
        }

        private string? _description;

        public string Id { get; }
        public string? Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
        public abstract string SelfLink { get; }
        public abstract string GetName();
    }

    public abstract class SubjectListViewModel : MvvmViewModelBase
    {
        public SubjectListViewModel(SubjectContainer container, ZalvaTro.Base.IAccessTokenContainer tokenContainer)
        {
            Helper = container.Helper;
            Container = container;
            TokenContainer = tokenContainer;
            DeleteCommand = new AsyncRelayCommand<object?>(Delete);
            CloseCommand = new RelayCommand(Close);
            PermissionsCommand = new RelayCommand<string?>(ShowPermissions);
            HistoryCommand = new RelayCommand<string?>(ShowHistory);
        }

        protected abstract SubjectViewModel? FindSubjectViewModelForLink(string link);

        protected ZalvaTro.Base.IAccessTokenContainer TokenContainer { get; }
        protected IAdminCenterHelper Helper { get; }
        protected SubjectContainer Container { get; }

        /// <summary>
        /// Falls back to Guid.Empty when the null-conditional access yields null.
        /// </summary>
        public Guid CompanyId => Helper?.CompanyId ?? Guid.Empty;
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand CloseCommand { get; }
        public IRelayCommand PermissionsCommand { get; }
        public IRelayCommand HistoryCommand { get; }

        public ObservableCollection<UserViewModel> Users => Container.Users;
        public ObservableCollection<GroupViewModel> Groups => Container.Groups;

        public event EventHandler<ShowDialogEventArgs>? ShowDialog;
        protected void OnShowDialog(ShowDialogEventArgs args)
        {
            ShowDialog?.Invoke(this, args);
        }

        public event EventHandler<OperationCompletedEventArgs>? OperationCompleted;
        protected virtual void OnOperationCompleted(OperationCompletedEventArgs args)
        {
            OperationCompleted?.Invoke(this, args);
        }

        public event EventHandler<OperationErrorEventArgs>? Error;
        /// <summary>
        /// Reports a failure the code detected itself; it carries the OperationError and no
        /// exception.
        /// </summary>
        protected void OnError(RestMethod method, string entityName, OperationError opError)
        {
            Error?.Invoke(this, new OperationErrorEventArgs(method, entityName, opError));
        }

        /// <summary>
        /// Reports a thrown exception, and the error kind is always OperationError.Unknown.
        /// </summary>
        protected void OnError(Exception ex, RestMethod method, string? entityName = null)
        {
            Error?.Invoke(this, new OperationErrorEventArgs(ex, method, entityName, OperationError.Unknown));
        }

        public event EventHandler<DeletingEventArgs>? Deleting;
        protected void OnDeleting(DeletingEventArgs args)
        {
            Deleting?.Invoke(this, args);
        }

        /// <summary>
        /// Deletion runs only for a subject view model, only while nothing else is busy, and only
        /// if no Deleting handler has canceled it. The server item is deleted first, and the
        /// container is changed only when that call succeeds. A failed call therefore leaves the
        /// lists intact and raises Error with the subject's name instead.
        /// </summary>
        private async Task Delete(object? obj)
        {
            if (obj is SubjectViewModel vm && !IsBusy)
            {
                var args = new DeletingEventArgs(vm);
                OnDeleting(args);
                if (args.Canceled) return;


                try
                {
                    IsBusy = true;
                    // The token source is never canceled here; it only supplies the token that the
                    // helper call takes.
                    using var cancelToken = new System.Threading.CancellationTokenSource();
                    await Helper.DeleteItem(vm.SelfLink, cancelToken.Token);
                    Container.DeleteSubject(vm);
                    OnOperationCompleted(new OperationCompletedEventArgs(vm, OperationType.Delete));
                }
                catch (Exception ex)
                {
                    OnError(ex, RestMethod.Delete, vm.GetName());
                }
                finally
                {
                    // Reset in finally so that a failure does not leave every command blocked.
                    IsBusy = false;
                }
            }
        }

        private bool _isBusy;
        /// <summary>
        /// Commands return early while this is true, which stops a second server operation from
        /// starting while one is in progress.
        /// </summary>
        protected bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public void ShowPermissions(string? subjectId)
        {
            OnShowDialog(new ShowDialogEventArgs(subjectId, ShowDialogType.Permissions));
        }

        public void ShowHistory(string? subjectId)
        {
            OnShowDialog(new ShowDialogEventArgs(subjectId, ShowDialogType.History));
        }

        public event EventHandler? CloseRequested;

        private void Close()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
