/*
 * Message with settable public field names and allowed field types, both null until something
 * assigns them.
 */
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class DataRequestedMessage
    {
        public DataRequestedMessage()
        {
        }

        public IEnumerable<string> PublicFieldNames { get; set; }

        public IEnumerable<FieldItemType> AllowedTypes { get; set; }
    }
}
