using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.UI.LiveData;
using ContentManager.UI.Settings;
using ContentManager.UI.ViewModels.LiveData;
using LayoutSettings = ContentManager.UI.ViewModels.LiveData.LayoutSettings;
using ContentManager.UI.Wpf.Preview;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI
{
    /// <summary>
    /// Shows a content's layout and opens its layout editor (from the "..." button, or straight from the wormhole to the
    /// layout); the event list, content feed, control panel, chart and clock layout panels build on it, the way
    /// <see cref="WeatherPropertiesControl"/> edits the weather layout.
    /// </summary>
    public abstract class LayoutPropertiesControl : EntityPropertiesControl, IWormholableAsync
    {
        readonly Label _label = new Label { Text = "La&yout:", AutoSize = true, Location = new Point(0, 5) };
        readonly TextBox _layoutTextBox = new TextBox { ReadOnly = true, Location = new Point(110, 2), Width = 236 };
        readonly Button _layoutButton = new Button { Text = "&...", Location = new Point(348, 1), Size = new Size(30, 23) };

        protected LayoutPropertiesControl()
        {
            Size = new Size(382, 27);
            Controls.Add(_label);
            Controls.Add(_layoutTextBox);
            Controls.Add(_layoutButton);
            _layoutButton.Click += LayoutButton_Click;
        }

        public override string Caption => "Layout";

        /// <summary>Raised when the layout dialog is built, before it shows: the mediator fills in its preview data.</summary>
        public event EventHandler<EntityPropertiesDialogEventArgs> LayoutDialogShow;

        protected virtual void OnLayoutDialogShow(EntityPropertiesDialogEventArgs e) => LayoutDialogShow?.Invoke(this, e);

        /// <summary>Set once the layout was changed in the editor; Write stores the layout only then.</summary>
        protected bool LayoutUpdated { get; set; }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _layoutButton.Enabled = !value;
            }
        }

        protected void ShowLayout(object layout) => _layoutTextBox.Text = layout?.ToString() ?? string.Empty;

        public async Task<bool> EditPropertiesAsync(WormholePropertyType type)
        {
            return type == WormholePropertyType.Layout && await EditLayoutAsync(true);
        }

        /// <summary>Opens the layout editor; true when the layout was changed.</summary>
        protected abstract Task<bool> EditLayoutAsync(bool wormhole);

        protected LayoutSettings NewLayoutSettings()
        {
            return new LayoutSettings(Context, new UserSettings(), MainFormControllerHost.HostedController, new ListBehaviorControlFactory());
        }

        /// <summary>
        /// Downloads the missing fonts, builds the dialog, lets the mediator fill in the settings, then shows the
        /// dialog (owned by the main form when wormholed). False when the fonts could not be had or the dialog was
        /// cancelled.
        /// </summary>
        protected async Task<bool> ShowLayoutDialogAsync(ILayoutDialogViewModel viewModel, LayoutSettings settings, Func<MainForm, List<FontFamilyExtended>, System.Windows.Window> newDialog, bool wormhole)
        {
            MainForm mainForm = MainForm.Instance;
            var (success, fonts) = await DownloadCustomFonts(mainForm);
            if (!success)
                return false;

            var dialog = newDialog(mainForm, fonts);
            OnLayoutDialogShow(new EntityPropertiesDialogEventArgs(viewModel));
            settings.PreviewInitData = PreviewUtil.CreatePreviewInitDataWpf(dialog);
            Control owner = wormhole ? mainForm : this;
            return dialog.ShowDialogFromWinForms(owner) == true;
        }

        async void LayoutButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (await EditLayoutAsync(false))
                    RaiseStateChanged();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected error editing layout.", ex);
            }
        }
    }
}
