/*
 * Shows a MarkerImage in the property grid as readable text: a display string for its image URL,
 * worked out with the player context of the object being edited, or "None" when there is no image.
 * Conversion from text is turned off here, so this converter never parses strings.
 */
using ContentManager.DataModel.Wayfinding;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.DynamicUrls;
using ZalvaTro.Download.Context;
using System;
using System.ComponentModel;
using System.Globalization;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Type converter for editing MarkerImage in the Property Grid.
    /// </summary>
    class MarkerImageConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // I turned this off because I want to use the original string-to-filename conversion,
            // the existing method with the existing declared type.
            if (sourceType == typeof(string))
                return false;

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Converting to MarkerImage is declared supported even though ConvertTo itself only
            // handles strings and otherwise defers to the base converter.
            return (destinationType == typeof(MarkerImage)) || base.CanConvertTo(context, destinationType);
        }

        public override object? ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType is null)
            {
                throw new ArgumentNullException(nameof(destinationType));
            }
            if (destinationType == typeof(string))
            {
                if (value is MarkerImage source)
                {
                    return DynamicUrlDisplayString.GetDisplayString(source.ImageUrl, PlayerContext(context));
                }
                // A null or non-MarkerImage value is displayed as "None".
                return "None";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private IPlayerContext? PlayerContext(ITypeDescriptorContext context)
        {
            // The player context is null when the edited object does not implement
            // IPlayerContextual.
            return (context.Instance as IPlayerContextual)?.PlayerContext;
        }
    }
}
