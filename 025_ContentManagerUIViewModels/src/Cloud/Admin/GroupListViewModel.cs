/*
 * Runs the create, edit and duplicate group flows for the group list. Each command returns early
 * while IsBusy, builds an EditGroupViewModel, and raises ShowGroupDialog synchronously so the view
 * can show the dialog and set IsDialogAccepted. Only an accepted dialog leads to a POST or PUT
 * through Helper. After that the shared Container is updated and OperationCompleted is raised. Any
 * exception goes to OnError with the method and group name, and IsBusy is cleared in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using ZALVATRO.CloudClient.Admin;
using IAccessTokenContainer = ZalvaTro.Base.IAccessTokenContainer;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class GroupListViewModel : SubjectListViewModel
{
  public event EventHandler<ShowGroupDialogEventArgs> ShowGroupDialog;

  public GroupListViewModel(SubjectContainer container, IAccessTokenContainer tokenContainer)
    : base(container, tokenContainer)
  {
    CreateCommand = new AsyncRelayCommand(new Func<Task>(Create));
    EditCommand = new AsyncRelayCommand<object>(new Func<object, Task>(Edit));
    DuplicateCommand = new AsyncRelayCommand<object>(new Func<object, Task>(Duplicate));
  }

  protected override SubjectViewModel FindSubjectViewModelForLink(string link)
  {
    // Matches by SelfLink with ordinal string equality and returns null when no group has that
    // link.
    return Container.Groups.FirstOrDefault<GroupViewModel>(x => x.SelfLink == link);
  }

  public IRelayCommand CreateCommand { get; }

  private async Task Create()
  {
    if (IsBusy)
      return;
    // Every user in the container appears in the dialog, all unselected.
    EditGroupViewModel vm = new EditGroupViewModel(Container.Users);
    ShowGroupDialogEventArgs showGroupDialog = new ShowGroupDialogEventArgs(vm);
    EventHandler<ShowGroupDialogEventArgs> handler = ShowGroupDialog;
    if (handler != null)
      handler(this, showGroupDialog);
    // Without a subscriber, IsDialogAccepted stays false and nothing is sent.
    if (showGroupDialog.IsDialogAccepted)
    {
      try
      {
        IsBusy = true;
        using (CancellationTokenSource cts = new CancellationTokenSource())
        {
          GroupViewModel groupViewModel = await Helper.PostGroup(showGroupDialog.ViewModel, cts.Token);
          Container.AddGroup(groupViewModel);
          OnOperationCompleted(new OperationCompletedEventArgs(groupViewModel, OperationType.Add));
        }
      }
      catch (Exception ex)
      {
        OnError(ex, RestMethod.Post, showGroupDialog.ViewModel.Name);
      }
      finally
      {
        IsBusy = false;
      }
    }
  }

  public IRelayCommand EditCommand { get; }

  private async Task Edit(object obj)
  {
    if (obj is GroupViewModel groupvm)
    {
      if (IsBusy)
        return;
      // Builds the group's user rows from the container's users so the edit dialog can show
      // membership. It does nothing if the rows are already built.
      groupvm.LoadGroupUsers(Container.Users);
      EditGroupViewModel vm = new EditGroupViewModel(groupvm);
      ShowGroupDialogEventArgs showGroupDialog = new ShowGroupDialogEventArgs(vm);
      EventHandler<ShowGroupDialogEventArgs> handler = ShowGroupDialog;
      if (handler != null)
        handler(this, showGroupDialog);
      if (showGroupDialog.IsDialogAccepted)
      {
        try
        {
          IsBusy = true;
          using (CancellationTokenSource cts = new CancellationTokenSource())
          {
            // Both sets and nameChanged are taken before the PUT, because ApplyEditGroupViewModel
            // replaces the Name and member ids of groupvm, after which the old values are gone.
            ISet<string> origUsers = new HashSet<string>(groupvm.UserIds);
            ISet<string> newUsers = new HashSet<string>(vm.Users.Where<SelectedSubjectViewModel>(x => x.Selected).Select<SelectedSubjectViewModel, string>(ss => ss.Id));
            bool nameChanged = groupvm.Name != vm.Name;
            GroupViewModel groupViewModel = await Helper.PutGroup(showGroupDialog.ViewModel, cts.Token);
            groupvm.ApplyEditGroupViewModel(groupViewModel);
            // The container receives the member sets from before and after the edit, together with
            // the name-changed flag and the group id.
            Container.EditGroupUsers(origUsers, newUsers, nameChanged, groupvm.Id);
            // The updated existing instance is reported rather than the object returned by the
            // PUT.
            OnOperationCompleted(new OperationCompletedEventArgs(groupvm, OperationType.Edit));
          }
        }
        catch (Exception ex)
        {
          OnError(ex, RestMethod.Put, showGroupDialog.ViewModel.Name);
        }
        finally
        {
          IsBusy = false;
        }
      }
    }
  }

  public IRelayCommand DuplicateCommand { get; }

  private async Task Duplicate(object obj)
  {
    if (obj is GroupViewModel groupVM)
    {
      if (IsBusy)
        return;
      groupVM.LoadGroupUsers(Container.Users);
      // The copy keeps the source group's user selection, but name and description are cleared, so
      // a new name must be entered before OK is enabled.
      EditGroupViewModel vm = new EditGroupViewModel(groupVM);
      vm.Name = string.Empty;
      vm.Description = string.Empty;
      ShowGroupDialogEventArgs showGroupDialog = new ShowGroupDialogEventArgs(vm);
      EventHandler<ShowGroupDialogEventArgs> handler = ShowGroupDialog;
      if (handler != null)
        handler(this, showGroupDialog);
      if (showGroupDialog.IsDialogAccepted)
      {
        try
        {
          IsBusy = true;
          using (CancellationTokenSource cts = new CancellationTokenSource())
          {
            // Posting creates a separate group; the source group is left as it was apart from its
            // built user rows.
            GroupViewModel groupViewModel = await Helper.PostGroup(showGroupDialog.ViewModel, cts.Token);
            Container.AddGroup(groupViewModel);
            OnOperationCompleted(new OperationCompletedEventArgs(groupViewModel, OperationType.Add));
          }
        }
        catch (Exception ex)
        {
          OnError(ex, RestMethod.Post, showGroupDialog.ViewModel.Name);
        }
        finally
        {
          IsBusy = false;
        }
      }
    }
  }
}
