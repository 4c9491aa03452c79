using System;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace ZalvaTro.Download.Markup
{
    /// <summary>
    /// Writes the exact decimal value a double holds, with every digit and no exponent, so that
    /// 1E+20 gives "100000000000000000000" and 0.1 gives the full binary fraction behind it.
    /// </summary>
    internal static class DoubleConverter
    {
        public static string ToExactString(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            long bits = BitConverter.DoubleToInt64Bits(value);
            bool negative = bits < 0;
            int exponent = (int)((bits >> 52) & 0x7FF);
            long mantissa = bits & 0xFFFFFFFFFFFFFL;

            if (exponent == 0)
            {
                // Subnormal: no hidden bit, and the exponent is that of the smallest normal.
                exponent++;
            }
            else
            {
                mantissa |= 1L << 52;
            }

            // value = mantissa * 2^exponent, with the bias and the 52 fraction bits taken off.
            exponent -= 1075;

            if (mantissa == 0)
            {
                return negative ? "-0" : "0";
            }

            while ((mantissa & 1) == 0)
            {
                mantissa >>= 1;
                exponent++;
            }

            string digits;
            int decimalPlaces;
            if (exponent >= 0)
            {
                digits = (new BigInteger(mantissa) << exponent).ToString(CultureInfo.InvariantCulture);
                decimalPlaces = 0;
            }
            else
            {
                // m / 2^n = m * 5^n / 10^n: the digits of m * 5^n with n decimal places.
                decimalPlaces = -exponent;
                digits = (new BigInteger(mantissa) * BigInteger.Pow(5, decimalPlaces)).ToString(CultureInfo.InvariantCulture);
            }

            var result = new StringBuilder();
            if (negative)
            {
                result.Append('-');
            }
            if (decimalPlaces == 0)
            {
                result.Append(digits);
            }
            else
            {
                if (digits.Length <= decimalPlaces)
                {
                    digits = new string('0', decimalPlaces - digits.Length + 1) + digits;
                }
                result.Append(digits, 0, digits.Length - decimalPlaces)
                      .Append('.')
                      .Append(digits, digits.Length - decimalPlaces, decimalPlaces);
            }
            return result.ToString();
        }
    }
}
