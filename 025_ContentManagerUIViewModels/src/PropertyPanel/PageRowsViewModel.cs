/*
 * Hands the LiveData.PageRowsViewModel stored in PropertyObject to the panel as Inner, with no
 * aggregation across several selections. Each UpdateView refreshes Inner, which becomes null for
 * any other object.
 */
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class PageRowsViewModel : BasePropertyViewModel
{
    public LiveData.PageRowsViewModel Inner
    {
        get;
        private set;
    }

    protected override IPropertyAggregator CreateNewAggregator()
    {
        return null;
    }

    protected override void UpdateView()
    {
        // the only object this can be set to - no aggregation
        Inner = PropertyObject as LiveData.PageRowsViewModel;
        base.UpdateView();
    }
}
