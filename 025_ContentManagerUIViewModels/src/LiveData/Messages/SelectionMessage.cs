/*
 * Message with no data; its type alone is the signal.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class SelectionMessage
    {
        public SelectionMessage()
        {
        }
    }
}
