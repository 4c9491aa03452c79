/*
 * Converts a TransitionData into text for display, giving its Name, and gives "None" for any other
 * value.
 */
using ContentManager.DataModel;
using System;
using System.ComponentModel;
using System.Globalization;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Used to display "None" when <see cref="TransitionData"/> is empty; because default generated name is empty.
    /// </summary>
    class TransitionDataConverter : TypeConverter
    {
        /// <summary>
        /// String sources are refused, so the value can't be set by typing text; other source types
        /// go to the base converter.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) ? false : base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(TransitionData) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }
            if (destinationType == typeof(string))
            {
                // A null or non-TransitionData value yields "None"; a TransitionData yields its
                // Name exactly as stored.
                return value is TransitionData data ? data.Name : "None";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
