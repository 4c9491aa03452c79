using System;
using System.Windows;
using System.Windows.Forms.Integration;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewOffice;
using ZalvaTro.PlayerViewWpf.Transitions;
using ZalvaTro.UtilWpf;
using Signage.Contents;
using Signage.Office;

namespace ZalvaTro.PlayerViewWpf.Office
{
	/// <summary>
	/// A view of a <see cref="MicrosoftOfficePlayerOv"/>.
	/// </summary>
	public class MicrosoftOfficePlayerOvView : TypedContentPlayerView<MicrosoftOfficePlayer>
	{
		private readonly WindowsFormsHostComponent _formsHostComponent;
		private OfficeViewerHost _pluginHost;
		private object _waitToken;

		private WindowsFormsHost FormsHost { get { return _formsHostComponent.FormsHost; } }
		/// <summary>Initializes a new instance of the <see cref="MicrosoftOfficePlayerOvView"/> class.</summary>
		/// <param name="player">The player whose operations are to be represented.</param>
		/// <param name="regionView">The view on which operations raised by the <paramref name="player"/>
		/// are to occur.</param>
		public MicrosoftOfficePlayerOvView(MicrosoftOfficePlayer player, RegionPlayerView regionView)
			: base(player, regionView)
		{
			_formsHostComponent = new WindowsFormsHostComponent(this);
			// Opts this view out of transitions.
			Transitionability.SetTransitionability(this, new Transitionability(false));
		}

		/// <summary>Gets an <see cref="OfficeViewerHost"/> instance for use by this class.</summary>
		/// <returns>A new instance of the <see cref="OfficeViewerHost"/> class.</returns>
		protected virtual OfficeViewerHost CreatePluginHost()
		{
			return new OfficeViewerHost(TypedPlayer);
		}

		/// <summary>Perform WPF-specific tasks on starting.</summary>
		/// <param name="e">The <see cref="StartingEventArgs" /> instance containing the event data.</param>
		/// <returns>A <see cref="Task" /> representing the execution of WPF-specific tasks on start.</returns>
		protected override System.Threading.Tasks.Task HandlePlayerStarting(StartingEventArgs e)
		{
			_pluginHost = CreatePluginHost();
			_pluginHost.AfterBeginInit += PluginHost_AfterBeginInit;
			_pluginHost.BeforeEndInit += PluginHost_BeforeEndInit;
			_pluginHost.Activated += PluginHost_Activated;
			_pluginHost.DocumentOpened += PluginHost_DocumentOpened;

			_pluginHost.Start(e);
			// If the host is already activated after Start, no wait is needed. Otherwise start is
			// held until Activated or 30 seconds pass.
			if (!_pluginHost.IsActivated)
			{
				_waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30)); // Don't let player start until plugin host activated
																					// or the token is removed.
			}
			return System.Threading.Tasks.Task.CompletedTask;
		}

		private void PluginHost_DocumentOpened(object sender, OfficeViewerHost.DocumentEventArgs e)
		{
			var window = Presentation.GetParentWindow(this);
			if (window != null)
			{
				window.Activate();
				// When a document opens, the parent window is brought to the front and kept on
				// top.
				window.Topmost = true;
				window.Focus();
			}
		}

		private void PluginHost_Activated(object sender, EventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}

			if (_waitToken != null)
			{
				var token = _waitToken;
				_waitToken = null;
				Player.ListenerReady(token);
			}
		}

		private void PluginHost_AfterBeginInit(object sender, EventArgs e)
		{
			var color = RegionView.Player.BackgroundColor;
			// The viewer background is always fully opaque. An empty, transparent or partly
			// transparent region color falls back to black.
			if (color == System.Drawing.Color.Empty
			    || color == System.Drawing.Color.Transparent
			    || color.A < 0xff)
			{
				color = System.Drawing.Color.Black;
			}

			_pluginHost.Plugin.BackColor = color;
		}
		private void PluginHost_BeforeEndInit(object sender, EventArgs e)
		{
			// by this time the office host is available...
			if (FormsHost != null && _pluginHost != null)
			{
				var control = _pluginHost.Plugin;
				if (control != null)
				{
					FormsHost.Child = control;
				}
			}
		}

		protected override System.Threading.Tasks.Task HandlePlayerStopping(StopEventArgs e)
		{
			if (_pluginHost != null)
			{
				_pluginHost.Stop();
			}

			return base.HandlePlayerStopping(e);
		}

		#region IDisposable Members

		/// <summary>Releases the unmanaged resources used by the <see cref="MicrosoftOfficePlayerOvView"/> and optionally releases the managed resources.</summary>
		/// <param name="disposing">If <see langword="true" />, release both managed and unmanaged resources; otherwise, release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				// Events are unhooked first so the host cannot call back into this view while the
				// host and the forms host are being torn down.
				UnhookPluginHostEvents();

				if (FormsHost != null)
				{
					// The hosted control is detached from the forms host before the plugin host is
					// disposed.
					FormsHost.Child = null;
				}

				if (_pluginHost != null)
				{
					_pluginHost.Dispose();
					_pluginHost = null;
				}

				_formsHostComponent.Dispose();
			}

			base.Dispose(disposing);
		}

		private void UnhookPluginHostEvents()
		{
			if (_pluginHost != null)
			{
				_pluginHost.AfterBeginInit -= PluginHost_AfterBeginInit;
				_pluginHost.BeforeEndInit -= PluginHost_BeforeEndInit;
				_pluginHost.Activated -= PluginHost_Activated;
				_pluginHost.DocumentOpened -= PluginHost_DocumentOpened;
			}
		}

		#endregion
	}
}
