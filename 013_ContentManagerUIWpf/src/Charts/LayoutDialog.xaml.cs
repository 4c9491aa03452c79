/*
 * Builds the chart layout dialog. The constructor creates a PropertyPanel in code, places it in
 * MainGrid, and hands it, together with a LayoutDescriptor, to the view model. A docking handler
 * then links the grid, preview, panel and sidebar to the settings and the view menu. Messages from
 * the view model open the MappingDialog modally, and PreviewPlayer changes are forwarded to the
 * Preview control. Reading and writing settings fans out to the docking handler, sidebar, panel
 * and view menu, and Cleanup undoes the preview, docking and messenger hookups.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Charts;
using ContentManager.UI.ViewModels.Charts.Messages;
using ContentManager.UI.Wpf.LiveData;
using ContentManager.UI.Wpf.PropertyPanel;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.Wpf.Charts
{
    public class LayoutDialogWindow : LayoutDialogBase<LayoutDialogViewModel>
    {
        protected LayoutDialogWindow()
        {
        }

        protected LayoutDialogWindow(LayoutDialogViewModel viewModel)
            : base(viewModel)
        {
        }
    }

    public partial class LayoutDialog
    {
        private readonly LayoutDialogDockingHandler _dockingHandler;
        private readonly PropertyPanel.PropertyPanel _propertyPanel;
        private readonly IDialogParent _sizingParent;

        /// <summary>
        /// Only loads markup; _dockingHandler, _propertyPanel and _sizingParent are set only by the
        /// other constructor.
        /// </summary>
        public LayoutDialog()
        {
            this.InitializeComponent();
        }

        public LayoutDialog(LayoutDialogViewModel viewModel, IDialogParent sizingParent)
            : base(viewModel)
        {
            this.InitializeComponent();

            // The sizing parent is used later by ReadSettings and SetDefaultBounds to place the
            // dialog.
            this._sizingParent = sizingParent ?? throw new ArgumentNullException(nameof(sizingParent));
            // The panel has to exist before SetMediators and the docking handler, because both
            // take it.
            this._propertyPanel = new PropertyPanel.PropertyPanel();
            Grid.SetColumn(element: this._propertyPanel, value: 2);
            Grid.SetRow(element: this._propertyPanel, value: 1);
            this.MainGrid.Children.Add(element: this._propertyPanel);

            // LayoutDescriptor throws ArgumentNullException if viewModel.Settings is null.
            viewModel.SetMediators(descriptor: new LayoutDescriptor(settings: viewModel.Settings),
                propertyPanel: this._propertyPanel);

            this._dockingHandler = new LayoutDialogDockingHandler(owningWindow: this,
                mainGrid: this.MainGrid,
                canvas: this.Preview,
                propertyPanel: this._propertyPanel,
                sidebar: this.Sidebar,
                dockingTarget: viewModel.Settings,
                dockingSource: viewModel.ToolbarViewModel.ViewMenuViewModel);

            // Register for open mapping dialog messages from the view model
            StrongReferenceMessenger.Default.Register<LayoutDialog, OpenMappingDialogMessage, Guid>(this,
                viewModel.MessengerId,
                (r, m) =>
                {
                    // The handler gets the recipient as r, so the lambda captures nothing.
                    // Registration is keyed by the view model's MessengerId, so only messages sent
                    // on that id arrive.
                    r.HandleOpenMappingDialogMessage(m);
                });

            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A null PropertyName, which signals that all properties changed, counts as no match
            // through ?? false; the ! relies on the view model having set a player.
            if (e.PropertyName?.Equals(nameof(this.ViewModel.PreviewPlayer)) ?? false)
            {
                this.Preview.SetPlayer(player: this.ViewModel.PreviewPlayer!);
            }
        }

        protected override void Cleanup()
        {
            // The preview is stopped and its view disposed before the docking handler is torn down
            // and the base cleanup runs.
            this.Preview.Cleanup();
            this._dockingHandler.Cleanup();

            // Unregister because open/close might be called more than once and there can be only 1 handler
            // per view model id
            StrongReferenceMessenger.Default.UnregisterAll(this);

            base.Cleanup();
        }

        protected override void ReadSettings(LayoutUserSettings settings)
        {
            // The base reads first. SetBounds then runs even when settings is null, in which case
            // it is passed null bounds.
            base.ReadSettings(settings);

            // Only used for default and not persisted except when default
            UiUtil.SetBounds(this, settings?.DialogBounds, this._sizingParent);

            if (settings == null)
            {
                return;
            }

            // The components read their state only when settings exist; a null settings keeps
            // their XAML defaults.
            this._dockingHandler.ReadSettings(settings);
            this.Sidebar.ReadSettings(settings);
            this._propertyPanel.ReadSettings(settings);
            this.ViewModel.ToolbarViewModel.ViewMenuViewModel.ReadSettings(settings);
        }

        protected override void WriteSettings(LayoutUserSettings settings)
        {
            // The components write in the reverse of the order ReadSettings uses.
            base.WriteSettings(settings);
            this.ViewModel.ToolbarViewModel.ViewMenuViewModel.WriteSettings(settings);
            this._propertyPanel.WriteSettings(settings);
            this.Sidebar.WriteSettings(settings);
            this._dockingHandler.WriteSettings(settings);
        }
        
        protected override void SetDefaultBounds()
        {
            base.SetDefaultBounds();
            // Default bounds come from the sizing parent, after the base has applied its own
            // defaults.
            UiUtil.SetDefaultBounds(this, this._sizingParent);
        }

        /// <summary>
        /// Handles the open mapping dialog message response.
        /// </summary>
        /// <param name="message">The message.</param>
        private void HandleOpenMappingDialogMessage(OpenMappingDialogMessage message)
        {
            // ShowDialog blocks until the dialog closes, and its nullable result is stored on the
            // message so the sender can read it once Send returns.
            var dialog = new MappingDialog(viewModel: this.ViewModel.MappingViewModel) { Owner = this };
            message.DialogResult = dialog.ShowDialog();
        }
    }
}
