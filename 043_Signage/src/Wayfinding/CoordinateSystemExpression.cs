/*
 * Parses coordinate system text into a CoordinateSystemDefinition, and formats a definition back
 * into text. The text is split on ';' when the culture's currency decimal separator is a comma,
 * otherwise on ','. The number of fields picks the form: 1 is a pixel:actual scale, 3 are width,
 * height and rotation in degrees, 8 are pixel and actual origin and scale points, 9 add a rotation
 * and 10 add a skew point. Initialize stores the culture and fields that every parse helper reads,
 * so it runs first on each parse. CreateText writes nine fields, which parse back through the
 * rotation form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;

namespace Signage.Wayfinding
{
   public class CoordinateSystemExpression
   {

      public CoordinateSystemExpression(string text)
      {
         // Null becomes empty. Empty or whitespace text later yields a default definition instead
         // of an error.
         _text = (text == null) ? String.Empty : text.Trim();
      }

      /// <summary>
      /// Any exception from parsing, not only FormatException, is turned into a false return.
      /// </summary>
      public bool TryCreateDefinition(out CoordinateSystemDefinition result)
      {
         try
         {
            result = CreateDefinition();
            return true;
         }
         catch
         {
            result = null;
            return false;
         }
      }

      public bool TryCreateDefinition(CultureInfo culture, out CoordinateSystemDefinition result)
      {
         try
         {
            result = CreateDefinition(culture);
            return true;
         }
         catch
         {
            result = null;
            return false;
         }
      }

      /// <summary>
      /// Cultures are tried in this order. US is skipped when it equals the current culture, so no
      /// culture is tried twice.
      /// </summary>
      private IEnumerable<CultureInfo> CulturesToTry
      {
         get
         {
            var result = new List<CultureInfo>(3);
            
            result.Add(CultureInfo.CurrentCulture);

            if (!CultureInfo.CurrentCulture.Equals(I18n.UsCulture))
            {
               result.Add(I18n.UsCulture);
            }

            result.Add(CultureInfo.InvariantCulture);

            return result;
         }
      }

      /// <summary>
      /// Returns the first culture's successful parse. This matters because field and decimal
      /// separators differ between cultures. It throws only after every culture has failed.
      /// </summary>
      public CoordinateSystemDefinition CreateDefinition()
      {
         foreach (var culture in CulturesToTry)
         {
            CoordinateSystemDefinition result;
            if (TryCreateDefinition(culture, out result)) return result;
         }

         throw new FormatException("Unable to create coordinate system from text \"" + _text + "\".");
      }

      public CoordinateSystemDefinition CreateDefinition(CultureInfo culture)
      {
         if (String.IsNullOrWhiteSpace(_text)) return new CoordinateSystemDefinition();

         Initialize(culture);

         switch (_fields.Length)
         {
            case FieldCountScale:
               return CreateDefinitionFromScale();

            case FieldCountSizeAndRotation:
               return CreateDefinitionFromSizeAndRotation();

            case FieldCountPixelActual:
               return CreateDefinitionFromPixelActual();

            case FieldCountPixelActualRotation:
               return CreateDefinitionFromPixelActualRotation();

            case FieldCountPixelActualSkew:
               return CreateDefinitionFromPixelActualSkew();

            default:
               throw new FormatException("Unable to parse coordinate system text \"" + _text + "\": Incorrect number of fields.");
         }
      }

      private NumberFormatInfo NumberFormat
      {
         get { return _culture.NumberFormat; }
      }

      private int ParseInt(string s)
      {
         return Int32.Parse(s, NumberFormat);
      }

      private float ParseFloat(string s)
      {
         return Single.Parse(s, NumberFormat);
      }

      private double ParseDouble(string s)
      {
         return Double.Parse(s, NumberFormat);
      }

      /// <summary>
      /// Example: where the currency decimal separator is ",", the text "10;2,5" splits into "10"
      /// and "2,5". Elsewhere, "10,2.5" splits the same way.
      /// </summary>
      private static char FieldSeparator(NumberFormatInfo numberFormat)
      {
         return (numberFormat.CurrencyDecimalSeparator == ",") ? ';' : ',';
      }


      private void Initialize(CultureInfo culture)
      {
         _culture = culture;
         // Fields are not trimmed here. The default number styles of the Parse calls accept
         // surrounding white space.
         _fields = _text.Split(FieldSeparator(NumberFormat));
      }


      /// <summary>
      /// Reads two consecutive fields as X and Y. A field that is not an integer throws, and so
      /// does a missing index.
      /// </summary>
      private PointI GetPointIFromFields(int startIndex)
      {
         var x = ParseInt(_fields[startIndex]);
         var y = ParseInt(_fields[startIndex + 1]);
         return new PointI(x, y);
      }


      private PointD GetPointDFromFields(int startIndex)
      {
         var x = ParseDouble(_fields[startIndex]);
         var y = ParseDouble(_fields[startIndex + 1]);
         return new PointD(x, y);
      }


      private CoordinateSystemDefinition CreateDefinitionFromPixelActualRotation()
      {
         var result = CreateDefinitionFromPixelActual();

         // The ninth field is stored as Rotation without any conversion.
         result.Rotation = ParseDouble(_fields[8]);

         return result;
      }


      private CoordinateSystemDefinition CreateDefinitionFromPixelActualSkew()
      {
         var result = CreateDefinitionFromPixelActual();

         // Fields 8 and 9 give an integer skew point. The rotation is the angle from the origin
         // pixel to that point.
         var skewP = GetPointIFromFields(8);
         result.Rotation = RotationFromSkew(result.OriginPixels, skewP);

         return result;
      }


      /// <summary>
      /// Field layout: 0–1 origin pixels, 2–3 scale point pixels, 4–5 origin actual, 6–7 scale
      /// point actual. Pixel values must be integers.
      /// </summary>
      private CoordinateSystemDefinition CreateDefinitionFromPixelActual()
      {
         return new CoordinateSystemDefinition
         {
            OriginPixels = GetPointIFromFields(0),
            ScalePointPixels = GetPointIFromFields(2),
            OriginActual = GetPointDFromFields(4),
            ScalePointActual = GetPointDFromFields(6)
         };
      }


      private CoordinateSystemDefinition CreateDefinitionFromScale()
      {
         // Example: "100:2.5" splits into "100" and "2.5". That gives pixel scale point (100,100)
         // and actual scale point (2.5,2.5), both measured from origin (0,0). Any other number of
         // colon parts throws.
         string[] scales = _fields[0].Split(':');
         if (scales.Length != FieldCountScale + 1)
         {
            throw new FormatException("Unable to parse coordinate system scale \"" + _text + "\": Incorrect number of fields. Expected an expression of the form pixel:actual.");
         }

         int pixelScale = ParseInt(scales[0]);
         double actualScale = ParseDouble(scales[1]);

         return new CoordinateSystemDefinition
         {
            OriginPixels = new PointI(0, 0),
            ScalePointPixels = new PointI(pixelScale, pixelScale),
            OriginActual = new PointD(0, 0),
            ScalePointActual = new PointD(actualScale, actualScale)
         };
      }


      /// <summary>
      /// Expects width;height;degrees. The rectangle's corners are rotated, and the result is
      /// shifted so its smallest X and Y become zero. The shift is applied only where they are
      /// negative.
      /// </summary>
      private CoordinateSystemDefinition CreateDefinitionFromSizeAndRotation()
      {
         var size = GetPointIFromFields(0);
         float rotation = ParseFloat(_fields[FieldCountSizeAndRotation - 1]);

         using (var m = new Matrix())
         {
            m.Rotate(rotation);
            var points = new[]
            {
               new Point(size.X, 0), 
               new Point(size.X, size.Y), 
               new Point(0, size.Y)
            };
            // Example: size 200x100 at 90 degrees maps the corners to (0,200), (-100,200) and
            // (-100,0). So left is -100 and top is 0, and the translation is (100,0).
            m.TransformPoints(points);


            int left = (points.Min(p => p.X));
            if (left > 0) left = 0;

            int top = (points.Min(p => p.Y));
            if (top > 0) top = 0;

            m.Translate(-left, -top, MatrixOrder.Append);

            // The actual points stay untransformed, at (0,0) and (100,100). Only their transformed
            // copies become the pixel points.
            points = new[] { new Point(0, 0), new Point(100, 100), new Point(100, 0) };

            var originP = Forms.GdiPointToPointI(points[0]);
            var scaleP = Forms.GdiPointToPointI(points[1]);

            m.TransformPoints(points);

            // Continuing the example, the points become (100,0), (0,100) and (100,100). That gives
            // r = atan2(100, 0) = π/2. ComputePixelP2 then returns (200,100).
            var pixelP = points.Select(p => Forms.GdiPointToPointI(p)).ToArray();

            var pixelP1 = pixelP[0];
            var pixelP2Prime = pixelP[1];

            var skewP = pixelP[2];

            var r = RotationFromSkew(pixelP1, skewP);

            var pixelP2 = ComputePixelP2(pixelP1, pixelP2Prime, r);

            var result = new CoordinateSystemDefinition
            {
               OriginPixels = pixelP1,
               ScalePointPixels = pixelP2,
               Rotation = r,
               OriginActual = originP,
               ScalePointActual = scaleP
            };

            return result;
         }
      }

      /// <summary>
      /// Rotates the offset of pixelP2Prime from pixelP1 by minus the rotation, in radians, around
      /// pixelP1. This expresses the scale point in the unrotated frame. The result is rounded to
      /// integers.
      /// </summary>
      private static PointI ComputePixelP2(PointI pixelP1, PointI pixelP2Prime, double rotation)
      {
         double cos = Math.Cos(rotation);
         double sin = Math.Sin(rotation);

         double xd = pixelP2Prime.X - pixelP1.X;
         double yd = pixelP2Prime.Y - pixelP1.Y;

         var p = new PointD
         {
            X = pixelP1.X + xd * cos + yd * sin,
            Y = pixelP1.Y + yd * cos - xd * sin
         };

         return PointI.Round(p);
      }


      /// <summary>
      /// Atan2 returns radians in the range -π to π. Identical points give 0.
      /// </summary>
      public static double RotationFromSkew(PointI pixelP1, PointD skewP)
      {
         return Math.Atan2(skewP.Y - pixelP1.Y, skewP.X - pixelP1.X);
      }

      /// <summary>
      /// Numbers and the separator both come from the current culture. CreateDefinition() tries the
      /// current culture first, so it can read this text back.
      /// </summary>
      public static string CreateText(CoordinateSystemDefinition definition)
      {
         char sep = FieldSeparator(CultureInfo.CurrentCulture.NumberFormat);

         var result = new StringBuilder();

         WritePoint(definition.OriginPixels, result, sep);
         result.Append(sep);

         WritePoint(definition.ScalePointPixels, result, sep);
         result.Append(sep);

         WritePoint(definition.OriginActual, result, sep);
         result.Append(sep);

         WritePoint(definition.ScalePointActual, result, sep);
         result.Append(sep);

         result.Append(definition.Rotation);

         return result.ToString();
      }

      private static void WritePoint(PointI point, StringBuilder builder, char separator)
      {
         builder.Append(point.X);
         
         builder.Append(separator);
         
         builder.Append(point.Y);
      }

      private static void WritePoint(PointD point, StringBuilder builder, char separator)
      {
         builder.Append(point.X);
         
         builder.Append(separator);
         
         builder.Append(point.Y);
      }


      /// <summary>
      /// Already null-safe and trimmed. It is shared by every parse and by the error messages.
      /// </summary>
      private readonly string _text;

      /// <summary>
      /// Both fields are overwritten by Initialize on each CreateDefinition(culture) call that has
      /// non-blank text.
      /// </summary>
      private CultureInfo _culture;
      private string[] _fields;

      /// <summary>
      /// CreateDefinition switches on these values. FieldCountScale + 1 is also the expected number
      /// of colon-separated parts.
      /// </summary>
      private const int FieldCountScale = 1;
      private const int FieldCountPixelActual = 8;
      private const int FieldCountPixelActualRotation = 9;
      private const int FieldCountPixelActualSkew = 10;
      private const int FieldCountSizeAndRotation = 3;
   }
}
