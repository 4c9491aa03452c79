namespace ContentManager.UI
{
    /// <summary>
    /// Shows error boxes over the window that owns the dispatcher (the main form, the deployment dialogs).
    /// </summary>
    public interface IErrorMessageBoxDispatcher
    {
        void ShowErrorMessage(string message, string caption);
    }
}
