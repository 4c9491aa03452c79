/*
 * Shows a chart preview. PreviewFactoryHost holds a process-wide IPreviewFactory that has to be
 * registered before SetPlayer runs; Preview asks it for a view of the player and shows that view
 * as its content. Cleanup stops the player and disposes the view when the view is disposable.
 */
using System;
using ContentManager.UI.ViewModels.Charts;
using Signage.Contents;

namespace ContentManager.UI.Wpf.Charts
{
    public static class PreviewFactoryHost
    {
        /// <summary>
        /// Stays null until Register is called.
        /// </summary>
        public static IPreviewFactory Factory { get; private set; }

        public static void Register(IPreviewFactory factory)
        {
            Factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }
    }

    public partial class Preview
    {
        private PreviewPlayer? _player;

        public Preview()
        {
            this.InitializeComponent();
        }

        public override bool IsEditingText
        {
            get => false;
            set {}
        }

        public void SetPlayer(PreviewPlayer player)
        {
            this._player = player;
            var view = PreviewFactoryHost.Factory.CreateView(player: player); 
            this.Content = view;
        }

        public void Cleanup()
        {
            this._player?.Stop(ContentPlayerStopReason.Closed);
            (this.Content as IDisposable)?.Dispose();
        }
    }
}
