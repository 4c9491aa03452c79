/*
 * Represents one group as listed: id, description, name, links, last modification time and the ids
 * of its members. The Users rows are built on demand by LoadGroupUsers, one per known user, each
 * selected when that user is a member. UsersExpanded keeps the rows from being built twice.
 * AddUser, RemoveUser and ApplyEditGroupViewModel drop those rows so the next load rebuilds them
 * from the current ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVATRO.CloudClient.Admin;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class GroupViewModel : SubjectViewModel
{
  private string _name;
  private DateTime? _lastModified;
  private ObservableCollection<SelectedSubjectViewModel> _users = new ObservableCollection<SelectedSubjectViewModel>();
  private List<string> _userIds = new List<string>();

  public GroupViewModel(AdminCenterGroup acGroup)
    : base(acGroup.Id, acGroup.Description)
  {
    Name = acGroup.Name;
    // Missing links leave SelfLink and UsersLink null.
    SelfLink = acGroup.Links?.Self?.Href;
    UsersLink = acGroup.Links?.Users?.Href;
    LastModified = acGroup.LastModified;
    if (acGroup.UserIds == null)
      return;
    _userIds.AddRange(acGroup.UserIds);
  }

  public string Name
  {
    get => _name;
    set => SetProperty<string>(ref _name, value, nameof (Name));
  }

  public DateTime? LastModified
  {
    get => _lastModified;
    private set
    {
      if (_lastModified == value)
        return;
      _lastModified = value;
      OnPropertyChanged(nameof (LastModified));
      OnPropertyChanged("LastModifiedString");
    }
  }

  /// <summary>
  /// Null shows as N/A. Otherwise the value goes through ToLocalTime and is formatted with the
  /// current culture.
  /// </summary>
  public string LastModifiedString => !LastModified.HasValue ? "N/A" : LastModified.Value.ToLocalTime().ToString();

  public ObservableCollection<SelectedSubjectViewModel> Users => _users;

  public IEnumerable<string> UserIds => _userIds;

  public override string SelfLink { get; }

  public string UsersLink { get; }

  private bool UsersExpanded { get; set; }

  public int UserCount
  {
    // While rows are built, the count follows their selection; otherwise it counts the stored ids.
    // For ids a and b with rows built and a deselected, the count is 1.
    get => UsersExpanded ? _users.Count<SelectedSubjectViewModel>(x => x.Selected) : _userIds.Count;
  }

  public void LoadGroupUsers(IEnumerable<UserViewModel> allUsers)
  {
    ISet<string> set = new HashSet<string>(UserIds);
    if (UsersExpanded)
      return;
    UsersExpanded = true;
    foreach (UserViewModel allUser in allUsers)
    {
      SelectedSubjectViewModel ssvm = new SelectedSubjectViewModel(allUser.Id, allUser.Email, set.Contains(allUser.Id));
      _users.Add(ssvm);
    }
  }

  public void AddUser(string userId, bool selected)
  {
    ClearGroupUsers();
    // An unselected add only resets the rows.
    if (!selected)
      return;
    _userIds.Add(userId);
    OnPropertyChanged("UserCount");
  }

  public void RemoveUser(string userId)
  {
    ClearGroupUsers();
    if (!_userIds.Remove(userId))
      return;
    OnPropertyChanged("UserCount");
  }

  public void ClearGroupUsers()
  {
    _users.Clear();
    UsersExpanded = false;
  }

  public void ApplyEditGroupViewModel(GroupViewModel editvm)
  {
    Name = editvm.Name;
    Description = editvm.Description;
    LastModified = editvm.LastModified;
    // The old count is read before the rows and ids are replaced, so the change event is raised
    // only when the count differs, for example from 2 to 3.
    int userCount = UserCount;
    ClearGroupUsers();
    _userIds.Clear();
    if (editvm.UserIds != null)
      _userIds.AddRange(editvm.UserIds);
    if (UserCount == userCount)
      return;
    OnPropertyChanged("UserCount");
  }

  public override string GetName() => Name;
}
