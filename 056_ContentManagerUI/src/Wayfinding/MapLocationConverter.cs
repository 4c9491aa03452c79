/*
 * Lets MapLocation be edited in a property grid as one text field or as X, Y, FloorIndex and Zone
 * sub-properties, and be written to designer code through its four-argument constructor. Text is
 * split on the first character of the culture's list separator into 2, 3 or 4 tokens (X; Y; Floor;
 * Zone), and output writes only as many tokens as needed. Sub-property edits come back through
 * CreateInstance, which rebuilds the location from the edited values.
 */
using ZalvaTro.Wayfinding;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Type converter for editing MapLocation properties: X and Y as floats, Floor Index as an integer, and Zone as text.
    /// </summary>
    public class MapLocationConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string s)
            {
                // From form X; Y; Floor; Zone
                string text = s.Trim();
                if (text.Length == 0)
                {
                    // Blank text gives null rather than a default location.
                    return null;
                }
                culture ??= CultureInfo.CurrentCulture;
                // Only the first character of the list separator is used to split; in a culture
                // whose separator is ",", "1.5, 2" splits into "1.5" and " 2".
                char listSeparator = culture.TextInfo.ListSeparator[0];   // e.g. ' ' or ',' or ';'
                string[] tokens = text.Split(listSeparator);
                switch (tokens.Length)
                {
                    case 2:
                        return ConvertFromXY(context, culture, tokens);
                    case 3:
                        return ConvertFromXYFloor(context, culture, tokens);
                    case 4:
                        return ConvertFromXYFloorZone(context, culture, tokens);
                    default:
                        // Any other token count, including a single token, is rejected.
                        throw new ArgumentException("MapLocationConverter: Text parse failed.");
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        private MapLocation ConvertFromXY(ITypeDescriptorContext context, CultureInfo culture, string[] tokens)
        {
            GetXYFromTokens(context, culture, tokens, out var x, out var y);
            return new MapLocation(x, y);
        }

        private MapLocation ConvertFromXYFloor(ITypeDescriptorContext context, CultureInfo culture, string[] tokens)
        {
            GetXYFromTokens(context, culture, tokens, out var x, out var y);
            int floorIndex = FloorFromTokens(context, culture, tokens);
            return new MapLocation(x, y, floorIndex);
        }
        private MapLocation ConvertFromXYFloorZone(ITypeDescriptorContext context, CultureInfo culture, string[] tokens)
        {
            GetXYFromTokens(context, culture, tokens, out var x, out var y);
            int floorIndex = FloorFromTokens(context, culture, tokens);
            string zone = tokens[3];
            // The zone is trimmed because ConvertTo puts a space after each separator.
            return new MapLocation(x, y, floorIndex, zone?.Trim());
        }

        private void GetXYFromTokens(ITypeDescriptorContext context, CultureInfo culture, string[] tokens, out double x, out double y)
        {
            var converter = TypeDescriptor.GetConverter(typeof(double));
            x = (double)converter.ConvertFromString(context, culture, tokens[0]);
            y = (double)converter.ConvertFromString(context, culture, tokens[1]);
        }
        private int FloorFromTokens(ITypeDescriptorContext context, CultureInfo culture, string[] tokens)
        {
            var converter = TypeDescriptor.GetConverter(typeof(int));
            return (int)converter.ConvertFromString(context, culture, tokens[2]);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType is null)
                throw new ArgumentNullException(nameof(destinationType));

            if (value is MapLocation location)
            {
                culture ??= CultureInfo.CurrentCulture;
                if (destinationType == typeof(string))
                {
                    // Convert so that we won't append a separator if no floor information is being written
                    int nProps;
                    // A zone forces all four tokens and a non-zero floor forces three, so floor 0
                    // with no zone is written as X and Y only; for example, X 1.5 and Y 2 give
                    // "1.5, 2" with a "," separator.
                    if (!String.IsNullOrEmpty(location.Zone))
                        nProps = 4;
                    else if (location.FloorIndex != 0)
                        nProps = 3;
                    else
                        nProps = 2;
                    string[] tokens = new string[nProps];
                    var converter = TypeDescriptor.GetConverter(typeof(double));
                    tokens[0] = converter.ConvertToString(context, culture, location.X);
                    tokens[1] = converter.ConvertToString(context, culture, location.Y);
                    if (nProps > 2)
                    {
                        var convFloor = TypeDescriptor.GetConverter(typeof(int));
                        tokens[2] = convFloor.ConvertToString(context, culture, location.FloorIndex);
                    }
                    if (nProps > 3)
                    {
                        tokens[3] = location.Zone;
                    }
                    // The separator plus a space is used between tokens, and ConvertFrom, which
                    // splits on the separator's first character, reads this back.
                    return String.Join(culture.TextInfo.ListSeparator + ' ', tokens);
                }

                if (destinationType == typeof(InstanceDescriptor))
                {
                    // An InstanceDescriptor is produced only if MapLocation has a public (double,
                    // double, int, string) constructor; otherwise the base converter is used.
                    ConstructorInfo? ctor = typeof(MapLocation).GetConstructor(new Type[] { typeof(double), typeof(double), typeof(int), typeof(string) });
                    if (ctor != null)
                    {
                        return new InstanceDescriptor(ctor, new object[] { location.X, location.Y, location.FloorIndex, location.Zone! });
                    }
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private string[] AllPropertyNames => new string[] { XPropertyName, YPropertyName, FloorIndexPropertyName, ZonePropertyName };

        public override object? CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            if (propertyValues is null)
            {
                throw new ArgumentNullException(nameof(propertyValues));
            }

            // I believe that we store the values with their native types,
            // but we'll check these for errors anyhow.
            var oX = propertyValues[XPropertyName];
            var oY = propertyValues[YPropertyName];
            var oFloor = propertyValues[FloorIndexPropertyName];
            var oZone = propertyValues[ZonePropertyName];
            // All of X, Y and FloorIndex must be present with their exact native types; Zone may
            // be missing or non-text, in which case it becomes null.
            if (oX == null || oY == null || oFloor == null || !(oX is double) || !(oY is double) || !(oFloor is int))
            {
                throw new ArgumentException("MapLocationConverter: PropertyValueInvalidEntry");
            }

            return new MapLocation((double)oX, (double)oY, (int)oFloor, (oZone as string)?.Trim());
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Only these four properties are shown, in X, Y, FloorIndex, Zone order, however
            // MapLocation declares its properties.
            var names = AllPropertyNames;  // the properties we want to use in a specific order

            // Filter the property names that are in our wanted order.
            // Force the PropertyDesciptor[] return type to avoid an overload that calls us recursively.
            return new PropertyDescriptorCollection(
                TypeDescriptor.GetProperties(typeof(MapLocation), attributes)
                .Cast<PropertyDescriptor>().Where(p => names.Contains(p.Name)).ToArray()
                ).Sort(names);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context) => true;

        private const string XPropertyName = "X";
        private const string YPropertyName = "Y";
        /// <summary>
        /// These names must match the MapLocation property names, because GetProperties filters by
        /// them and CreateInstance looks up the edited values by them.
        /// </summary>
        private const string FloorIndexPropertyName = "FloorIndex";      // don't change to avoid losing property values
        private const string ZonePropertyName = "Zone";
    }
}
