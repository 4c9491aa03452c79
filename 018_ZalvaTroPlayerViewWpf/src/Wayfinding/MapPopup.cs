using ZalvaTro.Base;
using Signage.Wayfinding;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// Holds parameters for application and removal of a map popup.
	/// </summary>
	internal class MapPopup
	{
		#region En/decapsulation

		/// <param name="zIndex">
		/// Each <see cref="RegionPlayerViewController"/> has a <see cref="RegionPlayerViewController.ViewZIndex"/> property, but as we plan
		/// to reuse instances, we provide a way to set it for the duration of the popup here.
		/// Once <see cref="MapPopup.RemoveFromView()"/> is called, we restore the original value.
		/// </param>
		public MapPopup(
			RegionPlayerViewController controller,
			System.Windows.Controls.Panel host,
			ZoomAndPanProperties zapProperties,
			int zIndex)
		{
			if (controller == null) { throw new ArgumentNullException(nameof(controller)); }
			if (host == null) { throw new ArgumentNullException(nameof(host)); }
			if (zapProperties == null) { throw new ArgumentNullException(nameof(zapProperties)); }

			Controller = controller;
			_host = host;
			_zapProperties = zapProperties;
			// The popup subscribes here so it follows every pan or zoom of the map; nothing shown
			// unsubscribes, so the handler stays attached for the popup's lifetime.
			_zapProperties.ContentTransformPropertyChanged += ZapProperties_ContentTransformPropertyChanged;
			// The original position and z-index are captured before the z-index is overwritten, so
			// both can be restored when the popup is removed.
			_originalLocation = new PointD(Controller.ViewLeft, Controller.ViewTop);
			_originalZIndex = Controller.ViewZIndex;
			Controller.ViewZIndex = zIndex;

			// The token returned by the rehost call is kept so the player can later be returned to
			// its original host.
			_rehostToken = this.TemplateView.RehostRegionPlayer(this.Controller.Player, host);
		}

		public RegionPlayerViewController Controller { get; }
		private TemplatePlayerView TemplateView { get { return this.Controller.TemplateView; } }

		private readonly Panel _host;
		private readonly ZoomAndPanProperties _zapProperties;
		private readonly PointD _originalLocation;
		private readonly int _originalZIndex;
		private readonly object _rehostToken;

		#endregion

		#region Properties

		/// <summary>
		/// Interface graphics are anchored here. Value is in <see cref="ContentArea"/> coordinate system.
		/// Initial value is taken from the destination's <see cref="RegionPlayerViewController.ViewLeft"/>
		/// and <see cref="RegionPlayerViewController.ViewTop"/>, since the <see cref="ContentArea"/>
		/// coordinate system and each floor's local content coordinate system are very likely the
		/// same, since the reference floor is usually the top floor, and all other floors are
		/// usually adjusted relative to the reference floor (unless admin-defined map content
		/// was used).
		/// </summary>
		public PointD? ActualLocation { get; private set; }
		public int? FloorIndex { get; private set; }

		private PopupAlignment _alignment;
		public PopupAlignment Alignment
		{
			get { return _alignment; }
			set
			{
				if (_alignment != value)
				{
					_alignment = value;
					this.UpdatePosition();
				}
			}
		}

		private PointD _offset = new PointD(0, 0);
		public PointD Offset
		{
			get { return _offset; }
			set
			{
				if (_offset != value)
				{
					_offset = value;
					this.UpdatePosition();
				}
			}
		}

		#endregion

		#region Methods

		public void SetLocation(PointD location, int floorIndex)
		{
			this.ActualLocation = location;
			this.FloorIndex = floorIndex;
			this.UpdatePosition();
		}

		#endregion

		#region Implementation

		private void UpdatePosition()
		{
			// Until SetLocation has been called there is no anchor, so alignment, offset and
			// transform changes are ignored.
			if (ActualLocation == null) { return; }
			var actual = ActualLocation.Value;

			// FloorIndex is always set together with ActualLocation in SetLocation, so it is
			// non-null once the guard above passes.
			var contentLocation = _zapProperties.ActualToViewport(actual.X, actual.Y, FloorIndex!.Value);
			var alignmentDelta = AlignmentDelta(contentLocation);
			this.Controller.ViewLeft = contentLocation.X + alignmentDelta.X;
			this.Controller.ViewTop = contentLocation.Y + alignmentDelta.Y;
		}

		/// <summary>
		/// Offset in <see cref="ContentArea"/> viewport coordinates.
		/// </summary>
		private PointD AlignmentDelta(Point contentLocation)
		{
			// The host's actual size is the viewport, and the popup's own view size is passed so
			// alignment can shift the popup relative to its anchor.
			return new PopupAlignmentDelta(Alignment, containerSize: new SizeD(_host.ActualWidth, _host.ActualHeight))
			{
				Offset = this.Offset,
				PopupSize = new SizeD(Controller.ViewWidth, Controller.ViewHeight)
			}
			.Value(new PointD(contentLocation.X, contentLocation.Y));
		}

		/// <summary>
		/// Stops following the map, gives the region view back to its template and puts it back
		/// where and at the z-order it was before it popped up.
		/// </summary>
		public void Release()
		{
			_zapProperties.ContentTransformPropertyChanged -= ZapProperties_ContentTransformPropertyChanged;
			TemplateView.ReclaimRegionPlayer(_rehostToken);
			Controller.ViewLeft = _originalLocation.X;
			Controller.ViewTop = _originalLocation.Y;
			Controller.ViewZIndex = _originalZIndex;
		}

		private void ZapProperties_ContentTransformPropertyChanged(object sender, EventArgs e)
		{
			UpdatePosition();
		}

		#endregion
	}
}
