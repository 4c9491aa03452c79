/*
 * Converts PointD values for property grids and designers. Text is parsed as two numbers split on
 * the culture's list separator and written back as "x<separator> y". The converter also produces
 * an InstanceDescriptor for the (double, double) constructor, builds a point from X and Y property
 * values, and exposes X and Y as sub-properties in that order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using ZalvaTro.Base;

namespace ContentManager.UI.Wayfinding
{
	public class PointDConverter : TypeConverter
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
            string text = value as string;
            if (text != null)
            {
                string trimmedText = text.Trim();

                // Blank or whitespace-only text gives null rather than a point.
                if (trimmedText.Length == 0)
                {
                    return null;
                }

                if (culture == null)
                {
                    culture = CultureInfo.CurrentCulture;
                }


                // Splits on the first character of the culture's list separator. For example, with
                // "," the text "1.5, 2" splits into "1.5" and " 2", giving the point (1.5, 2).
                char currentCultureSeperator = culture.TextInfo.ListSeparator[0];
                string[] textSeparated = trimmedText.Split(new char[] { currentCultureSeperator });
                double[] values = new double[textSeparated.Length];
                TypeConverter doubleConverter = TypeDescriptor.GetConverter(typeof(double));
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = (double)doubleConverter.ConvertFromString(context, culture, textSeparated[i]);
                }

                // Exactly two numbers are required; "1, 2, 3" throws.
                if (values.Length == 2)
                {
                    return new PointD(values[0], values[1]);
                }
                else
                {
                    throw new ArgumentException("PointDConverter: Text parse failed.");
                }
            }
            return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, 
			Type destinationType)
		{
			if (destinationType == null)
				throw new ArgumentNullException("destinationType");

			if (value is PointD)
			{
				PointD p = (PointD)value;
				if (destinationType == typeof(String))
				{
					if (culture == null)
					{
						culture = CultureInfo.CurrentCulture;
					}
					// For example, with separator "," the point X 1.5, Y 2 becomes "1.5, 2", the
					// text form that ConvertFrom splits.
					string sep = culture.TextInfo.ListSeparator + " ";
					TypeConverter doubleConverter = TypeDescriptor.GetConverter(typeof(double));
					string[] strings = new string[2];
					int num = 0;

					strings[num++] = doubleConverter.ConvertToString(context, culture, p.X);
					strings[num++] = doubleConverter.ConvertToString(context, culture, p.Y);
					return string.Join(sep, strings);
				}
				if (destinationType == typeof(InstanceDescriptor))
				{
					ConstructorInfo ctor = typeof(PointD).GetConstructor(new Type[] { typeof(double), typeof(double) });
					if (ctor != null)
					{
						return new InstanceDescriptor(ctor, new object[] { p.X, p.Y });
					}
				}
				
			}
			return base.ConvertTo(context, culture, value, destinationType);			
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			if (propertyValues == null)
			{
				throw new ArgumentNullException("propertyValues");
			}
			object x = propertyValues["X"];
			object y = propertyValues["Y"];
			// Both entries must be boxed doubles; a boxed int is rejected.
			if ((x == null) || (y == null) || !(x is double) || !(y is double))
			{
				throw new ArgumentException("PointDConverter: PropertyValueInvalidEntry");
			}
			return new PointD((double)x, (double)y);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// Sorting keeps X before Y in the grid.
			return TypeDescriptor.GetProperties(typeof(PointD), attributes).Sort(new string[] { "X", "Y" });
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
}
