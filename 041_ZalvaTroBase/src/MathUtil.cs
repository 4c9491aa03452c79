/*
 * Provides 2D geometry helpers built on the dot product and the perp (cross) product, plus small
 * numeric conversions. Intersection classifies two line segments as disjoint, meeting at one
 * point, or overlapping along a stretch, and fills the output coordinates to match. It handles
 * parallel and point-like segments before the general case.
 */
using System;

namespace ZalvaTro.Base {
  public static class MathUtil {
    public const double DoubleEpsilon = 1e-12;

    public static IntersectionType Intersection(double s1x1, double s1y1, double s1x2, double s1y2, double s2x1, double s2y1, double s2x2, double s2y2, out double px, out double py, out double epx, out double epy) {
      // All outputs start at zero, so a Disjoint or Point result leaves zeros in the coordinates
      // it doesn't set.
      px = py = epx = epy = 0.0;
      double v1x = s1x2 - s1x1;
      double v1y = s1y2 - s1y1;
      double v2x = s2x2 - s2x1;
      double v2y = s2y2 - s2y1;
      double c21x = s1x1 - s2x1;
      double c21y = s1y1 - s2y1;
      // det is zero when the direction vectors are parallel, including when either segment has
      // zero length.
      double det = Perp(v1x, v1y, v2x, v2y);
      double s, t;

      if (Math.Abs(det) < DoubleEpsilon) {
        // Parallel but offset: the vector between the two starts is not along either direction, so
        // the lines never meet. This test uses exact zero, not DoubleEpsilon.
        if (Perp(v1x, v1y, c21x, c21y) != 0.0 || Perp(v2x, v2y, c21x, c21y) != 0.0) {
          return IntersectionType.Disjoint;
        }

        // The two segments are parallel / collinear.
        double dotV1 = Dot(v1x, v1y, v1x, v1y);
        double dotV2 = Dot(v2x, v2y, v2x, v2y);

        // they are both points
        if (dotV1 == 0.0 && dotV2 == 0.0) {
          if (s1x1 == s2x1 && s1y1 == s2y1) {
            px = s1x1;
            py = s1y1;
            return IntersectionType.Point;
          }

          return IntersectionType.Disjoint;
        }

        // Segment one is a point on segment two's line; InSegment only checks its coordinate range
        // because collinearity was already established.
        if (Math.Abs(dotV1) < DoubleEpsilon) {
          if (!InSegment(s1x1, s1y1, s2x1, s2y1, s2x2, s2y2)) {
            return IntersectionType.Disjoint;
          }

          px = s1x1;
          py = s1y1;
          return IntersectionType.Point;
        }

        // the second segment is a point
        if (Math.Abs(dotV2) < DoubleEpsilon) {
          if (!InSegment(s2x1, s2y1, s1x1, s1y1, s1x2, s1y2)) {
            return IntersectionType.Disjoint;
          }

          px = s2x1;
          py = s2y1;
          return IntersectionType.Point;
        }

        // they are collinear segments
        double sv_1x = s1x2 - s2x1;
        double sv_1y = s1y2 - s2y1;
        double dist;

        // handle horizontal or vertical lines
        if (v2x != 0.0) {
          // dist and s are the positions of segment one's start and end along segment two, where 0
          // is segment two's start and 1 its end; x is used unless segment two is vertical.
          dist = c21x / v2x;
          s = sv_1x / v2x;
        }
        else {
          // either horizontal or vertical segment
          dist = c21y / v2y;
          s = sv_1y / v2y;
        }

        if (dist > s) {
          double swapValue = dist;
          dist = s;
          s = swapValue;
        }

        // intervals do not intersect
        if (dist > 1.0 || s < 0.0) {
          return IntersectionType.Disjoint;
        }

        dist = dist < 0.0 ? 0.0 : dist;
        s = s > 1.0 ? 1.0 : s;

        // Example: segment two (0,0)-(4,0) and segment one (2,0)-(6,0) give dist 0.5 and s 1.5; s
        // clamps to 1, so the overlap runs from (2,0) to (4,0).
        px = s2x1 + (dist * v2x);
        py = s2y1 + (dist * v2y);

        // they touch in a single point
        if (dist == s) {
          return IntersectionType.Point;
        }

        epx = s2x1 + (s * v2x);
        epy = s2y1 + (s * v2y);
        return IntersectionType.Overlap;
      }

      // the segments are skew and may intersect in a point
      // Get the intersection parameter.
      s = Perp(v2x, v2y, c21x, c21y) / det;
      if (s < 0.0 || s > 1.0) {
        return IntersectionType.Disjoint;
      }

      // Get the intersection parameter for the second
      t = Perp(v1x, v1y, c21x, c21y) / det;
      if (t < 0.0 || t > 1.0) {
        return IntersectionType.Disjoint;
      }

      px = s1x1 + (s * v1x);
      py = s1y1 + (s * v1y);

      return IntersectionType.Point;
    }

    public static double Dot(double x1, double y1, double x2, double y2) {
      return (x1 * x2) + (y1 * y2);
    }

    public static double Dot(PointD u, PointD v) {
      return (u.X * v.X) + (u.Y * v.Y);
    }

    public static double Perp(double x1, double y1, double x2, double y2) {
      return (x1 * y2) - (y1 * x2);
    }

    public static double Perp(PointD u, PointD v) {
      return (u.X * v.Y) - (u.Y * v.X);
    }

    private static bool InSegment(double px, double py, double sx1, double sy1, double sx2, double sy2) {
      // Tests the x range unless the segment is vertical, then the y range; either endpoint order
      // is accepted.
      if (sx1 != sx2) {
        if (sx1 <= px && px <= sx2) {
          return true;
        }

        if (sx1 >= px && px >= sx2) {
          return true;
        }
      }
      else if (sy1 <= py && py <= sy2) {
        return true;
      }
      else if (sy1 >= py && py >= sy2) {
        return true;
      }

      return false;
    }

    public static double Distance(PointD p1, PointD p2) {
      double bottom = p2.X - p1.X;
      double right = p2.Y - p1.Y;
      return Math.Sqrt((bottom * bottom) + (right * right));
    }

    /// <summary>
    /// Extension method that checks min before max, so when min is greater than max a value below
    /// min gets min.
    /// </summary>
    public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T> {
      if (val.CompareTo(min) < 0) {
        return min;
      }

      if (val.CompareTo(max) > 0) {
        return max;
      }

      return val;
    }

    public static int MulDiv(int nNumber, int nNumerator, int nDenominator) {
      // BigMul forms the 64-bit product, so it can't overflow before dividing. The division
      // truncates toward zero, and a zero denominator throws DivideByZeroException.
      // Convert.ToInt32 throws OverflowException when the quotient exceeds int. Example: 100000 *
      // 300000 / 1000 = 30000000.
      return Convert.ToInt32((Math.BigMul(nNumber, nNumerator) / nDenominator));
    }

    public static double DegToRad(double deg) {
      return deg * Math.PI / 180;
    }

    public static double RadToDeg(double rad) {
      return rad * 180 / Math.PI;
    }

  }
}
