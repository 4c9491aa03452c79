/*
 * Dialog request event data typed to the user edit view model.
 */
namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class ShowUserDialogEventArgs : ShowSubjectDialogEventArgs<EditUserViewModel>
{
  public ShowUserDialogEventArgs(EditUserViewModel userViewModel)
    : base(userViewModel)
  {
  }
}
