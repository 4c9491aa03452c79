using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.PlayerStatus;
using ContentManager.UI.Wpf.PlayerStatus;
using ZalvaTro.Download.Layers;

namespace ContentManager.UI.PlayerStatus
{
    /// <summary>
    /// Hosts the network monitor (the player status view and its view model) in the main window's monitor panel for
    /// the machine or location selected in the network tree.
    /// </summary>
    public class NetworkMonitorHost
    {
        ElementHost _host;
        PlayerStatusView _view;
        PlayerStatusViewModel _viewModel;
        ZALVATRO.ContentManagerShared.NetworkMonitor.IStatusRetriever _retriever;
        ILevel _level;

        /// <summary>Raised when the user closes the monitor.</summary>
        public event EventHandler CloseRequested;

        /// <summary>Raised with a machine name when the user asks for its properties.</summary>
        public event EventHandler<string> EditPropertiesRequested;

        /// <summary>Raised with a machine name when the user asks to go to it in the network tree.</summary>
        public event EventHandler<string> NavigateRequested;

        /// <summary>While true, the main window keeps the monitor open when the tree selection changes.</summary>
        public bool IgnoreSelectionChange { get; set; }

        /// <summary>Only machines and locations have players to monitor.</summary>
        public static bool CanMonitor(ILevel level) => level is Machine || level is Location;

        /// <summary>Shows the status of <paramref name="level"/> (in the running monitor, or when it starts).</summary>
        public void SetSelectedLevel(ILevel level)
        {
            _level = level;
            if (_viewModel != null && CanMonitor(level))
            {
                _viewModel.SetSelectedLocationOrMachine(level);
            }
        }

        /// <summary>Starts the monitor in <paramref name="container"/> for the selected level.</summary>
        public void Start(Control container, IDataProviderService dataProvider, ILayerFactory layerFactory)
        {
            if (_host != null || !CanMonitor(_level))
            {
                return;
            }

            _retriever = new ZALVATRO.ContentManagerShared.NetworkMonitor.PlayerStatusRetriever(layerFactory);
            _viewModel = new PlayerStatusViewModel(_retriever, new StatusSettings(), _level, dataProvider);
            _view = new PlayerStatusView { DataContext = _viewModel };
            _view.CloseRequested += View_CloseRequested;
            _host = new ElementHost { Dock = DockStyle.Fill, Child = _view };
            _view.HostControl = _host;
            container.Controls.Add(_host);
        }

        /// <summary>Takes the monitor out of <paramref name="container"/> and stops its status retrieval.</summary>
        public void Stop(Control container)
        {
            if (_host == null)
            {
                return;
            }

            _view.CloseRequested -= View_CloseRequested;
            container.Controls.Remove(_host);
            _host.Child = null;
            _host.Dispose();
            _viewModel.Cleanup();
            _retriever.Dispose();
            _host = null;
            _view = null;
            _viewModel = null;
            _retriever = null;
        }

        void View_CloseRequested(object sender, EventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);

        /// <summary>The monitor's refresh interval and columns, kept in the user's settings.</summary>
        sealed class StatusSettings : IStatusSettings
        {
            public int StatusRefreshInterval
            {
                get => Properties.Settings.Default.StatusRefreshInterval;
                set => Properties.Settings.Default.StatusRefreshInterval = value;
            }

            public List<StatusColumnViewModel> ColumnSettings
            {
                get => Properties.Settings.Default.StatusColumnSettings;
                set => Properties.Settings.Default.StatusColumnSettings = value;
            }
        }
    }
}
