using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.LiveData;
using ContentManager.UI.Settings;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.Wpf.Preview;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using LayoutSettings = ContentManager.UI.ViewModels.LiveData.LayoutSettings;

namespace ContentManager.UI
{
    /// <summary>
    /// Shows a content's layout and edits a copy of it in its layout dialog (from the "..." button, or straight from the
    /// wormhole to the layout), the way <see cref="WeatherPropertiesControl"/> edits the weather layout: Write stores the
    /// edited layout only when the dialog changed it (or the content has none). The event list, content feed, control
    /// panel, chart and clock layout panels build on it.
    /// </summary>
    public abstract class LayoutPropertiesControl<TLayout> : EntityPropertiesControl, IWormholableAsync
        where TLayout : BaseLevel, new()
    {
        readonly Label _label = new Label { Text = "La&yout:", AutoSize = true, Location = new Point(0, 5) };
        readonly TextBox _layoutTextBox = new TextBox { ReadOnly = true, Location = new Point(110, 2), Width = 236 };
        readonly Button _layoutButton = new Button { Text = "&...", Location = new Point(348, 1), Size = new Size(30, 23) };
        TLayout _layout;
        bool _layoutUpdated;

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

        protected abstract TLayout GetLayout(object content);

        protected abstract void SetLayout(object content, TLayout layout);

        /// <summary>Whether the content has a layout (of any kind: one this panel does not edit is kept as it is).</summary>
        protected virtual bool HasLayout(object content) => GetLayout(content) != null;

        /// <summary>The dialog's view model, and how to build the dialog over it (owner, custom fonts).</summary>
        protected abstract (LayoutDialogViewModelBase<TLayout> viewModel, Func<MainForm, List<FontFamilyExtended>, System.Windows.Window> newDialog) NewLayoutDialog(LayoutSettings settings);

        /// <summary>Called once the dialog changed the layout, with its view model (for what it edits beside the layout).</summary>
        protected virtual void OnLayoutEdited(LayoutDialogViewModelBase<TLayout> viewModel)
        {
        }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _layoutButton.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _layout = GetLayout(value)?.Clone() as TLayout;
            _layoutUpdated = false;
            _layoutTextBox.Text = _layout?.ToString() ?? string.Empty;
        }

        public override void Write(object value)
        {
            base.Write(value);
            if (_layoutUpdated || !HasLayout(value))
                SetLayout(value, _layout ?? new TLayout());
        }

        public async Task<bool> EditPropertiesAsync(WormholePropertyType type)
        {
            return type == WormholePropertyType.Layout && await EditLayoutAsync(true);
        }

        /// <summary>
        /// Downloads the missing fonts, builds the dialog, lets the mediator fill in the settings, then shows the dialog
        /// (owned by the main form when wormholed); true when it was closed with OK after a change.
        /// </summary>
        async Task<bool> EditLayoutAsync(bool wormhole)
        {
            var settings = new LayoutSettings(Context, new UserSettings(), MainFormControllerHost.HostedController, new ListBehaviorControlFactory());
            var (viewModel, newDialog) = NewLayoutDialog(settings);
            if (_layout != null)
                viewModel.Layout = _layout;

            MainForm mainForm = MainForm.Instance;
            var (success, fonts) = await DownloadCustomFonts(mainForm);
            if (!success)
                return false;

            var dialog = newDialog(mainForm, fonts);
            OnLayoutDialogShow(new EntityPropertiesDialogEventArgs(viewModel));
            settings.PreviewInitData = PreviewUtil.CreatePreviewInitDataWpf(dialog);
            Control owner = wormhole ? mainForm : this;
            if (dialog.ShowDialogFromWinForms(owner) != true || !viewModel.IsDirty)
                return false;

            _layout = viewModel.Layout;
            _layoutUpdated = true;
            _layoutTextBox.Text = _layout?.ToString() ?? string.Empty;
            OnLayoutEdited(viewModel);
            return true;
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
