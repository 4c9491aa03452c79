/*
 * Groups parameter editors under a header and keeps HasVisibleParameters true while at least one
 * of them is visible. It subscribes to every parameter's PropertyChanged in the constructor and
 * recomputes the flag whenever an IsVisible change is reported. Cleanup detaches those handlers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Apps;

public class AppParameterGroupViewModel : MvvmViewModelBase
{
    private bool _hasVisibleParameters;

    public AppParameterGroupViewModel(string header, IEnumerable<AppParameterViewModel> parameters)
    {
        Header = header;
        // The parameters are copied into a list, so the group's membership is fixed after
        // construction.
        Parameters = new List<AppParameterViewModel>(parameters);
            
        foreach (var param in parameters)
        {
            param.PropertyChanged += AppParameterViewModel_PropertyChanged;
        }

        HasVisibleParameters = Parameters.Any(x => x.IsVisible);
    }

    public string Header
    {
        get;
        private set;
    }

    public bool HasVisibleParameters
    {
        get => _hasVisibleParameters;
        private set => SetProperty(ref _hasVisibleParameters, value); 
    }

    public IEnumerable<AppParameterViewModel> Parameters { get; private set; }

    public override void Cleanup()
    {
        foreach (var param in Parameters)
        {
            param.PropertyChanged -= AppParameterViewModel_PropertyChanged;
        }

        base.Cleanup();
    }

    private void AppParameterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Other property changes are ignored, so value edits do not trigger a rescan.
        if (e.PropertyName == nameof(AppParameterViewModel.IsVisible))
        {
            HasVisibleParameters = Parameters.Any(x => x.IsVisible);
        }
    }
}
