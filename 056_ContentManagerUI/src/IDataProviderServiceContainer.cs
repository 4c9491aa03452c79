using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// Holds the data provider service of the open connection (the main form's controller, a grid's controller); the
    /// dialogs it is handed to read the service from it when they need it.
    /// </summary>
    public interface IDataProviderServiceContainer
    {
        IDataProviderService DataProviderService { get; }
    }
}
