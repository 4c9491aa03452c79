/*
 * Builds a WeatherFeed from a National Weather Service NDFD XML response, such as one fetched from
 * the URL that RequestUrl builds. The constructor rejects a null document and a server error
 * document, then runs the Parse methods; each fills its own protected fields from XPath queries on
 * the document element, and data the response lacks gets fixed placeholders. ParseForecasts turns
 * each day into a Forecast holding a sentence and a weather image resource name, and the Forecast
 * overrides read those entries back by index.
 */
using System;
using System.Xml;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.Util;

using static Logging;

namespace ZalvaTro.Download.Weather
{
    public class NwsWeatherFeed : WeatherFeed
    {
        public NwsWeatherFeed(XmlDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentException("No NOAA XML weather feed provided.");
            }

            // No namespaces are added to this manager; of the queries below, only ParseLatLong
            // passes it.
            var nsmgr = new XmlNamespaceManager(doc.NameTable);

            // An "error" root means the server rejected the request; the text of its pre child, if
            // there is one, is added to the exception message.
            if (doc.DocumentElement.Name == "error")
            {
                var msg = "An error occurred on the NWS server, perhaps because of bad data.";
                var pre = doc.DocumentElement.SelectSingleNode("pre");
                if (pre != null)
                {
                    msg += " " + pre.FirstChild.Value;
                }
                throw new InvalidOperationException(msg);
            }

            ParseLocation(doc, nsmgr);
            ParseUnits(doc, nsmgr);
            ParseWind(doc, nsmgr);
            ParseAtmosphere(doc, nsmgr);
            ParseAstronomy(doc, nsmgr);
            ParseLatLong(doc, nsmgr);
            ParseForecasts(doc, nsmgr);
        }

        private void ParseLocation(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            //NWS has no location data in its XML response
            _city = "No city information";
            _state = "No state information";
            _country = "No country information";
        }

        private void ParseUnits(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            // When the element is missing the units become an empty string, which
            // ForecastTemperature treats as neither Fahrenheit nor Celsius, so no conversion
            // happens.
            var temp = (XmlElement)doc.DocumentElement.SelectSingleNode("data/parameters/temperature[@units]");
            _temperatureUnits = temp == null ? string.Empty : temp.Attributes["units"].Value;

            var speed = (XmlElement)doc.DocumentElement.SelectSingleNode("data/parameters/wind-speed[@units]");
            _speedUnits = speed == null ? string.Empty : speed.Attributes["units"].Value;
        }

        private void ParseWind(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            // only want current/latest chill reading
            _windChill = 0;

            // The first value in document order is taken; its text must be an integer or int.Parse
            // throws.
            var direction = (XmlElement)doc.DocumentElement.SelectSingleNode("data/parameters/direction[@type='wind']/value");
            _windDirectionDegrees = direction == null ? 0 : int.Parse(direction.InnerText);

            //only want current/latest speed reading
            var speed = (XmlElement)doc.DocumentElement.SelectSingleNode("data/parameters/wind-speed/value");
            _windSpeed = speed == null ? 0 : int.Parse(speed.InnerText);
        }

        private void ParseAtmosphere(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            var hum = (XmlElement)doc.DocumentElement.SelectSingleNode("data/parameters/humidity[@type='relative']/value");
            _humidity = hum == null ? 0 : int.Parse(hum.InnerText);

            //could not find these in the returned noaa results
            _visibility = 0;
            _pressure = 0;
            _pressureState = BarometricPressureState.Steady; //default value
        }

        private void ParseAstronomy(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            //Nothing available in NOAA dataset

            _sunrise = DateTime.Now.TimeOfDay;
            _sunset = DateTime.Now.TimeOfDay;
        }

        private void ParseLatLong(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            // Coordinates are parsed with the US culture, so '.' is read as the decimal point
            // whatever the current culture is; a missing point element or attribute throws.
            XmlNode node = (XmlElement)doc.DocumentElement.SelectSingleNode("data/location/point", nsmgr);
            _latitude = double.Parse(node.Attributes["latitude"].Value, I18n.UsCulture);
            _longitude = double.Parse(node.Attributes["longitude"].Value, I18n.UsCulture);
        }

        private void ParseForecasts(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            // days collects start-valid-time entries from every time-layout in document order, so
            // days[i] comes from the first layout while i is below that layout's entry count.
            var days = doc.DocumentElement.SelectNodes("data/time-layout/start-valid-time");
            var lowTempsNodes = doc.DocumentElement.SelectNodes("data/parameters/temperature[@type='minimum']/value");
            var highTempsNodes = doc.DocumentElement.SelectNodes("data/parameters/temperature[@type='maximum']/value");
            var icons = doc.DocumentElement.SelectNodes("data/parameters/conditions-icon/icon-link");
            var cloudAmounts = doc.DocumentElement.SelectNodes("data/parameters/cloud-amount/value");
            var weathers = doc.DocumentElement.SelectNodes("data/parameters/weather/weather-conditions");
            var timeLayouts = doc.DocumentElement.SelectNodes("data/time-layout");

            // Only as many days are built as there are both lows and highs; for example, 7
            // minimums and 6 maximums give 6 forecasts.
            var count = Math.Min(lowTempsNodes.Count, highTempsNodes.Count);
            for (int i = 0; i < count; i++)
            {
                int lowTemperature = int.Parse(lowTempsNodes[i].FirstChild.Value);
                int highTemperature = int.Parse(highTempsNodes[i].FirstChild.Value);
                DateTime date = DateTime.Parse(days[i].FirstChild.Value, I18n.UsCulture);

                //Find conditions snapshot at the start of this day, preferably at noon, else at any time of day.
                //This is necessary because the current conditions and the forecast conditions can be bulk-populated
                //with different proportions (e.g. 9 vs 11 conditions entries)
                int icon = -1;
                // The third time-layout is taken as the one for the conditions entries, and icon
                // counts its dated entries until one falls on this day. If none matches, icon ends
                // on the last entry rather than staying -1.
                if (timeLayouts.Count > 2)
                {
                    foreach (XmlNode timeStamp in timeLayouts[2].ChildNodes)
                    {
                        if (timeStamp.Name == "start-valid-time" && timeStamp.FirstChild != null)
                        {
                            ++icon;
                            var snapshotDate = XmlConvert.ToDateTime(timeStamp.FirstChild.Value, XmlDateTimeSerializationMode.Local).Date;
                            if (snapshotDate == date.Date)
                                break;
                        }
                    }
                }
                // -1 survives only when there is no third layout or it has no dated entries; day i
                // is then assumed to start at entry i*8, for example day 2 at entry 16.
                if (icon < 0)
                    icon = i*8; //Default to offset in baked data when days were represented in fixed snapshot sizes
                // With no icons at all this yields -1, which the cloud and weather lookups below
                // treat as missing data.
                if (icon >= icons.Count)
                    icon = icons.Count - 1; //Limit indexes to available range

                var forecast = string.Empty;
                var cloudAmount = icon;
                if (cloudAmount >= cloudAmounts.Count) cloudAmount = cloudAmounts.Count - 1;
                // Cover -1 marks missing cloud data: either no usable index or an empty value
                // node.
                var cover = cloudAmount < 0 || cloudAmounts[cloudAmount].FirstChild == null ? -1f : float.Parse(cloudAmounts[cloudAmount].FirstChild.Value);
                // Cloud percentage buckets: for example, 45 gives "Partly cloudy" and 95 gives
                // "Overcast".
                if (cover >= 0)
                {
                    if (cover < 10)
                        forecast += "Sunny";
                    else if (cover < 30)
                        forecast += "Mostly sunny";
                    else if (cover < 70)
                        forecast += "Partly cloudy";
                    else if (cover < 90)
                        forecast += "Mostly cloudy";
                    else
                        forecast += "Overcast";
                }

                var weather = icon;
                if (weather >= weathers.Count) weather = weathers.Count - 1;
                string coverage = null, precipitation = null; //No coverage in some forecasts
                // GetAttribute returns an empty string for a missing attribute, so coverage and
                // precipitation stay null only when no weather-conditions entry with a child
                // exists.
                if (weather >= 0 && weathers[weather].FirstChild != null)
                {
                    coverage = ((XmlElement)weathers[weather].FirstChild).GetAttribute("coverage");
                    precipitation = ((XmlElement)weathers[weather].FirstChild).GetAttribute("weather-type");

                    //Many summaries observed in a week-long sample start with a cap letter and end with a period
                    forecast += " with ";
                    // Example: cover 45, coverage "chance" and weather-type "rain" build "Partly
                    // cloudy with a chance of rain."
                    switch (coverage)
                    {
                        case "areas": forecast += "areas of " + precipitation; break;
                        case "isolated": forecast += "isolated " + precipitation; break;
                        case "chance": forecast += "a chance of " + precipitation; break;
                        case "definitely": forecast += precipitation; break;
                        case "": forecast += precipitation; break;
                        case "likely": forecast += precipitation + " likely"; break;
                        case "numerous": forecast += "numerous " + precipitation; break;
                        case "occasional": forecast += "occasional " + precipitation; break;
                        case "patchy": forecast += "patchy " + precipitation; break;
                        case "scattered": forecast += "scattered " + precipitation; break;
                        case "periods of": forecast += "periods of " + precipitation; break;
                        case "slight chance": forecast += "a slight chance of " + precipitation; break;
                        default:
                            Logger.Info($"Unsupported weather coverage type: \"{coverage}\".");
                            forecast += "a chance of " + precipitation; //Predicts occurrence or not - most common
                            break;
                    }
                }

                // With neither cloud nor weather data, the text becomes "No information." once the
                // period is added.
                if (forecast.Length == 0)
                    forecast = "No information";
                forecast += ".";
                // The image is chosen from the same cover, coverage and precipitation values; true
                // marks the path as a resource name.
                var imagePath = GetImageResourceName(cover, coverage, precipitation);

                _forecasts.Add(new Forecast(forecast, imagePath, true, lowTemperature, highTemperature, date));
            }
        }

        /// <summary>
        /// Picks an image resource by precipitation keyword first, then by cloud cover. With no
        /// weather entry, or with haze, the same buckets as the text choose Weather_1 to Weather_5,
        /// and unknown cover gives Weather_3. Otherwise the first keyword found among
        /// thunderstorms, rain and snow decides, and any other precipitation keeps Weather_1.
        /// </summary>
        private static string GetImageResourceName(float coverPercentage, string coverage, string precipitation)
        {
            var imageName = "Weather_1";
            if (precipitation == "haze" || coverage == null && precipitation == null)
            {
                if (coverPercentage < 0)
                    imageName = "Weather_3";
                else if (coverPercentage < 10)
                    imageName = "Weather_1";
                else if (coverPercentage < 30)
                    imageName = "Weather_2";
                else if (coverPercentage < 70)
                    imageName = "Weather_3";
                else if (coverPercentage < 90)
                    imageName = "Weather_4";
                else
                    imageName = "Weather_5";
            }
            else if (precipitation.Contains("thunderstorms"))
            {
                // A "chance" coverage gives Weather_15, or Weather_17 when cover is at least 70;
                // any other coverage gives Weather_16.
                imageName = "Weather_15";
                if (coverage != null && coverage.Contains("chance"))
                {
                    if (coverPercentage >= 70)
                        imageName = "Weather_17";
                }
                else
                    imageName = "Weather_16";
            }
            else if (precipitation.Contains("rain"))
            {
                // Rain and snow split at 70 percent cover; for example, rain with cover 45 gives
                // Weather_6, and unknown cover (-1) also counts as below 70.
                if (coverPercentage < 70)
                    imageName = "Weather_6";
                else
                    imageName = "Weather_7";
            }
            else if (precipitation.Contains("snow"))
            {
                if (coverPercentage < 70)
                    imageName = "Weather_11";
                else
                    imageName = "Weather_12";
            }

            return imageName;
        }

        public override int ForecastCount
        {
            get { return _forecasts.Count; }
        }

        /// <summary>
        /// Names the day for entry index, counting from today on the context clock. If the entry's
        /// weekday differs from today plus index, the gap between the two dates is added. For
        /// example, index 0 on a Monday with an entry dated Tuesday gives adjustment 1, so an
        /// English culture returns "Tomorrow" and other cultures the name for Tuesday.
        /// </summary>
        public override string ForecastDay(int index, IPlayerContext context)
        {
            var todaysDate = context.TimeSource.Now.AddDays(index).Date;
            var todaysDayName = todaysDate.DayOfWeek;

            var adjustment = 0; //Adjust if forecast data and current day are out of sync

            // The list indexer throws ArgumentOutOfRangeException for an index outside
            // ForecastCount.
            Forecast forecast = _forecasts[index];
            if (todaysDayName != forecast.Date.DayOfWeek)
            {
                adjustment = (forecast.Date.Date - todaysDate).Days;
                if (!IsPreviewing) //No logging while previewing templates
                    Logger.Debug("Weather forecast discrepancy detected: Forecast is for " + forecast.Date.DayOfWeek + " but actual day is " + todaysDayName);
                todaysDate = todaysDate.AddDays(adjustment);
                todaysDayName = todaysDate.DayOfWeek;
            }

            var culture = GivenOrCurrentCulture(context.FormatProvider);
            //English overrides
            if (culture.TwoLetterISOLanguageName == "en")
            {
                if (index + adjustment == 0)
                    return "Today";
                if (index + adjustment == 1)
                    return "Tomorrow";
            }

            return culture.DateTimeFormat.GetDayName(todaysDayName);
        }

        /// <summary>
        /// Converts only when the feed's units string is exactly "Fahrenheit" or "Celsius" and
        /// differs from the requested unit. For example, a Fahrenheit feed with 70 and 50, asked
        /// for Celsius, yields "21/10 °C".
        /// </summary>
        public override string ForecastTemperature(int index, YahooWeatherContent.TemperatureUnits units, IFormatProvider provider)
        {
            var forecast = _forecasts[index];

            string unitSymbol;
            var high = forecast.HighTemperature;
            var low = forecast.LowTemperature;
            if (units == YahooWeatherContent.TemperatureUnits.Celsius)
            {
                unitSymbol = "C";
                if (TemperatureUnits == "Fahrenheit")
                {
                    high = ConvertToCelsius(high);
                    low = ConvertToCelsius(low);
                }
            }
            else //Fahrenheit
            {
                unitSymbol = "F";
                if (TemperatureUnits == "Celsius")
                {
                    high = ConvertToFahrenheit(high);
                    low = ConvertToFahrenheit(low);
                }
            }

            // A null provider formats with the current culture.
            var highText = provider == null ? high.ToString() : high.ToString(provider);
            var lowText = provider == null ? low.ToString() : low.ToString(provider);

            return string.Format("{0}/{1} {2}{3}", highText, lowText, DegreeSign, unitSymbol);
        }

        public override string ForecastDescription(int index)
        {
            return _forecasts[index].Text;
        }

        public override string ForecastImagePath(int index, out bool isResource)
        {
            var forecast = _forecasts[index];
            isResource = forecast.IsImageResource;
            return forecast.ImagePath;
        }

        /// <summary>
        /// Builds a GET request to the NDFD XML client for the given zip code list, passed as-is.
        /// It asks for the 12-hourly glance product with weather, wind speed, wind direction and
        /// sky cover, and sends an Accept-Encoding header listing deflate and gzip.
        /// </summary>
        public static ContentManager.DataModel.DynamicUrl RequestUrl(string zip)
        {
            return new ContentManager.DataModel.DynamicUrl("https://graphical.weather.gov/xml/SOAP_server/ndfdXMLclient.php")
            {
                Headers =
                    {
                        { "Accept-Encoding", "deflate, gzip" }
                    },
                Query =
                    {
                        ["whichClient"] = new DynamicUrlLiteral("NDFDgenMultiZipCode"),
                        ["zipCodeList"] = new DynamicUrlLiteral(zip),
                        ["product"] = new DynamicUrlLiteral("glance"),
                        ["wx"] = new DynamicUrlLiteral("wx"),
                        ["wspd"] = new DynamicUrlLiteral("wspd"),
                        ["wdir"] = new DynamicUrlLiteral("wdir"),
                        ["sky"] = new DynamicUrlLiteral("sky"),
                        ["format"] = new DynamicUrlLiteral("12 hourly")
                    },
                Method = ContentManager.DataModel.DynamicUrl.RequestMethod.Get,
                DeploymentBehavior = ContentManager.DataModel.DeploymentBehavior.UseCurrentLocation
            };
        }
    }
}
