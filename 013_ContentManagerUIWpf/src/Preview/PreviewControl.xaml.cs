/*
 * Hosts the panel that content previews are drawn into. Once a view model is supplied, each
 * preview request from it starts a controller on that panel.
 */
using ContentManager.UI.ViewModels.Preview;
using System;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Preview
{
	public partial class PreviewControl : UserControl
	{
		#region Constructor

		public PreviewControl() : base()
		{
			InitializeComponent();
		}
		#endregion Constructor

		#region Public Methods

		/// <summary>
		/// Must be called before the view model raises ShowPreviewRequested, or the request goes
		/// unanswered. A null argument throws ArgumentException. Each call adds another handler, so
		/// calling it twice with one view model answers each request twice.
		/// </summary>
		public void SetViewModel(PreviewViewModel viewModel)
		{
			ViewModel = viewModel ?? throw new ArgumentException($"A view model must be supplied.", "viewModel");
			DataContext = ViewModel;
			viewModel.ShowPreviewRequested += ViewModel_ShowPreviewRequested;
		}
		#endregion Public Methods

		#region Private - Event Handlers

		/// <summary>
		/// The controller is initialized against this control's panel. It is started at fitted
		/// rather than actual size, and only when initialization succeeded, so a controller that
		/// fails to initialize is left idle.
		/// </summary>
		private void ViewModel_ShowPreviewRequested(object sender, ShowPreviewEventArgs e)
		{
			var controller = e.PreviewController;
			controller.Initialize(PreviewPanel, 0, ViewModel, e.PreviewPlaylist, e.Context, null, Guid.Empty);
			if (controller.IsInitialized)
			{
				controller.IsActualSize = false;
				controller.Start();
			}
		}
		#endregion Private - Event Handlers

		#region Private - Properties and Fields

		private PreviewViewModel ViewModel { get; set; }

		#endregion Private - Properties and Fields
	}
}
