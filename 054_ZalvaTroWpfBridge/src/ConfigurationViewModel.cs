using GalaSoft.MvvmLight;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;

namespace ZalvaTro.WpfBridge
{
    /// <summary>
    /// Base of the player's configuration view models, on MvvmLight's <see cref="ViewModelBase"/>
    /// (RaisePropertyChanged, Set, Messenger.Default), which they are written for. 047's
    /// ConfigurationViewModel keeps CommunityToolkit's base for its own view models.
    /// </summary>
    public abstract class ConfigurationViewModel : ViewModelBase
    {
        public const string IsDirtyPropertyName = "IsDirty";
        public const string IsValidPropertyName = "IsValid";

        private bool _isDirty;
        private bool _isValid = true;
        private string _errorMessage;

        /// <summary>Gets a value indicating whether one or more changes have not been saved.</summary>
        public virtual bool IsDirty
        {
            get { return _isDirty; }
            private set { Set(IsDirtyPropertyName, ref _isDirty, value); }
        }

        protected virtual void MarkDirty()
        {
            IsDirty = true;
        }

        public virtual void MarkClean()
        {
            IsDirty = false;
        }

        /// <summary>Gets a value indicating whether the input is complete and valid.</summary>
        public virtual bool IsValid
        {
            get { return _isValid; }
            protected set { Set(IsValidPropertyName, ref _isValid, value); }
        }

        /// <summary>The error to show while the input is invalid; blank becomes null.</summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            protected set { Set(nameof(ErrorMessage), ref _errorMessage, string.IsNullOrWhiteSpace(value) ? null : value); }
        }

        /// <summary>
        /// Sends an error message; the view registered for MessageInfo (the configuration dialog)
        /// shows it.
        /// </summary>
        protected void SendErrorMessage(string messageText, string caption = "Error")
        {
            MessengerInstance.Send(new MessageInfo(caption, messageText, MessageImage.Error));
        }
    }
}
