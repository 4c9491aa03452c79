/*
 * Abstract holder for one weather report: subclasses fill the protected fields, and callers read
 * them through the matching read-only properties. Per-day data lives in _forecasts as immutable
 * Forecast objects, while the abstract Forecast members let each subclass format a day's name,
 * temperature range, text and image by index. Static helpers convert temperatures and pick the
 * culture used for formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Weather
{
    //Encapsulates weather data retrieved from a weather feed.
    public abstract class WeatherFeed
    {
        /// <summary>
        /// Placed between the numbers and the unit letter in formatted temperature ranges.
        /// </summary>
        public static readonly char DegreeSign = '°';

        //Pressure trend
        public enum BarometricPressureState { Steady = 0, Rising = 1, Falling = 2 }

        //Location
        protected string _city;
        protected string _state;
        protected string _country;

        //Units
        protected string _temperatureUnits;
        protected string _distanceUnits;
        protected string _pressureUnits;
        protected string _speedUnits;

        //Wind
        protected int _windChill;
        protected int _windDirectionDegrees;
        protected float _windSpeed;

        //Atmosphere
        protected int _humidity;
        protected float _visibility;
        protected double _pressure;
        protected BarometricPressureState _pressureState;

        //Astronomy
        protected TimeSpan _sunrise;
        protected TimeSpan _sunset;

        //Lat/Lon
        protected double _latitude;
        protected double _longitude;

        //Conditions
        protected Conditions _currentConditions;

        //Forecasts
        protected readonly List<Forecast> _forecasts = new List<Forecast>();

        //Accessors
        public string City { get { return _city; } }
        public string State { get { return _state; } }
        public string Country { get { return _country; } }
        public string TemperatureUnits { get { return _temperatureUnits; } }
        public string DistanceUnits { get { return _distanceUnits; } }
        public string PressureUnits { get { return _pressureUnits; } }
        public string SpeedUnits { get { return _speedUnits; } }
        public int WindChill { get { return _windChill; } }
        public int WindDirectionDegrees { get { return _windDirectionDegrees; } }
        public float WindSpeed { get { return _windSpeed; } }
        public int Humidity { get { return _humidity; } }
        public float Visibility { get { return _visibility; } }
        public double Pressure { get { return _pressure; } }
        public BarometricPressureState PressureState { get { return _pressureState; } }
        /// <summary>
        /// Sunrise is the only property with a setter, so callers can replace the value a subclass
        /// stored.
        /// </summary>
        public TimeSpan Sunrise { get { return _sunrise; } set { _sunrise = value; } }
        public TimeSpan Sunset { get { return _sunset; } }
        public double Latitude { get { return _latitude; } }
        public double Longitude { get { return _longitude; } }
        public Conditions CurrentConditions { get { return _currentConditions; } }
        public abstract int ForecastCount { get; }

        //Selector
        protected static CultureInfo GivenOrCurrentCulture(IFormatProvider provider)
        {
            // A provider that is null or not a CultureInfo falls back to the thread's current
            // culture.
            return provider as CultureInfo ?? CultureInfo.CurrentCulture;
        }

        public abstract string ForecastDay(int index, IPlayerContext context);

        public abstract string ForecastTemperature(int index, ContentManager.DataModel.YahooWeatherContent.TemperatureUnits units, IFormatProvider provider);

        public abstract string ForecastDescription(int index);

        public abstract string ForecastImagePath(int index, out bool isResource);

        public static int ConvertToCelsius(int fahrenheitTemp)
        {
            // Math.Round uses its default round-half-to-even rule; for example, 70 F gives 5/9 ×
            // 38 = 21.1, returned as 21.
            return (int)Math.Round(5.0 / 9.0 * (fahrenheitTemp - 32));
        }

        public static int ConvertToFahrenheit(int celsiusTemp)
        {
            // Integer arithmetic truncates the division toward zero before 32 is added: 21 C gives
            // 189 / 5 = 37, then 69 F, where the exact value is 69.8.
            return 32 + 9 * celsiusTemp / 5;
        }

        //Set while previewing templates; suppresses logging of forecast day discrepancies
        public bool IsPreviewing { get; set; }

        //Nested
        public class Conditions
        {
            private readonly string _text;
            private readonly string _imageUrl;
            private readonly int _temperature;
            private readonly DateTime _date;

            public string Text { get { return _text; } }
            public string ImageUrl { get { return _imageUrl; } }
            public int Temperature { get { return _temperature; } }
            public DateTime Date { get { return _date; } }

            public Conditions(string text, string imageUrl, int temperature, DateTime date)
            {
                _text = text;
                _imageUrl = imageUrl;
                _temperature = temperature;
                _date = date;
            }
        }

        /// <summary>
        /// Immutable per-day entry; IsImageResource tells readers whether ImagePath is a resource
        /// name.
        /// </summary>
        public class Forecast
        {
            public readonly string Text;
            public readonly string ImagePath;
            public readonly bool IsImageResource;
            public readonly int LowTemperature;
            public readonly int HighTemperature;
            public readonly DateTime Date;

            public Forecast(string text, string imagePath, bool isImageResource, int lowTemperature, int highTemperature, DateTime date)
            {
                Text = text;
                ImagePath = imagePath;
                IsImageResource = isImageResource;
                LowTemperature = lowTemperature;
                HighTemperature = highTemperature;
                Date = date;
            }
        }
    }
}
