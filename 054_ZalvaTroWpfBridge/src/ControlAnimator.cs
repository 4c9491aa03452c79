/*
 * Animates a WPF control when its IsEnabled changes, in one of two modes picked by the
 * constructor. In the first, the control is visible only while enabled and its opacity fades. In
 * the second, its background and foreground brushes fade between an enabled and a disabled color.
 * Both modes raise AnimationCompleted after the animation they track ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalvaTro.WpfBridge
{
	class ControlAnimator
	{
		/// <summary>
		/// Visibility mode: the current IsEnabled value sets Visibility right away, with no
		/// animation.
		/// </summary>
		public ControlAnimator(Control control)
		{
			Control = control ?? throw new ArgumentNullException(nameof(control));

			Control.IsEnabledChanged += Control_AnimateVisibilityWhenEnabledChanges;

			UpdateControlVisibility();
		}

		/// <summary>
		/// Color mode: replaces both brushes with new solid brushes in the current colors, so the
		/// handler always animates brushes made here.
		/// </summary>
		public ControlAnimator(Control control, Color enabledForegroundColor, Color disabledForegroundColor, Color enabledBackgroundColor, Color disabledBackgroundColor)
		{
			Control = control ?? throw new ArgumentNullException(nameof(control));
			EnabledForegroundColor = enabledForegroundColor;
			DisabledForegroundColor = disabledForegroundColor;
			EnabledBackgroundColor = enabledBackgroundColor;
			DisabledBackgroundColor = disabledBackgroundColor;

			Control.IsEnabledChanged += Control_AnimateColorsWhenEnabledChanges;
			control.Background = new SolidColorBrush(CurrentBackgroundColor);
			control.Foreground = new SolidColorBrush(CurrentForegroundColor);
		}

		public Control Control { get; }

		public Color EnabledForegroundColor { get; }
		public Color DisabledForegroundColor { get; }
		Color CurrentForegroundColor
		{
			get { return Control.IsEnabled ? EnabledForegroundColor : DisabledForegroundColor; }
		}
		public Color EnabledBackgroundColor { get; }
		public Color DisabledBackgroundColor { get; }
		Color CurrentBackgroundColor
		{
			get { return Control.IsEnabled ? EnabledBackgroundColor : DisabledBackgroundColor; }
		}

		/// <summary>
		/// Read at each change, so setting it after construction affects the next animation; the
		/// default is 150 ms.
		/// </summary>
		public Duration AnimationDuration { get; set; } = TimeSpan.FromMilliseconds(150);

		void UpdateControlVisibility()
		{
			Control.Visibility = (Control.IsEnabled)
				? Visibility.Visible
				: Visibility.Collapsed;
		}

		void Control_AnimateVisibilityWhenEnabledChanges(object sender, DependencyPropertyChangedEventArgs e)
		{
			if(sender == Control)
			{
				UpdateControlVisibility();

				// Enabled fades from 0 to 1 and disabled from 1 to 0; end is always the other
				// endpoint.
				var start = (Control.IsEnabled) ? 0.0 : 1.0;
				var end = 1.0 - start;

				var animation = new DoubleAnimation(start, end, AnimationDuration);
				animation.Completed += (s, o) => OnAnimationCompleted(EventArgs.Empty);
				Control.BeginAnimation(Control.OpacityProperty, animation);
			}
		}

		void Control_AnimateColorsWhenEnabledChanges(object sender, DependencyPropertyChangedEventArgs e)
		{
			if(sender == Control)
			{
				// Giving only a target color makes the animation start from the brush's present
				// color, so a fade that is already running carries on smoothly.
				var backgroundAnimation = new ColorAnimation(CurrentBackgroundColor, AnimationDuration);
				Control.Background.BeginAnimation(SolidColorBrush.ColorProperty, backgroundAnimation);

				var foregroundAnimation = new ColorAnimation(CurrentForegroundColor, AnimationDuration);
				// Only the foreground animation raises the event, so it fires once per change.
				foregroundAnimation.Completed += (s, o) => OnAnimationCompleted(EventArgs.Empty);
				Control.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, foregroundAnimation);
			}
		}

		protected virtual void OnAnimationCompleted(EventArgs e)
		{
			AnimationCompleted?.Invoke(this, e);
		}

		public event EventHandler AnimationCompleted;
	}
}
