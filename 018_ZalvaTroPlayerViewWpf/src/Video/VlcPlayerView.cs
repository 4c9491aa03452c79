using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms.Integration;
using System.Windows;
using ContentManager.DataModel;
using ZalvaTro.PlayerViewVlc;
using ZalvaTro.PlayerViewCommon;
using Signage.Contents;
using Signage.Video;
using System.Threading.Tasks;
using System.Windows.Forms;
using Size = System.Drawing.Size;
using ZalvaTro.PlayerViewWpf.Transitions;

namespace ZalvaTro.PlayerViewWpf.Video
{
	/// <summary>
	/// Provides a ContentPlayerView that hosts an ActiveX component, such as the VLC
	/// video player. Hosts the ActiveX component in a WPF WindowFormHost that does not do
	/// z-order punch through. As such, this class cannot be used with hardware accelerated
	/// rendering objects, such as the VlcPlayer ActiveX component.
	/// </summary>
	public class VlcPlayerView : TypedContentPlayerView<VideoPlayer>
	{
		public VlcPlayerView(VideoPlayer player, RegionPlayerView regionView)
			: base(player, regionView)
		{
			_formsHostComponent = new WindowsFormsHostComponent(this);
            // This view is marked as not transitionable.
            Transitionability.SetTransitionability(this, new Transitionability(false));
        }

		protected override Task HandlePlayerStarting(StartingEventArgs e)
		{
			if (!PlayerViewVlc.VlcPluginHost.IsVlcInstalled)
			{
				e.Operation.Cancel(
					"Cannot play content. VLC player (with ActiveX plugin) does not appear " +
					"to have been installed on this computer.");
				return Task.CompletedTask;
			}

			// The plugin host is created only once the forms host is loaded, which may be now or
			// later. So _pluginHost can still be null on the next check.
			_formsHostComponent.InvokeWhenLoaded(StartPluginHost);

			// Waits up to 30 seconds unless the plugin has already reported that it started.
			if (_pluginHost == null || !_pluginHost.DidPlayerStart)
			{
				_waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30));
			}

			return Task.CompletedTask;
		}

		private void StartPluginHost()
		{
			_pluginHost = new VlcPluginHost(TypedPlayer);
			_pluginHost.AfterBeginInit += PluginHost_AfterBeginInit;
			_pluginHost.BeforeEndInit += PluginHost_BeforeEndInit;
			_pluginHost.PlayerStarted += PluginHost_PlayerStarted;

			_pluginHost.Start();
		}

		private void PluginHost_AfterBeginInit(object sender, EventArgs e)
		{
		}

		private void PluginHost_BeforeEndInit(object sender, EventArgs e)
		{
			if (this.FormsHost != null)
			{
				if (this._pluginHost != null)
				{
					Control plugin = this._pluginHost.Plugin;
					if (plugin != null)
					{
						// The plugin control must be placed in the forms host before its
						// initialisation ends.
						this.FormsHost.Child = plugin;
					}
				}
			}
		}

		private void PluginHost_PlayerStarted(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			// Note that this event is only raised when using playlistonly ACTIVEX plugin,
			//  which is not used in ZalvaTro products after about March 2011.
			if (_waitToken != null)
			{
				object token = _waitToken;
				_waitToken = null;

				Player.ListenerReady(token);
			}
		}

		protected override void HandlePlayerPausing(IDictionary<object, object> state)
		{
		}

		protected override Task HandlePlayerStopping(StopEventArgs e)
		{
			if (_pluginHost != null)
				_pluginHost.Stop();
			
			return base.HandlePlayerStopping(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				// The plugin is detached from the host before it is disposed.
				if (this.FormsHost != null)
					this.FormsHost.Child = null;

				if (_pluginHost != null)
				{
					_pluginHost.AfterBeginInit -= PluginHost_AfterBeginInit;
					_pluginHost.BeforeEndInit -= PluginHost_BeforeEndInit;
					_pluginHost.PlayerStarted -= PluginHost_PlayerStarted;

					_pluginHost.Dispose();
					_pluginHost = null;
				}

				_formsHostComponent.Dispose();
			}

			base.Dispose(disposing);
		}

		private WindowsFormsHost FormsHost
		{
			get { return _formsHostComponent.FormsHost; }
		}


		#region Fields

		readonly WindowsFormsHostComponent _formsHostComponent;
		VlcPluginHost _pluginHost;
		object _waitToken;
		
		#endregion
	}
}
