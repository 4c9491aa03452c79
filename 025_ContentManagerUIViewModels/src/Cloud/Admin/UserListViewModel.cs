/*
 * Drives the user list: creating, editing, duplicating and deleting users, and resending
 * activation links. Each command follows the same path. It checks IsBusy, shows a dialog with an
 * EditUserViewModel through ShowUserDialog, and, if the handler marks the dialog accepted, calls
 * the server through the helper and then patches the shared SubjectContainer. Success is announced
 * with OperationCompleted, and any exception is caught and raised as Error with the user's email.
 * Create and Duplicate share CreateUser, which checks the author quota before posting.
 */
using ZALVATRO.CloudClient.Admin;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

#nullable enable
namespace ContentManager.UI.ViewModels.Cloud.Admin
{
    public class UserListViewModel : SubjectListViewModel
    {
        public UserListViewModel(SubjectContainer container, ZalvaTro.Base.IAccessTokenContainer tokenContainer)
            : base(container, tokenContainer)
        {
            CreateCommand = new AsyncRelayCommand(Create);
            EditCommand = new AsyncRelayCommand<object?>(Edit);
            DuplicateCommand = new AsyncRelayCommand<object?>(Duplicate);
            ResendInvitationCommand = new AsyncRelayCommand<object?>(ResendInvitation);
            ActivityCommand = new RelayCommand<string?>(ShowActivity);
        }

        public IRelayCommand DuplicateCommand { get; }
        public IRelayCommand CreateCommand { get; }
        public IRelayCommand EditCommand { get; }
        public IRelayCommand ResendInvitationCommand { get; }
        public IRelayCommand ActivityCommand { get; }

        /// <summary>
        /// Goes through the container so that every loaded user view model gets the id too.
        /// </summary>
        public void SetLoggedInUserId(string loggedInUserId)
        {
            Container.LoggedInUserId = loggedInUserId;
        }

        public event EventHandler<ShowUserDialogEventArgs>? ShowUserDialog;

        /// <summary>
        /// Returns null when no loaded user has this SelfLink.
        /// </summary>
        protected override SubjectViewModel? FindSubjectViewModelForLink(string link)
        {
            return Container.Users.FirstOrDefault(x => x.SelfLink == link);
        }

        /// <summary>
        /// The dialog is shown synchronously through the event; its handler must set
        /// IsDialogAccepted before returning for anything to be created.
        /// </summary>
        private async Task Create()
        {
            if (IsBusy) return;

            var evm = new EditUserViewModel(Container.Groups);
            var eventArgs = new ShowUserDialogEventArgs(evm);
            ShowUserDialog?.Invoke(this, eventArgs);
            if (eventArgs.IsDialogAccepted)
            {
                try
                {
                    IsBusy = true;
                    await CreateUser(eventArgs);
                }
                catch (Exception ex)
                {
                    OnError(ex, RestMethod.Post, eventArgs.ViewModel.Email);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        private async Task Edit(object? obj)
        {
            if (obj is UserViewModel uservm)
            {
                if (IsBusy) return;
                // Expands the user's group list against all current groups before the edit view
                // model is built from that user.
                uservm.LoadUserGroups(Container.Groups);
                var editUservm = new EditUserViewModel(uservm, Container.LoggedInUserId);
                var eventArgs = new ShowUserDialogEventArgs(editUservm);
                ShowUserDialog?.Invoke(this, eventArgs);
                if (eventArgs.IsDialogAccepted)
                {
                    try
                    {
                        IsBusy = true;
                        using var cts = new CancellationTokenSource();
                        // origGroups must be captured before ApplyEditUserViewModel replaces the
                        // user's group ids, or the original membership passed to EditUserGroups
                        // would be lost.
                        var origGroups = new HashSet<string>(uservm.GroupIds);
                        var newGroups = new HashSet<string>(editUservm.Groups.Where(x => x.Selected).Select(ss => ss.Id));
                        // An email change makes EditUserGroups clear every group's user list.
                        var nameChanged = uservm.Email != editUservm.Email;
                        var editedUvm = await Helper.PutUser(eventArgs.ViewModel, cts.Token);
                        uservm.ApplyEditUserViewModel(editedUvm);
                        // These two flags are taken from the dialog and override the values that
                        // ApplyEditUserViewModel copied from the server's reply.
                        uservm.IsAdministrator = editUservm.IsAdministrator;
                        uservm.IsTermsAndConditionsApprover = editUservm.IsTermsAndConditionsApprover;
                        Container.EditUserGroups(origGroups, newGroups, nameChanged, uservm.Id);
                        OnOperationCompleted(new OperationCompletedEventArgs(uservm, OperationType.Edit));
                    }
                    catch (Exception ex)
                    {
                        OnError(ex, RestMethod.Put, eventArgs.ViewModel.Email);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        private async Task Duplicate(object? obj)
        {
            if (obj is UserViewModel uservm)
            {
                if (IsBusy) return;
                uservm.LoadUserGroups(Container.Groups);
                // Blanks the email, names and description so that only the rest of the source
                // user's data carries over; the result is posted as a new user through CreateUser.
                var editUservm = new EditUserViewModel(uservm, true)
                {
                    Email = string.Empty,
                    FirstName = string.Empty,
                    LastName = string.Empty,
                    Description = string.Empty
                };
                var eventArgs = new ShowUserDialogEventArgs(editUservm);
                ShowUserDialog?.Invoke(this, eventArgs);
                if (eventArgs.IsDialogAccepted)
                {
                    try
                    {
                        IsBusy = true;
                        await CreateUser(eventArgs);
                    }
                    catch (Exception ex)
                    {
                        OnError(ex, RestMethod.Post, eventArgs.ViewModel.Email);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        private async Task ResendInvitation(object? obj)
        {
            if (obj is UserViewModel uservm)
            {
                if (IsBusy) return;
                try
                {
                    IsBusy = true;
                    using var cts = new CancellationTokenSource();
                    // Only the server is asked to resend the link; no local state changes, and
                    // success is reported as ActivationLinkSent.
                    await Helper.UserResendActivationLink(uservm.SelfLink, cts.Token);
                    OnOperationCompleted(new OperationCompletedEventArgs(uservm, OperationType.ActivationLinkSent));
                }
                catch (Exception ex)
                {
                    OnError(ex, RestMethod.Post, uservm.Email);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        private void ShowActivity(string? subjectId)
        {
            OnShowDialog(new ShowDialogEventArgs(subjectId, ShowDialogType.Activity));
        }

        /// <summary>
        /// Callers wrap this method in their own try block and IsBusy handling. If the quota check
        /// for one more user fails, no user is posted and Error is raised with PostQuota rather
        /// than an exception, so the caller's catch is not reached. On success, the view model
        /// returned by the server gets the two flags from the dialog and is registered in the
        /// container, which links it to its groups.
        /// </summary>
        private async Task CreateUser(ShowUserDialogEventArgs eventArgs)
        {
            using var cts = new CancellationTokenSource();
            var res = await Helper.CheckAuthorQuota(1, cts.Token);
            if (res)
            {
                var uvm = await Helper.PostUser(eventArgs.ViewModel, cts.Token);
                uvm.IsTermsAndConditionsApprover = eventArgs.ViewModel.IsTermsAndConditionsApprover;
                uvm.IsAdministrator = eventArgs.ViewModel.IsAdministrator;
                Container.AddUser(uvm);
                OnOperationCompleted(new OperationCompletedEventArgs(uvm, OperationType.Add));
            }
            else
            {
                OnError(RestMethod.Post, eventArgs.ViewModel.Email, OperationError.PostQuota);
            }
        }
    }
}
