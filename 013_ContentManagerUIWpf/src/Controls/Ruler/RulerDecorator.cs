/*
 * Toggleable decorator that creates a RulerAdorner over the UIElement in its DataContext. It
 * passes its ShowGuideLines, LockGuideLines and ZoomScale values on to that adorner. It also reads
 * and writes the adorner's guide-line settings through LayoutUserSettings.
 */
using System.Windows;
using ContentManager.UI.Shared.Settings;

namespace ContentManager.UI.Wpf.Controls.Ruler
{
	public class RulerDecorator : DecoratorToggleBase<RulerAdorner>
	{
		public static readonly DependencyProperty ShowGuideLinesProperty =
			DependencyProperty.Register("ShowGuideLines", typeof(bool), typeof(RulerDecorator), new FrameworkPropertyMetadata(true));

		public static readonly DependencyProperty LockGuideLinesProperty =
			DependencyProperty.Register("LockGuideLines", typeof(bool), typeof(RulerDecorator), new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty ZoomScaleProperty =
			DependencyProperty.Register("ZoomScale", typeof(double), typeof(RulerDecorator), new FrameworkPropertyMetadata(1D));

		public bool ShowGuideLines
		{
			get { return (bool)GetValue(ShowGuideLinesProperty); }
			set { SetValue(ShowGuideLinesProperty, value); }
		}

		public bool LockGuideLines
		{
			get { return (bool)GetValue(LockGuideLinesProperty); }
			set { SetValue(LockGuideLinesProperty, value); }
		}

		public double ZoomScale
		{
			get { return (double)GetValue(ZoomScaleProperty); }
			set { SetValue(ZoomScaleProperty, value); }
		}

		protected override RulerAdorner Create()
		{
			// If DataContext is not a UIElement, the adorner is built with a null container.
			return new RulerAdorner(DataContext as UIElement);
		}

		protected override int ZIndex
		{
			// Uses the highest possible z-index.
			get { return int.MaxValue; }
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// Changes are only passed on while an adorner exists. A value set before then is not
			// forwarded by this method.
			if (TypedAdorner != null)
			{
				if (e.Property == ShowGuideLinesProperty)
				{
					TypedAdorner.ShowGuideLines((bool)e.NewValue);
				}
				else if (e.Property == LockGuideLinesProperty)
				{
					TypedAdorner.LockGuideLines((bool)e.NewValue);
				}
				else if (e.Property == ZoomScaleProperty)
				{
					TypedAdorner.ZoomScale = (double)e.NewValue;
				}
			}
			base.OnPropertyChanged(e);
		}

		public void ReadSettings(LayoutUserSettings settings)
		{
			if (settings == null)
			{
				return;
			}
			// CreateAdorner is called first so that TypedAdorner can be used directly afterwards.
			// A null settings object skips both steps.
			CreateAdorner();
			TypedAdorner.ReadSettings(settings);
		}

		public void WriteSettings(LayoutUserSettings settings)
		{
			if (settings == null)
			{
				throw new System.ArgumentNullException("settings");
			}
			// Without an adorner, the settings object is left untouched rather than cleared.
			if (TypedAdorner != null)
			{
				TypedAdorner.WriteSettings(settings);
			}
		}
	}
}
