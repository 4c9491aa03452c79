/*
 * Event argument that carries the single subject view model an event concerns.
 */
using System;

#nullable enable
namespace ContentManager.UI.ViewModels.Cloud.Admin
{
    public class SubjectViewModelEventArgs : EventArgs
    {
        public SubjectViewModelEventArgs(SubjectViewModel vm) => ViewModel = vm;
        public SubjectViewModel ViewModel { get; }
    }
}
