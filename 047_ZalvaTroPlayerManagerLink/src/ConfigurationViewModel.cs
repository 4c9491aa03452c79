using CommunityToolkit.Mvvm.Messaging;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// Defines common properties and functionality for user configurable
    /// objects.
    /// </summary>
    public abstract class ConfigurationViewModel : MvvmViewModelBase
    {
        /// <summary>Encapsulates the name of the <see cref="IsDirty" /> property. This field is constant.</summary>
        public const string IsDirtyPropertyName = "IsDirty";

        private bool _isDirty;

        /// <summary>
        /// Gets a value indicating whether one of more changes have not
        /// been saved.
        /// </summary>
        public virtual bool IsDirty
        {
            get
            {
                return _isDirty;
            }

            private set
            {
                // The private setter means IsDirty changes only through MarkDirty and MarkClean.
                _ = SetProperty(ref _isDirty, value, IsDirtyPropertyName);
            }
        }

        /// <summary>
        /// Marks the view model as "dirty", meaning one of more changes have not
        /// been saved.
        /// </summary>
        protected virtual void MarkDirty()
        {
            IsDirty = true;
        }

        /// <summary>
        /// Marks the view model as "clean", meaning no pending unsaved changes exist.
        /// </summary>
        public virtual void MarkClean()
        {
            IsDirty = false;
        }

        /// <summary>Encapsulates the name of the <see cref="IsValid" /> property. This field is constant.</summary>
        public const string IsValidPropertyName = "IsValid";

        /// <summary>
        /// Starts valid so a new view model reports no error until a derived class validates.
        /// </summary>
        private bool _isValid = true;

        /// <summary>
        /// Gets a value indicating whether the user input value
        /// is considered complete and valid.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                return _isValid;
            }

            protected set
            {
                _ = SetProperty(ref _isValid, value, IsValidPropertyName);
            }
        }

        private string? _errorMessage;

        /// <summary>
        /// Gets the error message to display to the user if the particular configuration
        /// is invalid.
        /// </summary>
        public string? ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            protected set
            {
                // Blank or whitespace-only messages become null, so bindings can test for null
                // alone to hide the error display.
                if (string.IsNullOrWhiteSpace(value))
                    value = null;
                _ = SetProperty(ref _errorMessage, value);
            }
        }

        /// <summary>
        /// Sends an error message.
        /// </summary>
        /// <param name="messageText">The message to display.</param>
        /// <param name="caption">The caption to display along with the message.</param>
        protected void SendErrorMessage(string? messageText, string caption = "Error")
        {
            MessageInfo message = new(caption, messageText, MessageImage.Error);
            // Shown through the messenger, so whichever view is registered for MessageInfo
            // displays it; nothing is shown if no recipient is registered.
            _ = Messenger.Send(message);
        }
    }
}
