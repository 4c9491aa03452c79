/*
 * Message carrying event data and an error flag. The constructor rejects null data and fills the
 * inherited public field names from that data.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class DataUpdatedMessage : DataRequestedMessage
    {
        public DataUpdatedMessage(IEnumerable<Event> data, bool isError)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            PublicFieldNames = Event.UniquePublicFieldNames(data);

            IsError = isError;
        }

        public IEnumerable<Event> Data { get; }

        public bool IsError { get; }
    }
}
