/*
 * Builds one forecast panel: a BandPanel holding day, temperature, description and
 * condition-picture labels. Each label is a LiveDataLabelController driven by a view model from
 * ConditionsViewModel. The owning view places the panel in a grid cell with AddToGrid, fills it
 * with SetForecast and later disposes it, which releases the band panel and the view model. Each
 * controller is added to the band panel before its Initialize call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.Weather;
using ZalvaTro.PlayerViewWpf.LiveData;
using Signage.Weather;
using Color = System.Windows.Media.Color;
using LinearGradientBrush = System.Windows.Media.LinearGradientBrush;

namespace ZalvaTro.PlayerViewWpf.Weather
{
    // Represents one Day/Condition panel
    internal class ConditionsView : IDisposable
    {
        /// <summary>
        /// Used to reach the player's layout, which decides the header shading and the panel
        /// arrangement.
        /// </summary>
        private readonly WeatherPlayerView _playerView;
        private WeatherPlayer Player => _playerView.TypedPlayer;

        private readonly BandPanel _bandPanel;
        private readonly ConditionsViewModel _viewModel;

        public ConditionsView(WeatherPlayerView playerView)
        {
            _playerView = playerView;

            // Create band panel
            _bandPanel = new BandPanel();

            // Create view model
            _viewModel = new ConditionsViewModel(playerView);

            // Create LiveDataLabelControllers
            CreateDayLabel();

            // Temperature
            var temperatureLabelController = new LiveDataLabelController(_viewModel.TemperatureViewModel, _bandPanel);
            _bandPanel.AddLabel(temperatureLabelController);
            temperatureLabelController.Initialize();

            // Description
            var descriptionLabelController = new LiveDataLabelController(_viewModel.DescriptionViewModel, _bandPanel);
            _bandPanel.AddLabel(descriptionLabelController);
            descriptionLabelController.Initialize();

            // ConditionPicture
            var conditionLabelController = new LiveDataLabelController(_viewModel.ConditionViewModel, _bandPanel)
            {
                Format = Signage.LiveData.LiveDataLabelFormat.Media,
                ScaleMode = ImageScalingFromTextAlignment(_viewModel.ConditionViewModel.TextFormat?.Alignment),
                PlayWhenLoaded = true,
                IsMuted = true
            };
            _bandPanel.AddLabel(conditionLabelController);
            conditionLabelController.Initialize();
        }

        /// <summary>
        /// TopCenter maps to Top, BottomCenter to Bottom, MiddleLeft to Left and MiddleRight to
        /// Right. A null alignment or any other value gives Center.
        /// </summary>
        private static ImageScaleMode ImageScalingFromTextAlignment(ContentAlignment? alignment)
        {
            if (alignment.HasValue) switch (alignment.Value)
            {
                case ContentAlignment.TopCenter:
                    return ImageScaleMode.Top;
                case ContentAlignment.BottomCenter:
                    return ImageScaleMode.Bottom;
                case ContentAlignment.MiddleLeft:
                    return ImageScaleMode.Left;
                case ContentAlignment.MiddleRight:
                    return ImageScaleMode.Right;
            }
            return ImageScaleMode.Center;
        }

        private void CreateDayLabel()
        {
            var dayLabelController = new LiveDataLabelController(_viewModel.DayViewModel, _bandPanel);
            // When the layout asks for a shaded header, the day label gets a gradient from
            // translucent white (alpha 110) to faint black (alpha 40). An angle of 90 makes it run
            // top to bottom.
            if (Player.Layout.ShadeHeader)
            {
                var brighter = Color.FromArgb(110, 255, 255, 255);
                var darker = Color.FromArgb(40, 0, 0, 0);
                dayLabelController.Label.Background = new LinearGradientBrush(brighter, darker, 90);
            }
            _bandPanel.AddLabel(dayLabelController);
            dayLabelController.Initialize();
        }

        /// <summary>
        /// Horizontal layout: each call adds one new column, places the panel at column index and
        /// uses a 6-unit right margin as the gap. Otherwise it adds a row and uses a 6-unit bottom
        /// margin. Pass index equal to the number of panels already added, so the third panel
        /// (index 2) lands in the third new column.
        /// </summary>
        public void AddToGrid(Grid grid, int index)
        {
            // Add to grid
            if (Player.Layout.PanelArrangement == WeatherConditionsLayout.Arrangement.Horizontal)
            {
                _bandPanel.Margin = new Thickness(0, 0, 6, 0);
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetColumn(_bandPanel, index);
            }
            else
            {
                _bandPanel.Margin = new Thickness(0, 0, 0, 6);
                grid.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(_bandPanel, index);
            }
            grid.Children.Add(_bandPanel);
        }

        /// <summary>
        /// Only forwards to the view model. Which forecast index each panel gets is decided by the
        /// owning view.
        /// </summary>
        public void SetForecast(WeatherFeed feed, int index)
        {
            _viewModel.SetForecast(feed, index);
        }

        #region Disposal
        /// <summary>
        /// The finalizer only marks the object disposed. The band panel and the view model are
        /// released only through Dispose().
        /// </summary>
        ~ConditionsView()
        {
            Dispose(false);
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards against disposing the band panel and view model twice.
            if (IsDisposed)
                return;

            if (disposing)
            {
                _bandPanel.Dispose();
                _viewModel.Dispose();
            }

            IsDisposed = true;
        }
        #endregion
    }
}
