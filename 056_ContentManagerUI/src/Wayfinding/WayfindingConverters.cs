using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using ZalvaTro.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Shows an enum's members in the property grid as words ("AllFromBest" as "All From Best") and
    /// reads those words back.
    /// </summary>
    class WordsEnumConverter : EnumConverter
    {
        public WordsEnumConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return base.ConvertFrom(context, culture, value is string s ? s.Replace(" ", "") : value);
        }
    }

    class MultiplePathDrawBehaviorConverter : WordsEnumConverter
    {
        public MultiplePathDrawBehaviorConverter() : base(typeof(FloorData.MultiplePathDrawBehavior))
        {
        }
    }

    class RouteOptimizationMethodConverter : WordsEnumConverter
    {
        public RouteOptimizationMethodConverter() : base(typeof(RouteOptimizationMethod))
        {
        }
    }

    /// <summary>
    /// Shows a value read-only as text ("None" when there is none); the row's editor changes it.
    /// </summary>
    abstract class ReadOnlyTextConverter<T> : TypeConverter where T : class
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) ? false : base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return value is T t ? Text(t) : "None";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        protected abstract string Text(T value);
    }

    /// <summary>
    /// Shows a route animation by its timing.
    /// </summary>
    class RouteAnimationConverter : ReadOnlyTextConverter<RouteAnimation>
    {
        protected override string Text(RouteAnimation animation)
        {
            return animation.TimingBasis == RouteAnimationTimingBasis.FixedSpeed
                ? "Fixed speed " + animation.LegSpeed
                : "Fixed time " + animation.LegDuration;
        }
    }

    /// <summary>
    /// Shows marker properties by their default text.
    /// </summary>
    class MarkerPropertiesConverter : ReadOnlyTextConverter<YouAreHereMarkerProperties>
    {
        protected override string Text(YouAreHereMarkerProperties marker)
        {
            return string.IsNullOrEmpty(marker.DefaultText) ? "(Marker)" : marker.DefaultText;
        }
    }
}
