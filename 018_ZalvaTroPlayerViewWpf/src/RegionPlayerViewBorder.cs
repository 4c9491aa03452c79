/*
 * A WPF border that can paint a drop shadow beneath itself and clip its child to the border's
 * corner radius. The shadow is measured, arranged and rendered alongside the border's own layout
 * passes.
 */
using System.Windows;
using System.Windows.Media;
using ZalvaTro.PlayerViewWpf.Controls;
using System.Windows.Controls;
using ZalvaTro.Contracts.Base.Controls;

namespace ZalvaTro.PlayerViewWpf
{
	internal class RegionPlayerViewBorder : Border
	{
		public RegionPlayerViewBorder()
		{
			PilePanel.SetPilable(this, false);
		}

		#region Shadow

		private DropShadowComponent _shadow;
		/// <summary>Gets or sets the shadow.</summary>
		public DropShadowComponent Shadow
		{
			get { return _shadow; }
			set
			{
				if (_shadow != value)
				{
					_shadow = value;
					// Assigning the owner ties the shadow to this border; both invalidations are
					// needed because the shadow is sized in ArrangeOverride and drawn in OnRender.
					if (value != null) value.Owner = this;
					InvalidateArrange();
					InvalidateVisual();
				}
			}
		}
		protected override Size MeasureOverride(Size constraint)
		{
			if (_shadow != null) _shadow.Measure(constraint);
			return base.MeasureOverride(constraint);
		}

		#endregion

		#region Clipping

		protected override Size ArrangeOverride(Size finalSize)
		{
			// The clip is rebuilt on every arrange from the arranged size, so it follows resizes.
			finalSize = base.ArrangeOverride(finalSize);
			CornerRadius radius = CornerRadius;
			Thickness thickness = BorderThickness;
			var area = new Rect(finalSize);
			var childRef = Child;
			if (childRef != null && !GpuIssueWorkaround.IsClippingDisabled)
			{
				childRef.Clip = BorderComponent.GenerateClipGeometryIfRounded(radius, area, thickness);
			}
			if (_shadow != null) _shadow.Arrange(finalSize);
			return finalSize;
		}

		protected override void OnRender(DrawingContext dc)
		{
			// Drawing the shadow first lets the border's background and child paint over it.
			if (_shadow != null) _shadow.Render(dc);
			base.OnRender(dc);
		}

		#endregion
	}
}
