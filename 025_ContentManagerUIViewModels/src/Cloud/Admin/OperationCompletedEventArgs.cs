/*
 * Carries the subject a list operation acted on and the operation type, such as Add or Edit, to
 * OperationCompleted listeners.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class OperationCompletedEventArgs : EventArgs
{
  public OperationCompletedEventArgs(SubjectViewModel viewModel, OperationType operationType)
  {
    ViewModel = viewModel;
    Operation = operationType;
  }

  public SubjectViewModel ViewModel { get; }

  public OperationType Operation { get; }
}
