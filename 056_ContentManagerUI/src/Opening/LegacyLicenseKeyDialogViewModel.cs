using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ZalvaTro.PlayerManagerLink;

namespace ContentManager.UI.Opening
{
    /// <summary>
    /// The view model of LegacyLicenseKeyDialog: wraps the key control's view model, passes on its validity and key,
    /// and asks the view for the clipboard's text with a PasteKeyMessage.
    /// </summary>
    public class LegacyLicenseKeyDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Sent on the default messenger to get the text to paste; the view writes it into Key.
        /// </summary>
        public class PasteKeyMessage
        {
            public string Key { get; set; }
        }

        readonly LegacyLicenseKeyControlViewModel _keyViewModel;
        string _description = "Enter the license key.";

        public LegacyLicenseKeyDialogViewModel(LegacyLicenseKeyControlViewModel keyViewModel)
        {
            _keyViewModel = keyViewModel;
            _keyViewModel.PropertyChanged += KeyViewModel_PropertyChanged;
        }

        /// <summary>Whether every part of the key is filled.</summary>
        public bool IsValid => _keyViewModel.IsValid;

        /// <summary>The key entered, its parts joined with dashes.</summary>
        public string LicenseKey => _keyViewModel.Key;

        /// <summary>The text the dialog shows above the key.</summary>
        public string Description
        {
            get => _description;
            set => Set(nameof(Description), ref _description, value);
        }

        /// <summary>Fills the key from the text the view hands back.</summary>
        public void PasteKey()
        {
            var message = new PasteKeyMessage();
            Messenger.Default.Send(message);
            _keyViewModel.Key = message.Key ?? string.Empty;
        }

        void KeyViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LegacyLicenseKeyControlViewModel.IsValidPropertyName)
                RaisePropertyChanged(nameof(IsValid));
        }

        public override void Cleanup()
        {
            _keyViewModel.PropertyChanged -= KeyViewModel_PropertyChanged;
            base.Cleanup();
        }
    }
}
