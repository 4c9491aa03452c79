/*
 * Shared base for the user and group edit dialogs: it owns the description, the AllChecked flag
 * and two commands. OkCommand is enabled by the subclass's CanAccept and, when run, raises
 * CloseRequested. AllCheckedCommand calls HandleAllChecked.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public abstract class EditSubjectViewModel : ZalvaTro.UtilWpf.ViewModels.MvvmViewModelBase
{
  private string _description;
  private bool _allChecked;

  public abstract string Title { get; }

  public abstract string SelfLink { get; }

  protected abstract bool CanAccept();

  protected abstract void HandleAllChecked();

  public EditSubjectViewModel()
  {
    // Subclasses must call OkCommand.NotifyCanExecuteChanged whenever a value read by CanAccept
    // changes, because a RelayCommand does not re-query on its own.
    OkCommand = new RelayCommand(() => Accept(), new Func<bool>(CanAccept));
    AllCheckedCommand = new RelayCommand(new Action(HandleAllChecked));
  }

  public EditSubjectViewModel(string id, string description)
    : this()
  {
    Id = id;
    Description = description;
  }

  public event EventHandler CloseRequested;

  public string Id { get; }

  public string Description
  {
    get => _description;
    set => SetProperty<string>(ref _description, value, nameof (Description));
  }

  public bool AllChecked
  {
    get => _allChecked;
    set => SetProperty<bool>(ref _allChecked, value, nameof (AllChecked));
  }

  public IRelayCommand OkCommand { get; }

  public IRelayCommand AllCheckedCommand { get; }

  private void Accept()
  {
    // Copying the handler before the null check means a subscriber removed in between cannot lead
    // to a call on null.
    EventHandler closeRequested = CloseRequested;
    if (closeRequested == null)
      return;
    closeRequested(this, EventArgs.Empty);
  }
}
