/*
 * Delegate signature for handlers that receive a category selection status as a string.
 */
namespace ContentManager.UI.DynamicUrls
{
    public delegate void CategorySelectStatusChangeDelegate(string status);
}
