/*
 * Turns an ItemSubType into a pack URI string that points to its icon file in the application's
 * Resources folder, for use in one-way WPF bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using ZALVATRO.CloudClient.ContentLibrary;

namespace ContentManager.UI.Wpf.Cloud.ContentLibrary
{
    public class ItemSubTypeToImage16Converter : IValueConverter
    {
        private const string UglyPackString = "pack://application:,,,/ContentManager.UI.Wpf;component/Resources/";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be an ItemSubType; a null or differently typed value throws at
            // this unboxing cast.
            var subTypeInput = (ItemSubType)value;

            if (!_allImages.TryGetValue(subTypeInput, out var iconFileName))
            {
                // Any subtype that is not in the map falls back to the Other image, so every
                // ItemSubType produces a URI.
                iconFileName = _allImages[ItemSubType.Other];
            }

            // For example, ItemSubType.Pdf yields UglyPackString followed by Pdf16.png, which is a
            // resource path inside the ContentManager.UI.Wpf assembly.
            return UglyPackString + iconFileName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only; converting an image path back to a subtype is not
            // supported.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Documents get the generic document icon; every other entry has its own image.
        /// </summary>
        private static readonly IDictionary<ItemSubType, string> _allImages = new Dictionary<ItemSubType, string>
        {
            { ItemSubType.App, "App16.png" },
            { ItemSubType.Audio, "Audio16.png" },
            { ItemSubType.Document, "Document16.png" },
            { ItemSubType.Folder, "Folder16.png" },
            { ItemSubType.HtmlApp, "HtmlApp16.png" },
            { ItemSubType.Image, "Image16.png" },
            { ItemSubType.ImageSequence, "ImageSequence16.png" },
            { ItemSubType.Other, "Other16.png" },
            { ItemSubType.Pdf, "Pdf16.png" },
            { ItemSubType.Playlist, "Playlist16.png" },
            { ItemSubType.Presentation, "Presentation16.png" },
            { ItemSubType.Spreadsheet, "Spreadsheet16.png" },
            { ItemSubType.Table, "Table16.png" },
            { ItemSubType.Vector, "Vector16.png" },
            { ItemSubType.Video, "Video16.png" },
            { ItemSubType.Zip, "Zip16.png" },
            { ItemSubType.Mixer, "Mixer16.png" }
        };
    }
}
