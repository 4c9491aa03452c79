/*
 * Mirrors an AdvancedButtonsAggregator, held as PropertyAggregator, into bindable enable flags,
 * and forwards button clicks as dialog names. A click passes its string parameter through
 * OpenDialogCommand to the aggregator's OpenDialog, which raises DialogRequested. UpdateView
 * copies the aggregator's flags only while it reports IsConnected and clears them all otherwise,
 * then refreshes ShowButtons. The single highlight flag drives two separate enable properties.
 */
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class AdvancedButtonsViewModel : BasePropertyViewModel
{
    #region Fields
    bool _enableHighlightImage;
    bool _enablePagination;
    bool _enableDataType;
    bool _enableHighlightFilter;
    bool _enableInteractivity;
    #endregion Fields

    public AdvancedButtonsViewModel()
    {
        OpenDialogCommand = new RelayCommand<string>(OpenDialog);
    }

    protected override IPropertyAggregator CreateNewAggregator()
    {
        // The default aggregator starts disconnected, so until a real one is supplied ShowButtons
        // is false and UpdateView clears every enable flag.
        return new AdvancedButtonsAggregator(false);
    }




    /// <summary>
    /// button visible and enabled
    /// </summary>
    public bool ShowButtons
    {
        get
        {
            var agg = PropertyAggregator as AdvancedButtonsAggregator;
            // Also false when PropertyAggregator is null or is some other aggregator type.
            return agg != null && agg.IsConnected; // Only show if open element is linkable
        }
    }


    /// <summary>
    /// command to send button action (they all just open a dialog)
    /// </summary>
    public IRelayCommand OpenDialogCommand { get; }

    #region Commands impl
    // this will send whatever is passed along to the main ui to act on it
    void OpenDialog(string dialogName)
    {
        AdvancedButtonsAggregator agg = PropertyAggregator as AdvancedButtonsAggregator;
        // With no advanced aggregator attached the click is dropped and no dialog request is
        // raised.
        if (agg != null)
            agg.OpenDialog(dialogName);
    }


    #endregion Commands impl
    public bool EnableHighlightImage
    {
        get => _enableHighlightImage;
        set => SetProperty(ref _enableHighlightImage, value);
    }
    public bool EnablePagination
    {
        get => _enablePagination;
        set => SetProperty(ref _enablePagination, value);
    }
    public bool EnableDataType
    {
        get => _enableDataType;
        set => SetProperty(ref _enableDataType, value);
    }
    public bool EnableHighlightFilter
    {
        get => _enableHighlightFilter;
        set => SetProperty(ref _enableHighlightFilter, value);
    }
    public bool EnableInteractivity
    {
        get => _enableInteractivity;
        set => SetProperty(ref _enableInteractivity, value);
    }

    protected override void UpdateView()
    {
        AdvancedButtonsAggregator agg = PropertyAggregator as AdvancedButtonsAggregator;
        if (agg != null && agg.IsConnected)
        {
            // Chained assignment: the one EnableHighlight value enables both the highlight image
            // and highlight filter buttons.
            EnableHighlightFilter = EnableHighlightImage=  agg.EnableHighlight;
            EnablePagination = agg.EnablePagination;
            EnableDataType = agg.EnableDataType;
            EnableInteractivity = agg.EnableInteractivity;
        }
        else
        {
            // A missing or disconnected aggregator disables every button, whatever flags it
            // stored.
            EnableHighlightFilter = EnableHighlightImage = false;
            EnablePagination = false;
            EnableDataType = false;
            EnableInteractivity = false;
        }
        // ShowButtons is computed and has no setter, so its change is raised by hand on each
        // update; otherwise the view would keep a stale IsConnected result.
        OnPropertyChanged(nameof(ShowButtons));
        base.UpdateView();
    }

}
