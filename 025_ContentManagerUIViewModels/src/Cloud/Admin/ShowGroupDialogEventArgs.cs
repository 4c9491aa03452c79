/*
 * Dialog request event data typed to the group edit view model.
 */
namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class ShowGroupDialogEventArgs : ShowSubjectDialogEventArgs<EditGroupViewModel>
{
  public ShowGroupDialogEventArgs(EditGroupViewModel groupViewModel)
    : base(groupViewModel)
  {
  }
}
