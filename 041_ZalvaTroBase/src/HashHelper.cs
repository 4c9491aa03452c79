/*
 * Combines the hash codes of several values, arrays or sequences into one int. A multiplier
 * starting at A is multiplied by B after each element, so position affects the result, and default
 * values (null, 0) contribute zero. The string helpers add variants that ignore case or treat
 * empty as null. A pointer-based string hash is computed from the characters alone.
 */
using System;
using System.Collections.Generic;

namespace ZalvaTro.Base {
  public static class HashHelper {
    public const int A = 63689;
    public const int B = 378551;

    public static int GetHashCode<T1, T2>(T1 arg1, T2 arg2) {
      int hash = 0;
      int a = A;

      // Example: with hashes h1 and h2, hash becomes h1 after the first step and h1 * (A * B) + h2
      // after the second; the products wrap in int.
      hash = hash * a + (IsDefault(arg1) ? 0 : arg1.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg2) ? 0 : arg2.GetHashCode());

      return hash;
    }

    public static int GetHashCode<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3) {
      int hash = 0;
      int a = A;

      hash = hash * a + (IsDefault(arg1) ? 0 : arg1.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg2) ? 0 : arg2.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg3) ? 0 : arg3.GetHashCode());

      return hash;
    }

    public static int GetHashCode<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
      int hash = 0;
      int a = A;

      hash = hash * a + (IsDefault(arg1) ? 0 : arg1.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg2) ? 0 : arg2.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg3) ? 0 : arg3.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg4) ? 0 : arg4.GetHashCode());

      return hash;
    }

    public static int GetHashCode<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5) {
      int hash = 0;
      int a = A;

      hash = hash * a + (IsDefault(arg1) ? 0 : arg1.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg2) ? 0 : arg2.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg3) ? 0 : arg3.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg4) ? 0 : arg4.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg5) ? 0 : arg5.GetHashCode());

      return hash;
    }

    public static int GetHashCode<T1, T2, T3, T4, T5, T6>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6) {
      int hash = 0;
      int a = A;

      hash = hash * a + (IsDefault(arg1) ? 0 : arg1.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg2) ? 0 : arg2.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg3) ? 0 : arg3.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg4) ? 0 : arg4.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg5) ? 0 : arg5.GetHashCode());
      a *= B;
      hash = hash * a + (IsDefault(arg6) ? 0 : arg6.GetHashCode());

      return hash;
    }

    public static int GetFuzzyCaseInsensitiveHashCode(string s) {
      if (string.IsNullOrEmpty(s)) {
        return 0;
      }
      else {
        // Empty and null both give 0 here, while GetCaseInsensitiveHashCode hashes an empty string
        // normally.
        return GetCaseInsensitiveHashCode(s);
      }
    }

    public static int GetCaseInsensitiveHashCode(string s) {
      // Uppercasing with the invariant culture makes "abc" and "ABC" hash the same.
      return s?.ToUpperInvariant().GetHashCode() ?? 0;
    }

    public static int GetFuzzyHashCode(string s) {
      if (string.IsNullOrEmpty(s)) {
        return 0;
      }
      else {
        return s.GetHashCode();
      }
    }

    public unsafe static int GetDeterministicHashCode(string s) {
      if (s == null) {
        return 0;
      }

      // fixed pins the string and yields a pointer to its first char. The loop stops at the NUL
      // char that follows the string's data, so an embedded '\0' also ends the hash.
      fixed (char* str = s) {
        int hash1 = 5381;
        int hash2 = hash1;
        int c;

        char* chPtr = str;

        while ((c = chPtr[0]) != 0) {
          // Characters at even indexes feed hash1 and odd ones feed hash2, each as hash * 33 ^ c;
          // for "ab", hash1 becomes 177573 ^ 97 = 177604 and hash2 becomes 177573 ^ 98 = 177607.
          hash1 = ((hash1 << 5) + hash1) ^ c;
          c = chPtr[1];

          if (c == 0) {
            break;
          }

          hash2 = ((hash2 << 5) + hash2) ^ c;
          chPtr += 2;
        }

        // Merges the two streams; the multiplication wraps in int.
        return hash1 + (hash2 * 1566083941);
      }
    }

    /// <summary>
    /// Uses the same position-weighted scheme as the fixed-arity overloads; an empty array gives 0,
    /// and a null array throws NullReferenceException in the foreach.
    /// </summary>
    public static int GetHashCode<T>(T[] list) {
      int hash = 0;
      int a = A;

      foreach (T obj in list) {
        hash = hash * a + (IsDefault(obj) ? 0 : obj.GetHashCode());
        a *= B;
      }

      return hash;
    }

    public static int GetHashCode<T>(IEnumerable<T> list) {
      int hash = 0;
      int a = A;

      foreach (T obj in list) {
        hash = hash * a + (IsDefault(obj) ? 0 : obj.GetHashCode());
        a *= B;
      }

      return hash;
    }

    public static int GetDeterministicHashCode(IEnumerable<string> list) {
      int hash = 0;
      int a = A;

      foreach (string str in list) {
        // Hashes each element with the pointer-based string hash, so the combined result depends
        // only on the strings' characters and their order.
        hash = hash * a + (IsDefault(str) ? 0 : GetDeterministicHashCode(str));
        a *= B;
      }

      return hash;
    }

    public static int GetHashCode<T1, T2, T3, T4, T5, T6, T7>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7) {
      // Unlike the other overloads, this adds the seventh value after multiplying the six-value
      // hash by A alone.
      return (GetHashCode<T1, T2, T3, T4, T5, T6>(arg1, arg2, arg3, arg4, arg5, arg6) * A + (IsDefault(arg7) ? 0 : arg7.GetHashCode()));
    }

    public static bool IsDefault<T>(T value) {
      // EqualityComparer<T>.Default covers null references and zero-like values alike, e.g. 0 for
      // int or false for bool.
      return EqualityComparer<T>.Default.Equals(value, default(T));
    }
  }
}
