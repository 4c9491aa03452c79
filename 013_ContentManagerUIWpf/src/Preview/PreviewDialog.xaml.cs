/*
 * Dialog window that previews one content item. The constructor builds a PreviewViewModel from the
 * supplied services and hands it to the embedded PreviewControl. It registers for zoom messages
 * keyed by the zoom buttons' messenger id, so button clicks become zoom or fit calls on the view
 * model. The Show methods size the window, load the content, set the initial zoom and show the
 * dialog modally. Closing it unregisters from the messenger and cleans up the view model.
 */
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.ViewModels.Messages;
using ContentManager.UI.ViewModels.Preview;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfPresentation = ZalvaTro.UtilWpf.Presentation;

namespace ContentManager.UI.Wpf.Preview
{
	public partial class PreviewDialog : Window
	{
		#region Public Methods

		/// <summary>
		/// The window takes windowSize when given, otherwise the content's own size. With zoom
		/// buttons visible, the preview opens at 100% zoom; with them hidden, it opens fitted.
		/// </summary>
		public void ShowContentDialog(Content content, Size contentSize, IDataLookupHelper dataHelper, ScheduledContent scheduledContent, Size? windowSize)
		{
			var sizeToUse = windowSize ?? contentSize;

			Width = sizeToUse.Width;
			Height = sizeToUse.Height;

			_viewModel.PreviewContentItem(content, WpfPresentation.WpfSizeToGdiSize(contentSize), dataHelper, scheduledContent);
			if (Zoom.Visibility == Visibility.Visible)
			{
				_viewModel.SetZoom(1.0m);
			}
			else
			{
				_viewModel.SetFit();
			}

			ShowDialog();
		}

		/// <summary>
		/// Same as ShowContentDialog but always starts fitted and shows the dialog owned by the
		/// given WinForms form.
		/// </summary>
		public void ShowContentDialogFromWinForms(Content content, Size contentSize, IDataLookupHelper dataHelper, ScheduledContent scheduledContent, Size? windowSize, System.Windows.Forms.Form form)
		{
			var sizeToUse = windowSize ?? contentSize;

			Width = sizeToUse.Width;
			Height = sizeToUse.Height;

			_viewModel.PreviewContentItem(content, WpfPresentation.WpfSizeToGdiSize(contentSize), dataHelper, scheduledContent);
			_viewModel.SetFit();

			WpfPresentation.ShowDialogFromWinForms(this, form);
		}
		#endregion Public Methods

		#region Private - Properties and Fields

		private readonly PreviewViewModel _viewModel;

		private ZoomButtonsViewModel ZoomViewModel { get; }

		/// <summary>
		/// The strong-reference messenger keeps registered recipients alive until they are
		/// unregistered, which is why This_Closed must run.
		/// </summary>
		private static StrongReferenceMessenger Messenger => StrongReferenceMessenger.Default;
		#endregion Private - Properties and Fields

		#region Constructors

		/// <summary>
		/// Private so that every dialog is built through the data constructor, which creates the
		/// view model.
		/// </summary>
		private PreviewDialog() : base()
		{
			InitializeComponent();
		}

		public PreviewDialog(PreviewInitializationData data) : this()
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			_viewModel = new PreviewViewModel(data.PlaylistService, data.ControllerService, data.DataFactory);

			Preview.SetViewModel(_viewModel);
			// The preview uses a fixed HTML color as its backdrop, and the inner panel has no
			// background or margin, so that backdrop shows around the content.
			Preview.Background = new SolidColorBrush(ColorUtil.Convert(System.Drawing.ColorTranslator.FromHtml("#778089")));
			Preview.PreviewPanel.Background = null;
			Preview.PreviewPanel.Margin = new Thickness(0);

			Zoom.DataContext = ZoomViewModel = new ZoomButtonsViewModel(true);
			Zoom.Visibility = data.HideZoom ? Visibility.Collapsed : Visibility.Visible;

			// Registration uses the zoom view model's id as token, so this dialog only receives
			// zoom messages from its own buttons.
			Messenger.Register<PreviewDialog, ZoomMessage, Guid>(this, ZoomViewModel.MessengerId, (r, m) => r.HandleZoomMessage(m));
			Closed += This_Closed;
		}
		#endregion Constructors

		#region Private - Event Handlers

		private void HandleZoomMessage(ZoomMessage message)
		{
			if (message.IsFit)
			{
				_viewModel.SetFit();
			}
			else
			{
				// ZoomScale is cast to decimal to match SetZoom's parameter.
				_viewModel.SetZoom((decimal)message.ZoomScale);
			}
		}

		private void This_Closed(object? sender, EventArgs e)
		{
			Messenger.UnregisterAll(this);
			_viewModel.Cleanup();
		}
		#endregion Private - Event Handlers
	}
}
