/*
 * Holds the four label view models for one forecast panel. Each is created from a field definition
 * in the player's layout and initialized against the player's container. SetForecast pulls the
 * day, temperature, description and condition image for one forecast index from the feed. The
 * condition image goes either to Media, loaded from a resource, or to FieldDataValue as a path,
 * depending on whether the feed reports it as cached. Disposal disposes all four view models.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Download.Weather;
using ZalvaTro.PlayerViewWpf.LiveData;
using Signage.Weather;

namespace ZalvaTro.PlayerViewWpf.Weather
{
    internal class ConditionsViewModel : IDisposable
    {
        private readonly WeatherPlayerView _playerView;
        private WeatherPlayer Player => _playerView.TypedPlayer;


        public WpfLabelViewModel DayViewModel { get; }
        public WpfLabelViewModel ConditionViewModel { get; }
        public WpfLabelViewModel TemperatureViewModel { get; }
        public WpfLabelViewModel DescriptionViewModel { get; }


        /// <summary>
        /// A new array is built on each access. It is used to dispose all four view models
        /// together.
        /// </summary>
        private IEnumerable<WpfLabelViewModel> AllViewModels => new[]
        {
            DayViewModel,
            ConditionViewModel,
            TemperatureViewModel,
            DescriptionViewModel
        };


        public ConditionsViewModel(WeatherPlayerView playerView)
        {
            // Checked first, because the Player property used below dereferences _playerView.
            if (playerView is null) throw new System.ArgumentNullException(nameof(playerView)); // net48 has no ArgumentNullException.ThrowIfNull

            _playerView = playerView;

            // Create label view models
            DayViewModel = CreateLabelViewModel(Player.Layout.DayFieldData);
            TemperatureViewModel = CreateLabelViewModel(Player.Layout.TemperatureFieldData);
            DescriptionViewModel = CreateLabelViewModel(Player.Layout.DescriptionFieldData);

            // Only the condition picture gets an ImageTextConverter, cached and centre-scaled. The
            // other three labels keep their default converters.
            var converters = new ImageTextConverter[] {new ImageTextConverter
            {
                IsCached = true, ScaleMode = ImageScaleMode.Center
            }};
            ConditionViewModel = CreateLabelViewModel(Player.Layout.ConditionPictureFieldData, converters);
        }

        /// <summary>
        /// Converters are replaced only when supplied, and they are assigned before Initialize runs
        /// against the player's container.
        /// </summary>
        private WpfLabelViewModel CreateLabelViewModel(FieldData fieldData, IEnumerable<TextConverter>? converters = null)
        {
            var viewModel = new WpfLabelViewModel(fieldData, Player.Context);
            if (converters != null) viewModel.Converters = converters;
            viewModel.Initialize(Player.Container);
            return viewModel;
        }

        public void SetForecast(WeatherFeed feed, int index)
        {
            DayViewModel.FieldDataValue = feed.ForecastDay(index, Player.Context);
            // The temperature is formatted with the content's chosen unit and the context's format
            // provider.
            TemperatureViewModel.FieldDataValue = feed.ForecastTemperature(index, Player.TypedContent.TemperatureUnit, Player.Context.FormatProvider);
            DescriptionViewModel.FieldDataValue = feed.ForecastDescription(index);
            // When the feed reports the image as cached, a returned path p is loaded as the
            // resource p.png and set as Media. Otherwise the raw path goes into FieldDataValue.
            var conditionImagePath = feed.ForecastImagePath(index, out var isCached);
            if (isCached)
            {
                ConditionViewModel.Media = ContentPlayerView.ImageSourceFromResource(conditionImagePath + ".png");
            }
            else
            {
                ConditionViewModel.FieldDataValue = conditionImagePath;
            }
        }

        #region Disposal
        /// <summary>
        /// The finalizer path disposes nothing and only sets IsDisposed.
        /// </summary>
        ~ConditionsViewModel()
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
            // The four view models are disposed only on an explicit Dispose call.
            if (disposing)
            {
                foreach (var viewModel in AllViewModels)
                {
                    viewModel.Dispose();
                }
            }

            IsDisposed = true;
        }
        #endregion
    }
}
