/*
 * Static helpers that turn sizes, rectangles, paddings, integer lists and colors into text and
 * back, plus geometry, GUID and Win32-word helpers and conversions between System.Drawing and
 * ZalvaTro.Base types. Size and rectangle text uses an explicit format provider or falls back to
 * I18n.LocalCulture. Parsing goes through I18n, which tries the local, US and invariant cultures
 * in turn when no provider is given. The Try methods return false and leave fallback outputs,
 * while the plain From methods throw on bad input. Rectangles are always written and read as left,
 * top, right, bottom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Linq;


namespace ContentManager.Util
{
	public static class Forms
	{
		/// <summary>
		/// Any of these characters splits a size, so "640x480", "640X480", "640,480" and "640 480"
		/// each give two parts, but "640 x 480" splits into four because the spaces next to 'x'
		/// leave empty parts.
		/// </summary>
		public static readonly char[] SizeSeparators = { 'x', 'X', ' ', ',' };
		public static readonly char[] PointSeparators = { ' ', ',' };


		public static string ApplicationVersion {
			get { return "6.5.0.15584"; }
		}


		/// <summary>
		/// Reads the GuidAttribute of the entry assembly and returns an empty string when there is
		/// none or its value is null.
		/// </summary>
		public static string EntryAssemblyGuid {
			get {
				object[] guid = Assembly.GetEntryAssembly().
					GetCustomAttributes(typeof(GuidAttribute), false);
				return (guid.Length > 0) ? 
					(guid[0] as GuidAttribute) ?.Value ?? string.Empty
					: string.Empty;
			}
		}
		
		/// <summary>
		/// Wraps each argument in double quotes and joins them with single spaces, so {a, b c}
		/// gives "a" "b c"; quotes inside an argument are appended unchanged, and null input gives
		/// an empty string.
		/// </summary>
		public static string CommandLineText(IEnumerable<string> arguments)
		{
			StringBuilder args1 = new StringBuilder();
			if (arguments != null) {
				string argSep = string.Empty;
				foreach (var x in arguments) {
					args1.Append(argSep).Append('\"').Append(x).Append('\"');
					argSep = " ";
				}
			}
			return args1.ToString();
		}
		
		
		// NOTE: zero is accepted, negative values are not
		public static bool Is2DTextValidAndPositive(string s, params char[] separator) 
		{
			if (s != null) {
				s = s.Trim();
			}
			
			bool result = !string.IsNullOrEmpty(s);
			if (result) { 
				// After trimming, the text must split into exactly two parts that int.TryParse
				// reads with the current culture: "3,4" with ',' passes, but "3, 4" with ',' and '
				// ' fails because the empty middle part makes three. Passing no separators makes
				// Split break on white space.
				string[] values = s.Split(separator);
				result = (values.Length == 2);
				if (result) { // still true
					int value0, value1;
					if (int.TryParse(values[0], out value0)
						&& int.TryParse(values[1], out value1)) {
						result = (value0 >= 0 && value1 >= 0);
					} else {
						result = false;
					} 
				}
			}
			return result;
		}
		
		
		/// <summary>
		/// Makes the same checks as Is2DTextValidAndPositive without the sign test, so "-3,4" is
		/// valid here; both parts go into one scratch variable because only parse success matters.
		/// </summary>
		public static bool Is2DTextValid(string s, params char[] separator) 
		{
			if (s != null) {
				s = s.Trim();
			}
			
			bool result = !string.IsNullOrEmpty(s);

			if (result) {
				string[] values = s.Split(separator);
				result = (values.Length == 2);
				if (result) {
					int width;
					result = int.TryParse(values[ 0 ], out width)
						&& int.TryParse(values[ 1 ], out width);
				}
			}
			return result;
		}
		
		
		public static string SizeToText(Size sz) 
		{
			return SizeToText(sz, null);
		}
		
		
		/// <summary>
		/// A null provider falls back to I18n.LocalCulture, and the output is width, lowercase x,
		/// height, so Size(640, 480) gives "640x480", which SizeFromText reads back.
		/// </summary>
		public static string SizeToText(Size sz, IFormatProvider numberFormat)
		{
			if (numberFormat == null) {
				numberFormat = I18n.LocalCulture;
			}
			return sz.Width.ToString(numberFormat) + "x" + sz.Height.ToString(numberFormat); 
		}
		
		
		/// <summary>
		/// Malformed text does not throw; the size carries whatever Try2DText left, so "abc" has
		/// one part and gives Size(-1, -1).
		/// </summary>
		public static Size SizeFromText(string text, IFormatProvider numberFormat)
		{
			int width, height;
			Try2DText(text, numberFormat, out width, out height, SizeSeparators);
			return new Size(width, height);
		}
		
		
		/// <summary>
		/// result is assigned even on failure, so callers must check the return value before using
		/// it.
		/// </summary>
		public static bool TrySizeFromText(string text, IFormatProvider numberFormat, out Size result)
		{
			int width, height;
			bool success = Try2DText(text, numberFormat, out width, out height, SizeSeparators);
			result = new Size(width, height);
			return success;
		}
		
		
		// BUT!, no Size. Would be dependency
		public static bool Try2DText(string s, IFormatProvider numberFormat, 
		                             out int x, out int y, params char[] separator)
		{
			// Both outputs start at -1, so text that does not split into exactly two parts reports
			// (-1, -1); once a parse runs, a failed TryParseInt overwrites its output with 0. s
			// must not be null, since Split is called on it directly.
			x = -1;
			y = -1;
			string[] strSize = s.Split(separator);
			return (strSize.Length == 2 
				&& I18n.TryParseInt(strSize[0], numberFormat, out x)
				&& I18n.TryParseInt(strSize[1], numberFormat, out y));
		}
		
		
		// BUT!, no PointD. Would be dependency
		public static bool TryParse2DDouble(string s, out double x, out double y, params char[] separator)
		{
			x = -1;
			y = -1;
			// Each part is tried in the local, US and invariant cultures through
			// I18n.TryParseDouble; s must not be null.
			string[] strSize = s.Split(separator);
			return (strSize.Length == 2 
				&& I18n.TryParseDouble(strSize[0], out x)
				&& I18n.TryParseDouble(strSize[1], out y));
		}
		
		
		public static string ContentAlignmentToString(ZalvaTro.Base.ContentAlignment value)
		{
			// Maps each of the nine alignments to a readable label; any other value throws
			// ArgumentException.
			switch (value) {
				case ZalvaTro.Base.ContentAlignment.BottomCenter: return "Bottom center";
				case ZalvaTro.Base.ContentAlignment.BottomLeft: return "Bottom left";
				case ZalvaTro.Base.ContentAlignment.BottomRight:return "Bottom right";
				
				case ZalvaTro.Base.ContentAlignment.MiddleCenter: return "Middle center";
				case ZalvaTro.Base.ContentAlignment.MiddleLeft: return "Middle left";
				case ZalvaTro.Base.ContentAlignment.MiddleRight:return "Middle right";
				
				case ZalvaTro.Base.ContentAlignment.TopCenter: return "Top center";
				case ZalvaTro.Base.ContentAlignment.TopLeft: return "Top left";
				case ZalvaTro.Base.ContentAlignment.TopRight: return "Top right";
				
				default:
					throw new ArgumentException("Unknown ContentAlignment value: " + value.ToString());
			}
		}
		
		
		
		// NOTE: saved in L T R B (left-top-right-bottom) format
		public static string RectangleToText(Rectangle rectangle, string separator)
		{
			return RectangleToText(rectangle, null, separator);
		}
		
		
		
		
		
		// NOTE: saved in L T R B (left-top-right-bottom) format
		public static string RectangleToText(Rectangle rectangle, 
		                                     IFormatProvider numberFormat, string separator)
		{
			// Right and Bottom are X + Width and Y + Height, so Rectangle(10, 20, 30, 40) with " "
			// gives "10 20 40 60".
			return IntsToText(new int[] { rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom }, 
			                 numberFormat, separator);
		}
		
		
		
		public static string IntsToText(IEnumerable<int> values, 
		                                     IFormatProvider numberFormat, string separator)
		{
			if (numberFormat == null) {
				numberFormat = I18n.LocalCulture;
			}
			// An empty sequence yields an empty string.
			return string.Join(separator, values.Select(x => x.ToString(numberFormat)) );
		}
		
		
		
		public static string RectangleListToText(IEnumerable<Rectangle> rectangles, IFormatProvider numberFormat, 
			string coordSeparator, string rectSeparator)
		{
			// Rectangles are joined with rectSeparator and their coordinates with coordSeparator;
			// null or empty input gives an empty string.
			string result = string.Empty;
			if (rectangles != null) {
				bool isFirst = true;
				foreach (var r in rectangles) {
					if (isFirst) {
						isFirst = false;
					} else {
						result += rectSeparator;
					}
					result += RectangleToText(r, numberFormat, coordSeparator);
				}
			}
			
			return result;
		}
		
		
		
		
		
		
		
		public static string PaddingToText(ZalvaTro.Base.PaddingI padding, string separator)
		{
			// The numbers use default int formatting with no provider and follow left, top, right,
			// bottom order to match PaddingFromText.
			return padding.Left.ToString() + separator
				+ padding.Top + separator 
				+ padding.Right + separator
				+ padding.Bottom;
		}
		
		
		public static ZalvaTro.Base.PaddingI PaddingFromText(string text, string[] separators)
		{
			// Empty entries are dropped, so repeated separators are tolerated. Fewer than four
			// parts throw IndexOutOfRangeException, extra parts are ignored, and int.Parse throws
			// FormatException on a bad number.
			string[] strPaddings = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
			int left = int.Parse(strPaddings[ 0 ]);
			int top = int.Parse(strPaddings[ 1 ]);
			int right = int.Parse(strPaddings[ 2 ]);
			int bottom = int.Parse(strPaddings[ 3 ]);
			
			return new ZalvaTro.Base.PaddingI(left, top, right, bottom);
		}
		

		public static bool TryRectangleFromText(string text, string separator, out Rectangle rect)
		{
			return TryRectangleFromText(text, null, separator, out rect);
		}
		
		
		
		public static bool TryRectangleFromText(string text, IFormatProvider numberFormat, 
			string separator, out Rectangle rect)
		{
			return TryRectangleFromText(text, numberFormat, new [] { separator }, out rect);
		}	
		
		
		
		public static bool TryRectangleFromText(string text, IFormatProvider numberFormat,
			string[] separators, out Rectangle rect)
		{
			int[] values;
			// Exactly four integers are required, and any failure leaves rect as Rectangle.Empty;
			// "0;0;10;5" with ";" gives a 10 by 5 rectangle at the origin.
			bool success = TryIntsFromText(text, numberFormat, separators, out values) && values.Length == 4;
			rect = success ? Rectangle.FromLTRB(values[0], values[1], values[2], values[3]) : Rectangle.Empty;
			return success;
		}
		
		
		
		public static bool TryIntsFromText(string text, IFormatProvider numberFormat,
			string[] separators, out int[] values)
		{
			// Empty entries are removed, so " 1  2 " with " " gives {1, 2}. Text with no entries,
			// or any part that does not parse, returns false with values null.
			string[] strInts = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
			if (strInts.Length > 0) {
				values = new int[ strInts.Length ];
				int t;
				for (int i = 0; i < strInts.Length; ++i) {
					if (I18n.TryParseInt(strInts[ i ], numberFormat, out t)) { 
						values[ i ] = t;
					} else {
						values = null;
						return false;
					}
				}
				
				return true;
			}
			
			values = null;
			return false;
		}
		
		
		
		
		
		
		
		public static Rectangle RectangleFromText(string text, 
			IFormatProvider numberFormat, string separator)
		{
			return RectangleFromText(text, numberFormat, new [] { separator });
		}
		
		
		
		// NOTE: no TryParse
		public static Rectangle RectangleFromText(string text, 
			IFormatProvider numberFormat, string[] separators)
		{
			// Unlike TryRectangleFromText, this throws: IndexOutOfRangeException for fewer than
			// four parts and FormatException from I18n.ParseInt. Parts after the fourth are
			// ignored.
			string[] strRect = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
			
			// NOTE: saved in L T R B (left-top-right-bottom) format
			int left = I18n.ParseInt(strRect[ 0 ], numberFormat);
			int top = I18n.ParseInt(strRect[ 1 ], numberFormat);
			int right = I18n.ParseInt(strRect[ 2 ], numberFormat);
			int bottom = I18n.ParseInt(strRect[ 3 ], numberFormat);
			
			return Rectangle.FromLTRB(left, top, right, bottom);
			
		}
		
		
		public static Rectangle[] RectangleListFromText(string text, 
			IFormatProvider numberFormat, string coordSeparator, string rectSeparator)
		{
			// Splits into rectangles first, dropping empty pieces, then splits each piece by
			// coordSeparator, so "0 0 10 10;5 5 20 20" with " " and ";" gives two rectangles. The
			// two separators must differ, or the first split would cut every rectangle apart.
			var strRects = text.Split(new [] { rectSeparator }, StringSplitOptions.RemoveEmptyEntries);
			
			Rectangle[] rects = new Rectangle[ strRects.Length ];
			var coordSepValues = new [] { coordSeparator };
			for (int i = 0; i < rects.Length; ++i) {
				string sRect = strRects[ i ];
				rects[ i ] = RectangleFromText(sRect, numberFormat, coordSepValues);
			}
			return rects;
		}
		
		
		
		// expect hex
		public static Color ColorFromText(this string text)
		{
			// Nine-character text starting with '#' takes its alpha from the two hex digits after
			// '#', so '8' and '0' give 8 * 16 + 0 = 128, and that alpha replaces the one from
			// ColorTranslator.FromHtml. Any other text goes straight to ColorTranslator.FromHtml.
			if (ColorTextContainsAlpha(text)) {
				int alpha = ParseHexChar(text[ 1 ]) * 16 + ParseHexChar(text[ 2 ]);
				Color c = ColorTranslator.FromHtml("#" + text.Substring(2, text.Length - 2));
				return Color.FromArgb(alpha, c);
			} else {
				return ColorTranslator.FromHtml(text);
			}
		}
		
		
		
		/// <summary>
		/// Maps one hex digit in either case to 0..15 and throws FormatException for anything else.
		/// </summary>
		static int ParseHexChar(char c)
		{
			int value = c;
			if (value >= '0' && value <= '9') {
				return value - '0';
				
			} else if (value >= 'a' && value <= 'f') {
				return (value - 'a') + 10;
				
			} else if (value >= 'A' && value <= 'F') {
				return (value - 'A') + 10;
			} else {
				throw new FormatException("IllegalToken in color text.");
			}
		}
		
		
		
		public static bool ColorTextContainsAlpha(string text)
		{
			// The whitespace check runs first, so text[0] is never read on an empty string.
			return (!string.IsNullOrWhiteSpace(text) && (text[ 0 ] == '#') && text.Length == 9);
		}
		
		
		public static string ColorToText(Color color)
		{
			// Named colors go through ColorTranslator.ToHtml. Other colors with nonzero alpha are
			// written as '#' plus alpha, red, green and blue in two uppercase hex digits each, so
			// ARGB(128, 255, 0, 16) gives "#80FF0010". Fully transparent colors use the text for
			// Color.Transparent.
			if (color.IsNamedColor) {
				return ColorTranslator.ToHtml(color);
			} else {
				if (color.A >= 1) {
					return string.Format(I18n.InvariantCulture, 
						"#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
				} else {
					return ColorTranslator.ToHtml(Color.Transparent);
				}
			}
		}
		
		
		
		public static Size FittingSize(SizeF outer, SizeF inner)
		{
			Size result = new Size();
			
			// either width or height axis gives greater ratio
			float widthRatio = outer.Width / inner.Width;
			float heightRatio = outer.Height / inner.Height;
			
			// The smaller ratio wins, so the scaled inner size fits inside outer and keeps its
			// aspect. Outer 200x100 and inner 400x100 give ratios 0.5 and 1, so the result is 200
			// by (int)(100 * 0.5 + 0.5) = 50. The limiting side is truncated and the other rounded
			// half up.
			if (widthRatio < heightRatio) {
			    result.Width = (int) outer.Width;
			    result.Height = (int) ((inner.Height * widthRatio) + 0.5f);
			} else {
			    result.Height = (int) outer.Height;
			    result.Width = (int) ((inner.Width * heightRatio) + 0.5f);
			}
			
			return result;
		}
		
		
		public static bool IsNullOrEmptyGuid(string s)
		{
			// Null, blank or unparsable text and the empty GUID all count as empty.
			if (string.IsNullOrWhiteSpace(s)) {
				return true;
			}
			Guid result;
			return !Guid.TryParse(s, out result) || Guid.Empty.Equals(result);
		}
		
		
		
		// NOTE: like LOWORD/HIWORD macro in windef.h
		public static int SignedHIWORD(int n)
		{
			// Shifts the high 16 bits down and reinterprets them as a signed short, so 0xFFFE0003
			// gives -2.
			return (short) (n >> 16 & 0xffff);
		}
		
		
		
		public static int SignedHIWORD(IntPtr n)
		{
			return SignedHIWORD((int) (long) n);
		}
		
		
		public static int SignedLOWORD(IntPtr n)
		{
			return SignedLOWORD((int) (long) n);
		}
		
		
		public static int SignedLOWORD(int n)
		{
			// Takes the low 16 bits as a signed short, so 0x0001FFFF gives -1.
			return (short) (n & 0xffff);
		}
		

		public static double PointsToPixels(double sizeInPoints)
		{
			// Uses 96 pixels and 72 points per inch, so 12 points give 16 pixels.
			return (sizeInPoints * 96) / 72;
		}
		//
		/////////////////////////////////////////////////////////////////////////
		#region ZalvaTro.Base conversions
		
		public static ZalvaTro.Base.PointI GdiPointToPointI(Point point)
		{
			// Each conversion here copies fields one to one; rectangles keep X, Y, Width and
			// Height rather than left, top, right, bottom.
			return new ZalvaTro.Base.PointI(point.X, point.Y);
		}
		
		
		
		public static Rectangle RectangleIToGdiRectangle(ZalvaTro.Base.RectangleI rectI)
		{
			return new Rectangle(rectI.X, rectI.Y, rectI.Width, rectI.Height);
		}
		
		
		
		public static ZalvaTro.Base.RectangleI GdiRectangleToRectangleI(Rectangle rect)
		{
			return new ZalvaTro.Base.RectangleI(rect.X, rect.Y, rect.Width, rect.Height);
		}
		
		
		
		public static ZalvaTro.Base.SizeI GdiSizeToSizeI(Size size)
		{
			return new ZalvaTro.Base.SizeI(size.Width, size.Height);
		}
		#endregion
		//
		/////////////////////////////////////////////////////////////////////////
		
		public static string ComputerPrefix = string.Concat(Path.DirectorySeparatorChar,
			Path.DirectorySeparatorChar);
	}
}
