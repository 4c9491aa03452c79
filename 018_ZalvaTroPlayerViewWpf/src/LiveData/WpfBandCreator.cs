/*
 * Builds the WPF panels and label controllers for live data bands. CreateBand makes a transparent
 * BandPanel and binds its size and canvas position to the band view model. It then creates one
 * LiveDataLabelController per label view model and wraps the panel in a WpfBand. Header and footer
 * bands are built from the player's header and footer data, sized to the host region width and the
 * player's header or footer height, docked top or bottom, and bound for height only. The page
 * stored by CreateBand is shared with every later label creation, including header and footer
 * labels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using Signage.LiveData;
using Signage.Contents;
using Signage.Regions;

using ContentManager.DataModel;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class WpfBandCreator : IBandCreator
	{
		//*********************************************************************
		//
		// Private Members
		//
		//*********************************************************************
		private readonly LiveDataViewModel _viewModel;
		/// <summary>
		/// Holds the page from the latest CreateBand call; CreateLabel binds each new controller to
		/// it.
		/// </summary>
		private LiveDataPage _page;

		//*********************************************************************
		//
		// Private Properties
		//
		//*********************************************************************

		private LiveDataPlayer Player { get { return _viewModel.Player; } }
		private FreeFormEventListLayout Layout { get { return Player.FreeFormLayout; } }

		//*********************************************************************
		//
		// Constructor
		//
		//*********************************************************************
		#region Constructor

		public WpfBandCreator(LiveDataViewModel viewModel)
		{
			_viewModel = viewModel;
		}

		#endregion

		//*********************************************************************
		//
		// IBandCreator Implementation
		//
		//*********************************************************************
		#region IBandCreator Implementation

		public IBand CreateBand(LiveDataPage page, BandViewModel bandViewModel)
		{
            // Stored before any label is created, because CreateLabel reads this field rather than
            // taking the page as an argument.
            _page = page;

			// A Transparent background, unlike a null one, lets the whole panel area take part in
			// WPF hit testing.
			var bandPanel = new BandPanel() { Background = Brushes.Transparent };
			SetBandPanelBoundsBindings(bandPanel, bandViewModel);
			CreateBandLabels(bandPanel, bandViewModel);
			return new WpfBand(bandPanel) { ViewModel = bandViewModel };
		}

		private static void SetBandPanelBoundsBindings(BandPanel bandPanel, BandViewModel bandViewModel)
		{
			SetBandPanelBinding(bandPanel, BandPanel.HeightProperty, bandViewModel, "Height");
			SetBandPanelBinding(bandPanel, BandPanel.WidthProperty, bandViewModel, "Width");
			SetBandPanelBinding(bandPanel, Canvas.LeftProperty, bandViewModel, "Left");
			SetBandPanelBinding(bandPanel, Canvas.TopProperty, bandViewModel, "Top");
		}

		private static void SetBandPanelBinding(BandPanel bandPanel, DependencyProperty dp, object source, string sourcePropertyName)
		{
			// The view model is the explicit binding source, so the panel moves and resizes
			// whenever the model reports a change to the named property.
			bandPanel.SetBinding(dp, new Binding() { Source = source, Path = new PropertyPath(sourcePropertyName) });
		}

		private void CreateBandLabels(BandPanel band, BandViewModel bandViewModel)
		{
			foreach (var labelViewModel in bandViewModel.AllLabelViewModels)
                CreateLabel(band, bandViewModel, labelViewModel);
		}

        private void CreateLabel(BandPanel band, BandViewModel bandViewModel, LabelViewModel labelViewModel)
        {
            // The controller is bound to the live data model, the band model and the page, and
            // added to the band. Initialize runs last, so it runs with all of these already in
            // place.
            var controller = new LiveDataLabelController(labelViewModel, band);
            controller.BindToLiveDataViewModel(_viewModel);
            controller.BindToBandViewModel(bandViewModel);
            controller.BindToLiveDataPage(_page);
            band.AddLabel(controller);
            controller.Initialize();
        }

		public IBand CreateHeaderBand()
		{
			var template = new BandTemplate(Player.HeaderBandData);

			// Header labels get a band view model of type Item, built through the same factory as
			// ordinary bands.
			var viewModel = WpfLabelViewModel.CreateBandViewModel(BandType.Item, template, Player.Context, _viewModel.Container);
			var runtimeProperties = Player.HostRegionPlayer.RuntimeProperties;
			viewModel.Width = runtimeProperties.Width;
			viewModel.Height = Player.HeaderHeight;
			// DesignedHeight is set to the same value as Height, so the header starts at its
			// designed size.
			viewModel.DesignedHeight = Player.HeaderHeight;

			// Only Height is bound here; width comes from stretching inside the parent, and dock
			// position replaces the Canvas Left/Top bindings used by CreateBand.
			var bandPanel = new BandPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
			SetBandPanelBinding(bandPanel, BandPanel.HeightProperty, viewModel, "Height");
			CreateBandLabels(bandPanel, viewModel);
			DockPanel.SetDock(bandPanel, Dock.Top);

			return new WpfBand(bandPanel) { ViewModel = viewModel };
		}

		public IBand CreateFooterBand()
		{
			// The footer reads its data through Player.Layout, while the header reads
			// Player.HeaderBandData directly.
			var template = new BandTemplate(Player.Layout.FooterData);
			var viewModel = WpfLabelViewModel.CreateBandViewModel(BandType.Item, template, Player.Context, _viewModel.Container);
			var runtimeProperties = Player.HostRegionPlayer.RuntimeProperties;
			viewModel.Width = runtimeProperties.Width;
			viewModel.Height = Player.FooterHeight;
			viewModel.DesignedHeight = Player.FooterHeight;

			var bandPanel = new BandPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
			// Docks at the bottom of a containing DockPanel, opposite the header.
			DockPanel.SetDock(bandPanel, Dock.Bottom);
			SetBandPanelBinding(bandPanel, BandPanel.HeightProperty, viewModel, "Height");
			CreateBandLabels(bandPanel, viewModel);
			return new WpfBand(bandPanel) { ViewModel = viewModel };
		}

		#endregion
	}
}
