/*
 * Event data naming the subject view model being deleted, with a settable Canceled flag for
 * handlers.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class DeletingEventArgs : EventArgs
{
    public DeletingEventArgs(SubjectViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public SubjectViewModel ViewModel { get; }

    public bool Canceled { get; set; }
}
