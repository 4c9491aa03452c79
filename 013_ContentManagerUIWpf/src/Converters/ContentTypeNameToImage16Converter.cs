/*
 * Turns a content type name into the pack URI of its 16-pixel icon in the ContentManager.UI
 * assembly's Resources folder. It looks the name up in a fixed table and prefixes the file name
 * found there. Names missing from the table, and non-string values, pass through unchanged.
 * Converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WpfConverter = System.Windows.Data.IValueConverter;
using WpfBinding = System.Windows.DependencyProperty;

namespace ContentManager.UI.Wpf.Converters
{
    public class ContentTypeNameToImage16Converter : WpfConverter
    {
        /// <summary>
        /// The prefix is concatenated directly with a file name, so it must keep its trailing
        /// slash.
        /// </summary>
        private const string UglyPackString =
            "pack://application:,,,/ContentManager.UI;component/Resources/";

        /// <summary>
        /// Keys compare case-sensitively with the default string comparer. "pdfcontent" finds no
        /// icon, while "PdfContent" gives the prefix followed by "Pdf16.png".
        /// </summary>
        private static readonly Dictionary<string, string> AllImages
            = new Dictionary<string, string>
            {
                {"ChartContent",        "Chart16.png"},
                {"ClockContent",        "DateTime16.png"},
                {"ContentCategory",     "Folder.png"},
                {"ContentFeedContent",  "ContentFeed16.png"},
                {"ControlPanelContent", "ControlPad16.png"},
                {"DocumentContent",     "Word16.png"},
                {"EventListContent",    "LiveData16.png"},
                {"ExcelContent",        "Excel16.png"},
                {"FlashContent",        "Flash16.png"},
                {"HtmlContent",         "Html16.png"},
                {"HtmlAppContent",      "HtmlApp16.png"},
                {"ImageContent",        "Image16.png"},
                {"MapContent",          "Wayfinding16.png"},
                {"MixerContent",        "Mixer16.png"},
                {"PdfContent",          "Pdf16.png"},
                {"PowerPointContent",   "PowerPoint16.png"},
                {"QuickTimeContent",    "QuickTime16.png"},
                {"SlotTopperContent",   "Progressives16.png"},
                {"SyndicatedContent",   "Feed16.png"},
                {"TextContent",         "Text16.png"},
                {"TvContent",           "LiveTv16.png"},
                {"VideoContent",        "Video16.png"},
                {"VirtualEarthContent", "BingMaps16.png"},
                {"YahooWeatherContent", "Weather16.png"},
            };

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Because the result starts as the input, an unknown name such as "Foo" reaches the
            // binding target as "Foo" rather than null.
            var result = value;

            var s = value as string;
            string file;
            if (s != null && AllImages.TryGetValue(s, out file))
            {
                result = UglyPackString + file;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
