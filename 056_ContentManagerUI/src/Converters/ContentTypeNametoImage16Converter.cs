namespace ContentManager.UI.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Provides a 16 pixel image path for a content type name.
    /// </summary>
    public class ContentTypeNametoImage16Converter
        : IValueConverter
    {
        /// <summary>
        /// Absolute pack URI prefix, so the path resolves to this assembly whatever element uses
        /// it.
        /// </summary>
        private static readonly string UglyPackString = "pack://application:,,,/ContentManager.UI;component/Resources/";

        /// <summary>
        /// Keys are matched case-sensitively, since the dictionary uses the default comparer;
        /// shared by all instances and never changed after initialisation.
        /// </summary>
        private static Dictionary<string, string> _allImages = new Dictionary<string, string>()
        {
            { "ContentCategory", "Folder.png" },
            { "ImageContent", "Image16.png" },
            { "VideoContent", "Video16.png" },
            { "PowerPointContent", "PowerPoint16.png" },
            { "FlashContent", "Flash16.png" },
            { "QuickTimeContent", "QuickTime16.png" },
            { "PdfContent", "Pdf16.png" },
            { "DocumentContent", "Word16.png" },
            { "SyndicatedContent", "Feed16.png" },
            { "TextContent", "Text16.png" },
            { "TvContent", "LiveTv16.png" },
            { "YahooWeatherContent", "Weather16.png" },
            { "EventListContent", "LiveData16.png" },
            { "HtmlContent", "Html16.png" },
            { "MapContent", "Wayfinding16.png" },
            { "ClockContent", "DateTime16.png" },
            { "VirtualEarthContent", "BingMaps16.png" },
            { "ControlPanelContent", "ControlPad16.png" },
            { "SlotTopperContent", "Progressives16.png" },
            { "ExcelContent", "Excel16.png" },
            { "ContentFeedContent", "ContentFeed16.png" },
            { "MixerContent", "Mixer16.png" }
        };

        /// <summary>
        /// Returns the image path for a content type name, or the value itself when no image is known.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An image path or the original value.</returns>
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Unknown type names and non-string values pass through unchanged, not null, so the
            // binding still gets a value.
            object result = value;

            string typeName = value as string;
            string imageName;
            if ( typeName != null && _allImages.TryGetValue( typeName, out imageName ) )
                result = UglyPackString + imageName;

            return result;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <exception cref="NotSupportedException"/>
        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
