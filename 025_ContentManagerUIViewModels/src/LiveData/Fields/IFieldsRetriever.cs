using ContentManager.UI.ViewModels.LiveData.Messages;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    /// <summary>
    /// Represents an object capable of retrieving expressions
    /// </summary>
    public interface IFieldsRetriever
    {
        /// <summary>
        /// Gets if expressions can be changed.
        /// </summary>
        bool CanChangeExpression { get; }

        /// <summary>
        /// Returns the fields as a message object instead of a plain list, so callers read the
        /// result from the returned DataRequestedMessage.
        /// </summary>
        DataRequestedMessage RequestFields();
    }
}
