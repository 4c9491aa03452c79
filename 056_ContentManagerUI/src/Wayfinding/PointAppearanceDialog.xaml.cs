/*
 * Code-behind of the dialog that edits how a path point looks, with a live preview. It reads and
 * writes a PointAppearanceViewModel held in DataContext, converting between that view model and a
 * PointAppearanceItem. Every view model change that affects the look builds a PointRenderer and
 * hands it to a nested element, which draws it centred. The view model reaches the window through
 * the default messenger: a submit message closes the dialog with a true result, and a color
 * request opens a color picker whose answer is written back into the message. The window removes
 * its registrations when it closes.
 */
using ZalvaTro.PlayerViewWpf.Wayfinding;
using ContentManager.DataModel.Wayfinding;
using ContentManager.UI.Settings;
using ContentManager.UI.Wpf;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using MessagingMessage = GalaSoft.MvvmLight.Messaging.Messenger;
using Forms = System.Windows.Forms;
using Media = System.Windows.Media;
using System.Windows;
using System.Windows.Media;

namespace ContentManager.UI.Wayfinding {
	internal partial class PointAppearanceDialog {
		/// <summary>
		/// DataContext must already hold a PointAppearanceViewModel when the constructor runs,
		/// because this cast is used there to subscribe to PropertyChanged.
		/// </summary>
		private PointAppearanceViewModel ViewModel {
			get { return (PointAppearanceViewModel)DataContext; }
		}

		public Color PathColor {
			get {
				return ViewModel.PathColor;
			}
			set {
				ViewModel.PathColor = value;
			}
		}

		public PointAppearanceItem PointAppearanceItem {
			get {
				var item = new PointAppearanceItem(
					ViewModel.Shape,
					ViewModel.Size,
					ViewModel.Color.Convert(),
					ViewModel.ColorIsPathColor,
					ViewModel.FrameColor.Convert(),
					ViewModel.FrameThickness
				);
				return item;
			}
			// Each assignment that changes a value raises its own change notification, so one set
			// may rebuild the preview several times.
			set {
				ViewModel.Shape = value.Shape;
				ViewModel.Size = value.Size;
				ViewModel.Color = value.Color.Convert();
				ViewModel.ColorIsPathColor = value.ColorIsPathColor;
				ViewModel.FrameColor = value.FrameColor.Convert();
				ViewModel.FrameThickness = value.FrameThickness;
			}
		}

		public PointAppearanceDialog() {
			InitializeComponent();
			
			//create the element that will render the point:
			_pointAppearanceBorder.Child = _pointAppearanceElement;

			MessagingMessage.Default.Register<PointAppearanceViewModel.SubmitMessage>(this, HandleSubmitMessage);
			MessagingMessage.Default.Register<PointAppearanceViewModel.GetColorMessage>(this, HandleGetColorMessage);
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		}
		private readonly PointAppearanceElement _pointAppearanceElement = new PointAppearanceElement();

		protected override void OnClosed(EventArgs e) {
			// Removing this window from the default messenger stops later submit or color messages
			// from reaching a closed dialog.
			MessagingMessage.Default.Unregister(this);
			ViewModel.Cleanup();
			base.OnClosed(e);
		}

		private void HandleSubmitMessage(PointAppearanceViewModel.SubmitMessage msg) {
			DialogResult = true;
		}

		private void HandleGetColorMessage(PointAppearanceViewModel.GetColorMessage msg) {
			//use the appearance color as the default starting point:
			var newColor = UiUtil.ShowColorDialog(this, msg.Value, new UserSettings(), "Point Color");
			if (newColor != null) {
				// The view model reads DidSubmit and Value as soon as Send returns. When the
				// picker returns null, DidSubmit stays false and the old color is kept.
				msg.DidSubmit = true;
				msg.Value = newColor.Value;
			}
		}

		public bool? ShowFromWinForms(System.Windows.Forms.Control control) {
			return Presentation.ShowDialogFromWinForms(this, control);
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case PointAppearanceViewModel.ShapePropertyName:
				case PointAppearanceViewModel.SizePropertyName:
				case PointAppearanceViewModel.ColorPropertyName:
				case PointAppearanceViewModel.ColorIsPathColorPropertyName:
				case PointAppearanceViewModel.FrameColorPropertyName:
				case PointAppearanceViewModel.FrameThicknessPropertyName:
				case PointAppearanceViewModel.PathColorPropertyName:
					UpdatePointRenderer();
					break;
			}
		}

		private void UpdatePointRenderer() {
			var pointAppearance = PointAppearanceItem.ToPointAppearance();
			var pointRenderer = new PointRenderer(pointAppearance, ViewModel.PathColor);
			_pointAppearanceElement.PointRenderer = pointRenderer;
		}


		private class PointAppearanceElement : FrameworkElement {
			private PointRenderer _pointRenderer;
			public PointRenderer PointRenderer {
				get {
					return _pointRenderer;
				}
				set {
					if (_pointRenderer != value) {
						_pointRenderer = value;
						InvalidateVisual();
					}
				}
			}

			protected override void OnRender(System.Windows.Media.DrawingContext dc) {
				base.OnRender(dc);
				var pointRenderer = _pointRenderer;
				if (pointRenderer != null) {
					// The point is drawn at the element's centre, for example at (40, 30) in an 80
					// by 60 area.
					var position = new Point(ActualWidth / 2, ActualHeight / 2);
					pointRenderer.Render(position, dc);
				}
			}
		}
	}
}
