/*
 * Backs the create and edit group dialog: a group name, the inherited description, and one
 * selectable row per user. The creating constructor lists the given users unselected. The editing
 * constructor copies the group's rows with their selection and sets AllChecked only if every row
 * is selected. Each row is subscribed so a change to Selected recomputes AllChecked, and
 * HandleAllChecked pushes AllChecked back onto all rows. AsAdminCenterEditGroup turns the state
 * into the request payload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ZALVATRO.CloudClient.Admin;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class EditGroupViewModel : EditSubjectViewModel
{
  private string _name;
  private ObservableCollection<SelectedSubjectViewModel> _users = new ObservableCollection<SelectedSubjectViewModel>();
  public override string Title { get; } = "Create Group";

  public EditGroupViewModel(IEnumerable<UserViewModel> users)
  {
    foreach (UserViewModel userViewModel in users)
      AddUser(userViewModel.Id, userViewModel.Email, false);
  }

  public EditGroupViewModel(GroupViewModel groupViewModel)
    : base(groupViewModel.Id, groupViewModel.Description)
  {
    // OkCommand already exists at this point because the base constructor chain runs the
    // parameterless base constructor first, so the Name setter can notify it.
    Name = groupViewModel.Name;
    SelfLink = groupViewModel.SelfLink;
    Title = "Edit Group";
    bool allChecked = true;
    foreach (SelectedSubjectViewModel user in groupViewModel.Users)
    {
      AddUser(user.Id, user.Name, user.Selected);
      // An empty user list leaves allChecked true; rows selected as true and false give false.
      allChecked &= user.Selected;
    }
    AllChecked = allChecked;
  }

  private void AddUser(string id, string name, bool selected)
  {
    SelectedSubjectViewModel ssvm = new SelectedSubjectViewModel(id, name, selected);
    ((System.ComponentModel.INotifyPropertyChanged) ssvm).PropertyChanged += new PropertyChangedEventHandler(EditSsvm_PropertyChanged);
    _users.Add(ssvm);
  }

  private void EditSsvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (!(sender is SelectedSubjectViewModel) || !(e.PropertyName == "Selected"))
      return;
    // Rows changed by HandleAllChecked also raise this, so AllChecked is recomputed once per row
    // and ends equal to the value that was pushed.
    AllChecked = Users.All<SelectedSubjectViewModel>(x => x.Selected);
  }

  public ObservableCollection<SelectedSubjectViewModel> Users => _users;

  public string Name
  {
    get => _name;
    set
    {
      if (!SetProperty<string>(ref _name, value, nameof (Name)))
        return;
      OkCommand.NotifyCanExecuteChanged();
    }
  }

  public override string SelfLink { get; }

  public AdminCenterEditGroup AsAdminCenterEditGroup()
  {
    return new AdminCenterEditGroup()
    {
      Name = Name,
      Description = Description,
      Users = Users?.Where<SelectedSubjectViewModel>(s => s.Selected).Select<SelectedSubjectViewModel, string>(x => x.Id).ToArray<string>() ?? new string[0]
    };
  }

  protected override bool CanAccept() => !string.IsNullOrWhiteSpace(Name);

  protected override void HandleAllChecked()
  {
    bool allChecked = AllChecked;
    foreach (SelectedSubjectViewModel user in Users)
      user.Selected = allChecked;
  }
}
