/*
 * Compares doubles with a tolerance that grows with their magnitude. The ordering tests build on
 * that check, so values that are nearly equal count as equal rather than greater or less.
 */
using System;

namespace ZalvaTro.Base {
  public static class DoubleUtil {
    private const double DBL_EPSILON = 2.220446049250313e-16;

    public static bool AreClose(double value1, double value2) {
      //in case they are Infinities (then epsilon check does not work)
      if (value1 == value2) {
        return true;
      }

      // This computes (|value1-value2| / (|value1| + |value2| + 10.0)) < DBL_EPSILON
      double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * DBL_EPSILON;
      double delta = value1 - value2;
      return (-eps < delta) && (eps > delta);
    }

    public static bool IsZero(double value) {
      // Absolute threshold of ten epsilons, about 2.2e-15, whatever the scale.
      return Math.Abs(value) < 10.0 * DBL_EPSILON;
    }

    public static bool GreaterThan(double value1, double value2) {
      return (value1 > value2) && !AreClose(value1, value2);
    }

    public static bool GreaterThanOrEqual(double value1, double value2) {
      return AreClose(value1, value2) || (value1 > value2);
    }

    public static bool LessThan(double value1, double value2) {
      return (value1 < value2) && !AreClose(value1, value2);
    }

    public static bool LessThanOrEqual(double value1, double value2) {
      return AreClose(value1, value2) || (value1 < value2);
    }
  }
}
