/*
 * Converts between text and DynamicUrl for property editing. A string becomes a new DynamicUrl. A
 * DynamicUrl is rendered as a display string, using the player context of the object being edited
 * when that object supplies one.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.DynamicUrls;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.DynamicUrls
{
    class DynamicUrlConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) ||
                   base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string str = value as string;
            if (str == null)
            {
                // Non-string values go to the base converter, which raises its usual not-supported
                // error.
                return base.ConvertFrom(context, culture, value);
            }
            return new DynamicUrl(str);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(DynamicUrl) ||
                   base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A null destination type is rejected before any other check.
            if (destinationType == null)
                throw new ArgumentNullException("destinationType");
            DynamicUrl url = value as DynamicUrl;
            // Only a DynamicUrl converted to a string gets the display form; every other pair goes
            // to the base converter.
            if (url == null || destinationType != typeof(string))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
            return DynamicUrlDisplayString.GetDisplayString(url, PlayerContext(context));
        }

        private IPlayerContext PlayerContext(ITypeDescriptorContext context)
        {
            // The context or its Instance may be null, or the instance may not implement
            // IPlayerContextual; each case gives GetDisplayString a null context.
            Shared.IPlayerContextual contextual = context?.Instance as Shared.IPlayerContextual;
            if (contextual == null)
                return null;
            return contextual.PlayerContext;
        }
    }
}
