/*
 * Provides equality and hashing that handle null for dictionaries, sequences and single values.
 * Dictionary and list equality treat two nulls or the same reference as equal and a single null as
 * unequal. Elements are compared with ObjectEquals unless a comparer is given. The hash helpers
 * map null inputs to zero, so null and empty collections hash alike.
 */
using System;
using System.Collections.Generic;

namespace ZalvaTro.Base {
  public static class EqualsHelpers {
    public static bool DictionaryEquals<K, T>(IDictionary<K, T> mine, IDictionary<K, T> theirs) {
      bool areEqual = true;

      if (mine == null && theirs != null || mine != null && theirs == null) {
        areEqual = false;
      }

      // if mine != null, then theirs != null because of checks above
      if (areEqual && mine != null && mine != theirs) {
        foreach (KeyValuePair<K, T> pair in mine) {
          // A key missing from theirs, or a value that differs, ends the walk early.
          if (!theirs.TryGetValue(pair.Key, out T otherVal) || !ObjectEquals(pair.Value, otherVal)) {
            areEqual = false;
            break;
          }
        }

        // at this point they're the same or their count is different
        areEqual &= mine.Count == theirs.Count;
      }

      return areEqual;
    }

    public static bool ListEquals<T>(IEnumerable<T> mine, IEnumerable<T> theirs) {
      return ListEquals(mine, theirs, ObjectEquals);
    }

    /// <summary> Compares every element if in order. </summary>
    public static bool ListEquals<T>(IEnumerable<T> mine, IEnumerable<T> theirs, Func<T, T, bool> comparer) {
      bool areEqual = true;

      if (mine == null && theirs != null || mine != null && theirs == null) {
        areEqual = false;
      }

      // if mine != null, then theirs != null because of checks above
      if (areEqual && mine != null && mine != theirs) {
        // Both sequences are walked in step, stopping at the first pair the comparer rejects.
        System.Collections.Generic.IEnumerator<T> enumerator1 = mine.GetEnumerator();
        System.Collections.Generic.IEnumerator<T> enumerator2 = theirs.GetEnumerator();

        bool moveNext1 = enumerator1.MoveNext();
        bool moveNext2 = enumerator2.MoveNext();

        while (moveNext1 && moveNext2) {
          var m = enumerator1.Current;
          var t = enumerator2.Current;

          if (!comparer(m, t)) {
            areEqual = false;
            break;
          }

          moveNext1 = enumerator1.MoveNext();
          moveNext2 = enumerator2.MoveNext();
        }

        // An element left over on either side means the lengths differ, e.g. [1,2] against
        // [1,2,3].
        if (areEqual && moveNext1 || moveNext2) {
          areEqual = false;
        }

      }

      return areEqual;
    }

    public static bool ObjectEquals<T>(T mine, T theirs) {
      // When mine is null or its type's default (0 for int), the result is whether theirs is
      // default too; otherwise object.Equals decides.
      if (!Equals(mine, default(T))) {
        return Equals(mine, theirs);
      }
      else {
        return Equals(theirs, default(T));
      }
    }

    /// <summary>
    /// Hashes only the values, independent of enumeration order, so equal dictionaries get
    /// equal hashes.
    /// </summary>
    public static int DictionaryGetHashCode<K, V>(IDictionary<K, V> map) where V : class {
      int hashCode = 0;

      if (map != null) {
        foreach (V value in map.Values) {
          // unchecked lets the sum wrap instead of throwing when it passes the int range.
          hashCode = unchecked(hashCode + ObjectGetHashCode(value));
        }
      }

      return hashCode;
    }

    public static int ListGetHashCode<T>(IEnumerable<T> list) where T : class {
      int hashCode = 0;

      if (list != null) {
        // Depends on order, unlike the dictionary hash: [a,b] and [b,a] generally differ.
        hashCode = HashHelper.GetHashCode(list);
      }

      return hashCode;
    }

    public static int ObjectGetHashCode<T>(T obj) where T : class {
      return obj?.GetHashCode() ?? 0;
    }

  }
}
