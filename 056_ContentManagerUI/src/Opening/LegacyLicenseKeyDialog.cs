/*
 * Hosts the key control in a dialog driven by a view model that wraps the control's own view
 * model. The form moves focus to OK when the view model reports IsValid as true. It answers
 * paste-key messages from the messenger with the clipboard text. It also resizes its height to fit
 * a description label bound to the view model.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using ZalvaTro.PlayerManagerLink;
using GalaSoft.MvvmLight.Messaging;

namespace ContentManager.UI.Opening
{
    public partial class LegacyLicenseKeyDialog : Form
    {
        readonly LegacyLicenseKeyDialogViewModel _viewModel;

        public LegacyLicenseKeyDialog()
        {
            InitializeComponent();

            _viewModel =
                new LegacyLicenseKeyDialogViewModel(_licenseKeyControl.ViewModel);            
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Registration is keyed to this form, and Dispose in the designer part unregisters it.
            Messenger.Default.Register<
                LegacyLicenseKeyDialogViewModel.PasteKeyMessage>
                (this, HandlePasteKeyMessage);
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public LegacyLicenseKeyDialogViewModel ViewModel => _viewModel;

        void DescriptionLabel_TextChanged(
            object sender, EventArgs e)
        {
            EnsureDescriptionFits();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _descriptionLabel.DataBindings.Add(
                "Text", _viewModel, "Description");
            // The direct call below sizes the form for the text present at load.
            _descriptionLabel.TextChanged += DescriptionLabel_TextChanged;
            EnsureDescriptionFits();
        }

        void ViewModel_PropertyChanged(
            object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid" && _viewModel.IsValid)
            {
                _okButton.Focus();
            }
        }

        void EnsureDescriptionFits()
        {
            // The label auto-sizes up to 466 wide, so long text makes it taller. With Y 35 and
            // height 15 its bottom is 50, giving a client height of 50 + 50 + 23 = 123.
            ClientSize = new System.Drawing.Size(ClientSize.Width,
                _descriptionLabel.Bottom + 50 + _okButton.Height);
        }

        void SytaViaLinkLabel_LinkClicked(object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(e.Link.LinkData.ToString());
        }

        void PasteButton_Click(object sender, EventArgs e)
        {
            _viewModel.PasteKey();
        }

        void HandlePasteKeyMessage(LegacyLicenseKeyDialogViewModel.PasteKeyMessage msg)
        {
            msg.Key = Clipboard.GetText();
        }
    }
}
