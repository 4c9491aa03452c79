/*
 * Movable, resizable canvas content that tracks its own selection and placement. Its bounds are
 * Canvas.Left and Canvas.Top plus Width and Height. Changes to these raise BoundsChanged, which
 * MutableCanvas uses to redraw its selection frame, and they also mark Viewbox for a recompute
 * after the next layout pass. Mouse presses toggle or take the selection before child elements
 * handle them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Controls
{
	public abstract class MoveResizeContent : BackgroundContentControl, IDragElement
	{
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
			typeof(bool),
			typeof(MoveResizeContent),
			new PropertyMetadata(false));

		public static readonly DependencyProperty ViewboxProperty = DependencyProperty.Register("Viewbox",
			typeof (Rect),
			typeof (MoveResizeContent),
			new PropertyMetadata(Rect.Empty));

		private bool _viewboxChanged;

		protected MoveResizeContent()
		{
			Style = TryFindResource("MoveResizeContentStyle") as Style;
			Loaded += This_Loaded;
			// The Viewbox recompute waits for LayoutUpdated so that TranslatePoint sees the
			// arranged position rather than the position before the change.
			LayoutUpdated += MoveResizeContent_LayoutUpdated;
		}

		private void MoveResizeContent_LayoutUpdated(object sender, EventArgs e)
		{
			if (_viewboxChanged)
			{
				_viewboxChanged = false;
				UpdateViewbox();
			}
		}

		private void This_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateViewbox();
		}

		/// <summary>
		/// Every edge pair is accepted, so content of this type can be a snap target on any edge.
		/// </summary>
		public bool IsValidEdge(MoveResizeEdge edgeToCheck, MoveResizeEdge edgeToShow)
		{
			return true;
		}

		public bool IsAbsolutePosition
		{
			// Returning false makes MoveResizeThumb translate this item's Bounds into absolute
			// coordinates before snapping.
			get { return false; }
		}

		public event EventHandler IsSelectedChanged;
		private void OnIsSelectedChanged(EventArgs e)
		{
			if (IsSelectedChanged != null)
			{
				IsSelectedChanged(this, e);
			}
		}

		public bool IsSelected
		{
			get { return (bool) GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public Rect Viewbox
		{
			get { return (Rect) GetValue(ViewboxProperty); }
			set { SetValue(ViewboxProperty, value); }
		}

		public void UpdateViewbox()
		{
			if (BackgroundContainer != null)
			{
				// Position is relative to the background container, while size comes from the
				// Width and Height properties, not the rendered size.
				Viewbox= new Rect(TranslatePoint(new Point(0, 0), BackgroundContainer), new Size(Width, Height));
			}
		}

		public event EventHandler BoundsChanged;
		private void OnBoundsChanged(EventArgs e)
		{
			if (BoundsChanged != null)
			{
				BoundsChanged(this, e);
			}
		}

		public Rect Bounds
		{
			get { return new Rect(Left, Top, Width, Height); }
			set
			{
				// An empty rect is ignored. Each of the four assignments raises BoundsChanged on
				// its own, so listeners can see a half-applied rect.
				if (!value.IsEmpty)
				{
					Left = value.Left;
					Top = value.Top;
					Width = value.Width;
					Height = value.Height;
				}
			}
		}

		private double Left
		{
			get { return Canvas.GetLeft(this); }
			set { Canvas.SetLeft(this, value); }
		}

		private double Top
		{
			get { return Canvas.GetTop(this); }
			set { Canvas.SetTop(this, value); }
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == IsSelectedProperty)
			{
				OnIsSelectedChanged(EventArgs.Empty);
			}
			else if (e.Property == BackgroundContainerProperty || e.Property == WidthProperty || e.Property == HeightProperty || e.Property == Canvas.LeftProperty || e.Property == Canvas.TopProperty)
			{
				_viewboxChanged = true;

				// A container change moves only the Viewbox, not the item's own bounds.
				if (e.Property != BackgroundContainerProperty)
				{
					OnBoundsChanged(EventArgs.Empty);
				}
			}
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			if (!e.Handled)
			{
				MutableCanvas canvas = Presentation.GetParent(this) as MutableCanvas;
				if (canvas != null)
				{
					// Control or Shift toggles this item. A plain click on an unselected item
					// replaces the selection, while a plain click on a selected item keeps the
					// whole group so it can be dragged together.
					if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
					{
						IsSelected = !IsSelected;
					}
					else if (!IsSelected)
					{
						canvas.DeselectAll();
						IsSelected = true;
					}
				}
			}
			base.OnPreviewMouseDown(e);
		}
	}
}
