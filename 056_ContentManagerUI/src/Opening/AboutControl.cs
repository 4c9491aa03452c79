using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.Services;
using ZalvaTro.PlayerManagerLink;

namespace ContentManager.UI.Opening
{
    /// <summary>
    /// The body of the about form: shows the product, version, company, copyright, licence text and licence status of
    /// its view model (047's AboutControlViewModel), and lets the user enter an invite code to activate a licence
    /// through the view model's commands.
    /// </summary>
    public class AboutControl : UserControl
    {
        readonly Label _productLabel = new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont.FontFamily, 12f, FontStyle.Bold) };
        readonly Label _versionLabel = new Label { AutoSize = true };
        readonly Label _companyLabel = new Label { AutoSize = true };
        readonly Label _copyrightLabel = new Label { AutoSize = true };
        readonly Label _licenseStatusLabel = new Label { AutoSize = true };
        readonly Label _activationMessageLabel = new Label { AutoSize = true, ForeColor = Color.DarkRed };
        readonly TextBox _descriptionBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 120, Width = 420 };
        readonly Button _enterCodeButton = new Button { Text = "Enter Invite Code...", AutoSize = true };
        readonly TextBox _inviteCodeBox = new TextBox { Width = 200 };
        readonly Button _submitButton = new Button { Text = "Activate", AutoSize = true };
        readonly Button _cancelButton = new Button { Text = "Cancel", AutoSize = true };

        public AboutControl()
        {
            ViewModel = new AboutControlViewModel(Application.ProductName);
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            var codeRow = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
            codeRow.Controls.AddRange(new Control[] { _inviteCodeBox, _submitButton, _cancelButton });
            layout.Controls.AddRange(new Control[]
            {
                _productLabel, _versionLabel, _companyLabel, _copyrightLabel, _descriptionBox, _licenseStatusLabel,
                _enterCodeButton, codeRow, _activationMessageLabel,
            });
            Controls.Add(layout);

            Bind(_productLabel, "Text", nameof(AboutControlViewModel.ProductName));
            Bind(_versionLabel, "Text", nameof(AboutControlViewModel.Version));
            Bind(_companyLabel, "Text", nameof(AboutControlViewModel.CompanyName));
            Bind(_copyrightLabel, "Text", nameof(AboutControlViewModel.Copyright));
            Bind(_descriptionBox, "Text", nameof(AboutControlViewModel.Description));
            Bind(_descriptionBox, "Visible", nameof(AboutControlViewModel.IsDescriptionVisible));
            Bind(_licenseStatusLabel, "Text", nameof(AboutControlViewModel.LicenseStatus));
            Bind(_licenseStatusLabel, "Visible", nameof(AboutControlViewModel.IsLicenseStatusUIVisible));
            Bind(codeRow, "Visible", nameof(AboutControlViewModel.IsInviteCodeUIVisible));
            Bind(_activationMessageLabel, "Text", nameof(AboutControlViewModel.LicenseActivationMessage));
            Bind(_inviteCodeBox, "Text", nameof(AboutControlViewModel.InviteCode), DataSourceUpdateMode.OnPropertyChanged);

            _enterCodeButton.Click += (s, e) => Execute(ViewModel.ShowInviteCodeUICommand);
            _submitButton.Click += (s, e) => Execute(ViewModel.SubmitInviteCodeCommand);
            _cancelButton.Click += (s, e) => Execute(ViewModel.CancelInviteCodeCommand);
        }

        public AboutControlViewModel ViewModel { get; }

        /// <summary>The open connection's data provider (null when none is open).</summary>
        public IDataProviderService DataProvider { get; set; }

        void Bind(Control control, string property, string member,
            DataSourceUpdateMode mode = DataSourceUpdateMode.Never)
        {
            control.DataBindings.Add(property, ViewModel, member, true, mode);
        }

        static void Execute(System.Windows.Input.ICommand command)
        {
            if (command.CanExecute(null))
                command.Execute(null);
        }
    }
}
