/*
 * Carries an edit view model to the dialog. The handler sets IsDialogAccepted, which otherwise
 * stays false.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class ShowSubjectDialogEventArgs<T> : EventArgs
{
  public ShowSubjectDialogEventArgs(T subjectViewModel) => ViewModel = subjectViewModel;

  public T ViewModel { get; }

  public bool IsDialogAccepted { get; set; }
}
