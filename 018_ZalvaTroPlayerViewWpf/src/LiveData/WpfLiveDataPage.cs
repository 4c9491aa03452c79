/*
 * Backs a live data page with a transparent Canvas. Each band's panel is added to or removed from
 * the canvas as the base class reports bands added or removed. FadeOpacity is clamped to 0..1 and
 * pushed to every LiveDataLabel inside each band panel and to the page background brush. A newly
 * added band takes the current fade at once. Size and min-size members forward to the canvas,
 * whose Canvas.Left/Top layout positions the band panels bound by the band creator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalvaTro.PlayerViewWpf.LiveData;
using ZalvaTro.UtilWpf;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class WpfLiveDataPage : LiveDataPage
	{
		//*********************************************************************
		//
		// Private Members
		//
		//*********************************************************************

		private readonly Panel _panel;

		//*********************************************************************
		//
		// Constructor
		//
		//*********************************************************************
		#region Constructor

		public WpfLiveDataPage()
		{
			_panel = new Canvas() { Background = Brushes.Transparent };
		}

		#endregion

		//*********************************************************************
		//
		// Public Properties
		//
		//*********************************************************************

		public Panel Panel
		{
			get { return this._panel; }
		}

		public Brush PanelBackground
		{
			get { return this._panel.Background; }
			set { this._panel.Background = value; }
		}
		
		//*********************************************************************
		//
		// Overrides
		//
		//*********************************************************************
		#region Overrides
		
		protected override void HandleBandAdded(IBand band)
		{
			// Bands that are not WpfBand have no panel to show; the fade call below also ignores
			// them.
			var wpfBand = band as WpfBand;
			if (wpfBand != null)
				_panel.Children.Add(wpfBand.Panel);

			//Added this below, so that each new band will inherit the fade opacity attribute
			SetFadeOpacityOnBand(band);
		}
		
		protected override void HandleBandRemoved(IBand band)
		{
			var wpfBand = band as WpfBand;
			if (wpfBand != null)
				_panel.Children.Remove(wpfBand.Panel);
		}

		//*********************************************************************
		//
		// Public Properties
		//
		//*********************************************************************

		private double _fadeOpacity = 1;
		public double FadeOpacity
		{
			get { return _fadeOpacity; }
			set
			{
				// Out-of-range values are clamped, so 1.5 becomes 1 and -0.2 becomes 0, before the
				// change check.
				if (value > 1)
					value = 1;
				else if (value < 0)
					value = 0;
				// No label walk happens when the clamped value equals the current one.
				if (_fadeOpacity != value)
				{
					_fadeOpacity = value;
					
					//Go through all bands and all containing labels and set their FadeOpacity value
					foreach (var panel in _panel.Children.OfType<Panel>())
					{
						SetFadeOpacityOnPanel(panel);
					}
					// The page background gets the same opacity as the labels, so the whole page
					// fades together.
					Presentation.SetBrushOpacity(PanelBackground, _fadeOpacity);
				}
			}
		}

		private void SetFadeOpacityOnBand(IBand band)
		{
			if(band is WpfBand)
			{
				var wpfBand = band as WpfBand;
				SetFadeOpacityOnPanel(wpfBand.Panel);
			}
		}

		private void SetFadeOpacityOnPanel(Panel panel)
		{
			// Only direct LiveDataLabel children of the band panel are updated; labels nested
			// deeper are not reached.
			foreach (var labelElements in panel.Children.OfType<LiveDataLabel>())
			{
				labelElements.FadeOpacity = _fadeOpacity;
			}
		}

		public IEnumerable<WpfBand> AllWpfBands
		{
			// Bands without a view model are left out, which keeps header-less or half-built bands
			// out of callers' loops.
			get { return AllBands.OfType<WpfBand>().Where(x => x.ViewModel != null ); }
		}

		public IEnumerable<WpfBand> WpfItemBands
		{
			get { return ItemBands.OfType<WpfBand>(); }
		}

		#endregion

		//*********************************************************************
		//
		// IElement Implementation
		//
		//*********************************************************************
		#region IElement Implementation

		public override double Width
		{
			// Reads NaN when no width has been set, which is also the state ClearWidth restores.
			get { return _panel.Width; }
			set { _panel.Width = value; }
		}

		public override double Height
		{
			get { return _panel.Height; }
			set { _panel.Height = value; }
		}

		public override double ActualWidth
		{
			// Set by the last layout pass, so it reads 0 before the canvas is arranged.
			get { return _panel.ActualWidth; }
		}

		public override double ActualHeight
		{
			get { return _panel.ActualHeight; }
		}

		public override double MinWidth
		{
			get { return _panel.MinWidth; }
			set { _panel.MinWidth = value; }
		}

		public override double MinHeight
		{
			get { return _panel.MinHeight; }
			set { _panel.MinHeight = value; }
		}

		public override void ClearWidth()
		{
			// Removing the local value lets the canvas size come from layout again instead of a
			// fixed width.
			_panel.ClearValue(FrameworkElement.WidthProperty);
		}

		public override void ClearHeight()
		{
			_panel.ClearValue(FrameworkElement.HeightProperty);
		}

		#endregion
	}
}
