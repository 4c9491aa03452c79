/*
 * One checkbox row in the edit dialogs: a fixed id and display name, plus a Selected flag that
 * raises change notification through SetProperty.
 */
using System.Runtime.CompilerServices;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.Admin;

public class SelectedSubjectViewModel : MvvmViewModelBase
{
  private bool _selected;

  public SelectedSubjectViewModel(string id, string name, bool selected)
  {
    Id = id;
    Name = name;
    Selected = selected;
  }

  public string Id { get; }

  public string Name { get; }

  public bool Selected
  {
    get => _selected;
    set => SetProperty<bool>(ref _selected, value, nameof (Selected));
  }
}
