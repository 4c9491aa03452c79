/*
 * Backs the create and edit user dialog: names, email, the administrator and terms-and-conditions
 * flags, the license type and one selectable row per group. The two public edit constructors
 * funnel into a private one. The group-list constructor starts a new author whose names are
 * editable. Email is checked both for display, through the IDataErrorInfo indexer, and for
 * OkCommand, through CanAccept, and both use IsEmailValid. Group rows drive AllChecked as in the
 * group dialog, and AsAdminCenterEditUser builds the payload with the ids of the selected groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class EditUserViewModel : EditSubjectViewModel, IDataErrorInfo
{
  private string _firstName;
  private string _lastName;
  private string _email;
  private bool _isAdministrator;
  private bool _isTermsAndConditionsApprover;

  public override string Title { get; } = "Create User";

  public ObservableCollection<SelectedSubjectViewModel> Groups { get; } = new ObservableCollection<SelectedSubjectViewModel>();

  public EditUserViewModel(IEnumerable<GroupViewModel> groups)
  {
    foreach (GroupViewModel group in groups)
      AddGroup(group.Id, group.Name, false);
    // A new user starts with the AUTHOR license and AllChecked false, since no group row is
    // selected.
    LicenseType = "AUTHOR";
    CanEditNamesAndEmail = true;
  }

  public EditUserViewModel(UserViewModel userViewModel, string loggedInUserId)
    : this(userViewModel, loggedInUserId, false)
  {
  }

  public EditUserViewModel(UserViewModel userViewModel, bool forceAllowEditNamesAndEmail)
    : this(userViewModel, null, forceAllowEditNamesAndEmail)
  {
  }

  /// <summary>
  /// Names and email are editable only when forced or when the user's IsZalvatroProvider is true.
  /// IsLoggedInUser is false when no id is given.
  /// </summary>
  private EditUserViewModel(UserViewModel userViewModel, string loggedInUserId, bool forceAllowEditNamesAndEmail)
    : base(userViewModel.Id, userViewModel.Description)
  {
    FirstName = userViewModel.FirstName;
    LastName = userViewModel.LastName;
    Email = userViewModel.Email;
    IsAdministrator = userViewModel.IsAdministrator;
    IsTermsAndConditionsApprover = userViewModel.IsTermsAndConditionsApprover;
    SelfLink = userViewModel.SelfLink;
    LicenseType = userViewModel.LicenseType;
    Title = "Edit User";
    bool allChecked = true;
    foreach (SelectedSubjectViewModel group in userViewModel.Groups)
    {
      AddGroup(group.Id, group.Name, group.Selected);
      allChecked &= group.Selected;
    }
    AllChecked = allChecked;
    CanEditNamesAndEmail = forceAllowEditNamesAndEmail || userViewModel.IsZalvatroProvider;
    // The match is ordinal and case-sensitive. A null or blank id gives false, so
    // IsAdministratorEnabled then depends on the license alone.
    IsLoggedInUser = !string.IsNullOrWhiteSpace(loggedInUserId) && loggedInUserId.Equals(userViewModel.Id, StringComparison.Ordinal);
  }

  private void AddGroup(string id, string name, bool selected)
  {
    SelectedSubjectViewModel group = new SelectedSubjectViewModel(id, name, selected);
    ((INotifyPropertyChanged) group).PropertyChanged += new PropertyChangedEventHandler(EditSsvm_PropertyChanged);
    Groups.Add(group);
  }

  private void EditSsvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (!(sender is SelectedSubjectViewModel) || !(e.PropertyName == "Selected"))
      return;
    AllChecked = Groups.All(x => x.Selected);
  }

  public string FirstName
  {
    get => _firstName;
    set
    {
      if (!SetProperty(ref _firstName, value, nameof (FirstName)))
        return;
      OkCommand.NotifyCanExecuteChanged();
    }
  }

  public string LastName
  {
    get => _lastName;
    set
    {
      if (!SetProperty(ref _lastName, value, nameof (LastName)))
        return;
      OkCommand.NotifyCanExecuteChanged();
    }
  }

  public string Email
  {
    get => _email;
    set
    {
      if (!SetProperty(ref _email, value, nameof (Email)))
        return;
      OkCommand.NotifyCanExecuteChanged();
    }
  }

  /// <summary>
  /// Only the Email column can report an error. A blank email reports none here even though
  /// CanAccept still rejects it. An empty string means no error.
  /// </summary>
  public string this[string columnName]
  {
    get
    {
      string str = string.Empty;
      if (columnName == "Email" && !string.IsNullOrWhiteSpace(Email) && !IsEmailValid())
        str = "invalid email";
      return str;
    }
  }

  /// <summary>
  /// Returns false for blank input or more than 100 characters before any regex runs. The part
  /// after the first @ is converted to its ASCII form with IdnMapping and written back to Email, so
  /// the pattern sees, and the dialog shows, the ASCII domain. Because the setter notifies only on
  /// change, a repeat call from CanAccept stores the same value and stops. A timeout, or an
  /// ArgumentException from the mapping, gives false.
  /// </summary>
  public bool IsEmailValid()
  {
    if (string.IsNullOrWhiteSpace(Email))
      return false;
    if (Email.Length > 100)
      return false;
    string DomainMapper(Match match)
    {
      return match.Groups[1].Value + new IdnMapping().GetAscii(match.Groups[2].Value);
    }
    try
    {
      Email = Regex.Replace(Email, "(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200.0));
    }
    catch (RegexMatchTimeoutException)
    {
      return false;
    }
    catch (ArgumentException)
    {
      return false;
    }
    try
    {
      // The pattern accepts a quoted local part, or an unquoted one ending in a letter or digit
      // before the @. The domain is either a bracketed dotted-number literal or a series of dotted
      // labels. Matching ignores case and has a 250 ms limit.
      return Regex.IsMatch(Email, "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z!#\\$%&'\\*\\+\\-/=\\?\\^_`\\{\\|}~]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,18}[a-z0-9]))$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250.0));
    }
    catch (RegexMatchTimeoutException)
    {
      return false;
    }
  }

  /// <summary>
  /// No object-level error is reported; only the indexer gives messages.
  /// </summary>
  public string Error => null;

  public bool IsAdministrator
  {
    get => _isAdministrator;
    set
    {
      if (_isAdministrator == value)
        return;
      _isAdministrator = value;
      // Granting administrator also grants terms-and-conditions approval; revoking it leaves that
      // flag as it was.
      if (value)
        IsTermsAndConditionsApprover = true;
      OnPropertyChanged(nameof (IsAdministrator));
    }
  }

  public bool IsTermsAndConditionsApprover
  {
    get => _isTermsAndConditionsApprover;
    set => SetProperty(ref _isTermsAndConditionsApprover, value, nameof (IsTermsAndConditionsApprover));
  }

  /// <summary>
  /// This is false for a non-author license, and false for an administrator who is the logged-in
  /// user, so that user cannot clear their own flag here. An author editing another administrator
  /// gets true.
  /// </summary>
  public bool IsAdministratorEnabled => IsAuthor && (!IsAdministrator || !IsLoggedInUser);

  public override string SelfLink { get; }

  public AdminCenterEditUser AsAdminCenterEditUser()
  {
    return new AdminCenterEditUser()
    {
      FirstName = FirstName,
      LastName = LastName,
      Email = Email,
      Description = Description,
      IsAdministrator = IsAdministrator,
      IsTermsAndConditionsApprover = IsTermsAndConditionsApprover,
      LicenseType = LicenseType,
      Groups = Groups?.Where<SelectedSubjectViewModel>(s => s.Selected).Select<SelectedSubjectViewModel, string>(x => x.Id).ToArray<string>() ?? new string[0]
    };
  }

  protected override bool CanAccept()
  {
    // The FirstName, LastName and Email setters each notify OkCommand, so this re-runs whenever
    // one of them changes.
    return !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName) && IsEmailValid();
  }

  protected override void HandleAllChecked()
  {
    bool allChecked = AllChecked;
    foreach (SelectedSubjectViewModel group in Groups)
      group.Selected = allChecked;
  }

  public bool CanEditNamesAndEmail { get; }

  public string LicenseType { get; }

  private bool IsLoggedInUser { get; }

  private bool IsAuthor => ZalvatroCloudUtils.IsAuthor(LicenseType);
}
