/*
 * Builds a pop-up list of caption buttons in a borderless window placed beside a region view when
 * the performer starts, and passes a click or touch on a button back to the performer.
 * Performer_Start builds the window once and unsubscribes itself. A button press or loss of focus
 * stops the performer, and Performer_Finished disposes this view. Buttons are shown in caption
 * order, so each button carries its caption's original index in the AddressIndex attached
 * property, and that index is what the performer receives. Dispose unhooks the handlers, closes
 * the window and disposes every label controller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Orientation = System.Windows.Controls.Orientation;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.PlayerViewWpf.LiveData;
using ZalvaTro.UtilWpf;
using Signage;
using Signage.Performers;

namespace ZalvaTro.PlayerViewWpf.Performers
{
	/// <summary>
	/// Represents a view of the performer operation of a <see cref="PopupListPerformer" />.
	/// </summary>
	/// <seealso cref="PopupListPerformer" />
	/// <seealso cref="PopupImageCarouselPerformerView" />
	public class PopupListPerformerView : IDisposable
	{
		/// <summary>
		/// _popup is non-null only between Performer_Start and Dispose, and the input handlers
		/// check it before acting.
		/// </summary>
		private readonly PopupListPerformer _performer;
		private readonly RegionPlayerView _view;
		private Window _popup;
		/// <summary>
		/// Each button's label controller is kept here so that Dispose can release it. The list is
		/// cleared afterwards.
		/// </summary>
		private readonly List<LiveDataLabelController> _buttonControllers = new List<LiveDataLabelController>();

		/// <summary>Initializes a new instance of the <see cref="PopupListPerformerView"/> class.</summary>
		/// <param name="performer">The underlying <see cref="PopupListPerformer" /> being represented by this view.</param>
		/// <param name="view">The <see cref="RegionPlayerView" /> from which the <paramref name="performer"/> was raised.</param>
		public PopupListPerformerView(PopupListPerformer performer, RegionPlayerView view)
		{
			_performer = performer;
			_view = view;

			_performer.Start += Performer_Start;
			_performer.Finished += Performer_Finished;
		}

		private void Performer_Start(object sender, EventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}

			// Unsubscribing first means a later Start does nothing, so a second window is never
			// built.
			_performer.Start -= Performer_Start;

			// The template view supplies the scale factor and the owner window. Without it nothing
			// is shown, and this instance still waits for Finished.
			var view = TemplatePlayerView.GetTemplateView(_view);
			if (view == null)
			{
				Logging.Logger.Error("PopupListPerformerView: Performer_Start raised but _view didn't have a TemplateView property.");
				return;
			}

			var behavior = _performer.ListBehavior;

			var panel = new StackPanel
			{
				CanHorizontallyScroll = false,
				CanVerticallyScroll = false,
				Orientation = (behavior.Direction == PopupListDirection.Horizontal)
					? Orientation.Horizontal
					: Orientation.Vertical
			};

			// For example, a viewbox scale of 0.5 lays the panel out at half size. A scale close
			// to 1 leaves the panel untransformed.
			double scale = Presentation.ViewboxScaleFactor(view);
			if (!DoubleUtil.AreClose(scale, 1.0))
			{
				panel.LayoutTransform = new ScaleTransform(scale, scale);
			}

			var formatViewModel = new WpfTextFormatViewModel(behavior.TextFormat ?? TextFormat.DefaultTextContentFormat, _view.Player.Context);
			// Pairing each caption with its position lets a sorted button still address its
			// original item. For example, captions Zoo and Apple sort to Apple(1), Zoo(0).
			var captions = _performer.ButtonCaptions.ToArray();
			var indices = new CaptionIndex[captions.Length];
			for (var i = 0; i < captions.Length; i++)
			{
				indices[i] = new CaptionIndex(captions[i], i);
			}

			Array.Sort(indices);
			// For Below or Above the sorted order is reversed, so the example above becomes
			// Zoo(0), Apple(1).
			if (behavior.Orientation == PopupListOrientation.Below || behavior.Orientation == PopupListOrientation.Above)
			{
				Array.Reverse(indices);
			}

			// Every label is sized to the region, capped by the background image size when one is
			// set. For example, a 1920x1080 region with an 800x600 image gives 800x600 labels.
			double screenWidth = _view.Player.ScheduledRegion.Region.Size.Width;
			double screenHeight = _view.Player.ScheduledRegion.Region.Size.Height;

			if (_performer.BackgroundImage != null)
			{
				var imageSource = WpfImageConverter.SourceFrom(_performer.BackgroundImage);
				screenWidth = Math.Min(imageSource.Width, screenWidth);
				screenHeight = Math.Min(imageSource.Height, screenHeight);
			}

			foreach (var index in indices)
			{
				var field = new FreeFormTextData
				{
					BackgroundUrl = behavior.Background,
					Text = index.Caption,
					Width = (int)screenWidth,
					Height = (int)screenHeight
				};

				var fieldViewModel = new WpfLabelViewModel(field, _view.Player.Context, formatViewModel);
				fieldViewModel.Initialize(_view.Player.Container);

				var buttonFormatController = new LiveDataLabelController(fieldViewModel, panel);
				var button = buttonFormatController.Label;

				// The original caption index stored here is read back in HandleInputDown.
				SetAddressIndex(button, index.Index);
				button.MouseLeftButtonDown += Button_MouseLeftButtonDown;
				button.TouchDown += Button_TouchDown;
				panel.Children.Add(button);
				// The controller is initialized only after its label is in the panel. It is kept
				// for disposal.
				buttonFormatController.Initialize();
				_buttonControllers.Add(buttonFormatController);
			}

			// BackColor is converted through its ARGB value. When it is not set, the system window
			// brush is used.
			var background = (behavior.BackColor != null)
				? new SolidColorBrush(Bindings.ColorConverter.ArgbToColor(behavior.BackColor.Value.ToArgb()))
				: SystemColors.WindowBrush;

			// The window sizes to the button panel, is owned by the template view's window, and is
			// positioned by the code below.
			_popup = new Window
			{
				AllowsTransparency = true,
				Background = background,
				Content = panel,
				Owner = Window.GetWindow(view),
				ShowInTaskbar = false,
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStartupLocation = WindowStartupLocation.Manual,
				WindowStyle = WindowStyle.None
			};

			// Losing focus stops and disposes the performer, which dismisses the list.
			_popup.LostFocus += Popup_LostFocus;

			// The region's corners in screen coordinates are the anchors for both placement
			// switches.
			var regionTopLeft = _view.PointToScreen(new Point(0, 0));
			var regionBottomRight = _view.PointToScreen(new Point(_view.ActualWidth, _view.ActualHeight));

			// Above and Left align the popup's left edge with the region's left edge, and Right
			// starts it at the region's right edge. Below binds Left to the region's left x minus
			// the popup's actual width, so the value follows the width as SizeToContent settles.
			// For example, 500 - 200 = 300.
			switch (behavior.Orientation)
			{
				case PopupListOrientation.Above:
				case PopupListOrientation.Left:
					_popup.Left = regionTopLeft.X;
					break;
				case PopupListOrientation.Right:
					_popup.Left = regionBottomRight.X;
					break;
				case PopupListOrientation.Below:
					var leftMultiBinding = new MultiBinding
					{
						Converter = new AlignConverter(regionTopLeft.X),
						Mode = BindingMode.TwoWay
					};

					leftMultiBinding.Bindings.Add(new Binding
					                              {
						                              Source = _popup,
						                              Path = new PropertyPath(FrameworkElement.ActualWidthProperty)
					                              });

					_popup.SetBinding(Window.LeftProperty, leftMultiBinding);
					break;
			}

			// Below and Right align the popup's top with the region's top, and Left starts it at
			// the region's bottom. Above binds Top to the region's top y minus the popup's actual
			// height. For example, 400 - 150 = 250.
			switch (behavior.Orientation)
			{
				case PopupListOrientation.Below:
				case PopupListOrientation.Right:
					_popup.Top = regionTopLeft.Y;
					break;
				case PopupListOrientation.Left:
					_popup.Top = regionBottomRight.Y;
					break;
				case PopupListOrientation.Above:
					var topMultiBinding = new MultiBinding
					{
						Converter = new AlignConverter(regionTopLeft.Y),
						Mode = BindingMode.TwoWay
					};

					topMultiBinding.Bindings.Add(new Binding
					                             {
						                             Source = _popup,
						                             Path = new PropertyPath(FrameworkElement.ActualHeightProperty)
					                             });

					_popup.SetBinding(Window.TopProperty, topMultiBinding);
					break;
			}

			view.RegisterPerformerView(this);			
			_popup.Show();
		}

		private void Popup_LostFocus(object sender, RoutedEventArgs e)
		{
			if (_popup == null || IsDisposed || _view.IsDisposed)
			{
				return;
			}

			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug("Closing and disposing pop-up list.");
			}

			// Stopping comes before disposal so the performer ends its operation before releasing
			// its resources.
			_performer.Stop();
			_performer.Dispose();
		}

		private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			HandleInputDown(sender, e);
		}

		private void Button_TouchDown(object sender, TouchEventArgs e)
		{
			HandleInputDown(sender, e);
		}
		private void HandleInputDown(object sender, InputEventArgs e)
		{
			if (_popup == null || IsDisposed || _view.IsDisposed)
			{
				return;
			}

			// Marking the event handled stops the press from routing on to elements beneath the
			// popup.
			e.Handled = true;

			var index = GetAddressIndex((UIElement) sender);
			var click = _performer.ListBehavior as PopupListClickBehavior;
			if (click != null)
			{
				// With a click behavior the index is clamped to the last address. For example,
				// index 5 with 3 addresses becomes 2, and with no addresses it becomes -1.
				index = Math.Min(click.Addresses.Count() - 1, index);
			}

			try
			{
				_performer.HandleItemClick(index);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("List popup OnClick error", ex);
			}
			finally
			{
				// The performer is stopped even when the click handler throws, so the popup is
				// always dismissed.
				_performer.Stop();
			}
		}

		private void Performer_Finished(object sender, EventArgs e)
		{
			// Finished is the signal to close the window and release every controller.
			Dispose();
		}

		/// <summary>Identifies the <see cref="AddressIndexProperty"/> <see langword="static"/> field.</summary>
		public static readonly DependencyProperty AddressIndexProperty = DependencyProperty.RegisterAttached
		(
			"AddressIndex",
			typeof (int),
			typeof (UIElement),
			new FrameworkPropertyMetadata(0)
		);

		/// <summary>
		/// Captions are compared with string.CompareTo, and the index takes no part in ordering.
		/// </summary>
		private sealed class CaptionIndex : Tuple<string, int>, IComparable<CaptionIndex>
		{
			public CaptionIndex(string caption, int index)
				: base(caption, index)
			{
			}

			public string Caption
			{
				get { return Item1; }
			}

			public int Index
			{
				get { return Item2; }
			}

			public int CompareTo(CaptionIndex other)
			{
				return Caption.CompareTo(other.Caption);
			}
		}

		private class AlignConverter : IMultiValueConverter
		{
			private readonly double _regionLocation;


			public AlignConverter(double regionLocation)
			{
				_regionLocation = regionLocation;
			}


			public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
			{
				// Subtracting the popup's own width or height from the region coordinate places
				// its far edge on that coordinate.
				return _regionLocation - (double)values[0];
			}

			public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
			{
				// ConvertBack always returns the fixed region coordinate. This keeps the two-way
				// binding from altering the anchor.
				return new object[] { _regionLocation };
			}
		}

		#region IDisposable Members

		/// <summary>Gets a value indicating whether this instance has been disposed.</summary>
		/// <value><see langword="true"/> if disposed; otherwise, <see langword="false"/>.</value>
		public bool IsDisposed { get; private set; }

		/// <summary>Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="PopupListPerformerView"/> is reclaimed by garbage collection, if it is not
		/// already disposed.</summary>
		~PopupListPerformerView()
		{
			// From the finalizer, managed cleanup is skipped, but the view is still marked
			// disposed and Disposed is raised.
			Dispose(false);
		}

		/// <summary>Releases resources being held by this instance.</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		/// <summary>Releases the unmanaged resources used by the <see cref="PopupListPerformerView"/> and optionally releases the managed resources.</summary>
		/// <param name="disposing">If <see langword="true" />, release both managed and unmanaged resources; otherwise, release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			// A repeated call returns here, so the handlers are removed and Disposed is raised
			// only once.
			if (IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				_performer.Finished -= Performer_Finished;
				_performer.Start -= Performer_Start;

				// The field is cleared before Close so that focus or input handlers raised during
				// closing return early.
				var popup = _popup;
				_popup = null;
				if (popup != null)
				{
					popup.LostFocus -= Popup_LostFocus;
					var panel = popup.Content as Panel;
					if (panel != null)
					{
						foreach (UIElement element in panel.Children)
						{
							element.MouseLeftButtonDown -= Button_MouseLeftButtonDown;
							element.TouchDown -= Button_TouchDown;
						}

						BandPanel.ReleaseBandPanel(panel);
					}

					popup.Close();
				}
				
				foreach (var buttonFormatController in _buttonControllers)
				{
					buttonFormatController.Dispose();
				}
				_buttonControllers.Clear();
			}

			// The flag is set only after cleanup finishes.
			IsDisposed = true;
			OnDisposed(EventArgs.Empty);
		}

		/// <summary>Occurs when this instance is disposed.</summary>
		public event EventHandler Disposed;

		/// <summary>Raises the <see cref="Disposed"/> event.</summary>
		/// <param name="e">An <see cref="EventArgs"/> instance containing event data.</param>
		protected virtual void OnDisposed(EventArgs e)
		{
			Disposed?.Invoke(this, e);
		}

		#endregion

		#region Attached Member Helpers

		/// <summary>Gets a value indicating the index of the address when the specified popup-list element is clicked..</summary>
		/// <param name="element">On which to find the value.</param>
		/// <returns>The value.</returns>
		public static int GetAddressIndex(UIElement element)
		{
			// A null element throws instead of returning the default of 0, which would silently
			// target the first address.
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			return (int) element.GetValue(AddressIndexProperty);
		}

		/// <summary>Sets a value indicating the index of the address when the specified popup-list element is clicked..</summary>
		/// <param name="element">On which to set the value.</param>
		/// <param name="value">The new value.</param>
		public static void SetAddressIndex(UIElement element, int value)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			element.SetValue(AddressIndexProperty, value);
		}

		#endregion
	}
}
