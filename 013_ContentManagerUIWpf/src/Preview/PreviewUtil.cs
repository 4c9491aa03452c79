/*
 * Assembles the services that content previews need. It picks a preview controller service that
 * can preview content, builds a playlist player service bound to a WPF dispatcher, and opens
 * preview dialogs from WinForms forms.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Preview;
using ZalvaTro.UtilWpf;
using Signage.Playlists;
using Signage.Performers;
using System.Linq;
using System.Windows.Threading;
using WinForm = System.Windows.Forms;
using WpfView = ContentManager.UI.Wpf.Preview;

namespace ContentManager.UI.Wpf.Preview
{
	public static class PreviewUtil
	{
		public static PreviewInitializationData CreatePreviewInitDataWpf(DispatcherObject dispatcherObj, bool hideZoom = false)
		{
			// Falls back to the first available service that supports content preview. If none
			// does, FirstOrDefault leaves controllerService null and that null is passed on.
			var controllerService = PreviewControllerServiceHost.Current;

			// it is possible that the current preview controller service does not support content preview.
			// If so, use another service that supports it.
			if (!PreviewControllerServiceHost.Current.SupportsContentPreview)
			{
				controllerService = PreviewControllerServiceHost.AvailableServices
					.Where(serviceHost => serviceHost.SupportsContentPreview)
					.FirstOrDefault();
			}

			return new PreviewInitializationData(CreatePlaylistPlayerServiceWpf(dispatcherObj), controllerService,
				new PreviewDataFactory(), hideZoom);
		}

		public static PlaylistPlayerService CreatePlaylistPlayerServiceWpf(DispatcherObject dispatcherObj)
		{
			// The synchronizer ties the player to the given dispatcher object's thread.
			var playerSynchronizer = new WpfPlayerSynchronizer(dispatcherObj);
			return new PlaylistPlayerService(playerSynchronizer, CreatePerformerFactory());
		}

		public static InteractionPerformerFactory CreatePerformerFactory()
		{
			// Key presses from interactive content are routed through KeyboardHandler, which sends
			// them with SendKeys.
			return new InteractionPerformerFactory(new KeyboardHandler());
		}

		public static void PreviewContentItemFromWinForms(WinForm.Form form, Content content,
			PlaylistPlayerService playlistPlayerService, System.Drawing.Size contentSize,
			IDataLookupHelper dataHelper, ScheduledContent scheduledContent = null)
		{
			// Null content opens no dialog and returns at once.
			if (content is null)
				return;

			// Unlike CreatePreviewInitDataWpf, this always uses the current controller service
			// without checking SupportsContentPreview, and it always shows the zoom buttons.
			var preview = new WpfView.PreviewDialog(new(playlistPlayerService, PreviewControllerServiceHost.Current, new PreviewDataFactory(), false));

			// The GDI size is converted to a WPF size here, and the dialog converts it back when
			// it loads the content.
			preview.ShowContentDialogFromWinForms(content, ZalvaTro.UtilWpf.Presentation.GdiSizeToWpfSize(contentSize), dataHelper, scheduledContent, null, form);
		}
	}
}
