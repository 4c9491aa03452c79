/*
 * Keeps a process-wide string key/value store that matches keys ignoring case, guarded by one
 * lock. A bulk load replaces the whole contents from a NameValueCollection, and afterward single
 * keys can be added, read or all removed.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Base
{
  public static class ApplicationSettings
  {
    /// <summary>
    /// Not readonly because a successful load swaps in a new dictionary; "Port" and "port" share
    /// one entry.
    /// </summary>
    private static Dictionary<string, string> _settings = new(System.StringComparer.OrdinalIgnoreCase);
    private static readonly object _lock = new();

    public static bool LoadSettingsCollection(System.Collections.Specialized.NameValueCollection collection) {
      if (collection == null) {
        throw new System.ArgumentNullException(nameof(collection));
      }

      lock (_lock) {
        // The old entries are cleared first, so if building the new dictionary throws (for example
        // on a null key), the store is left empty and false is returned.
        _settings.Clear();
        try {
          _settings = collection.AllKeys.ToDictionary(x => x, x => collection[x], System.StringComparer.OrdinalIgnoreCase);
        } catch (System.Exception) {
          return false;
        }
      }

      return true;
    }

    public static void AddSetting(string key, string value) {
      lock (_lock) {
        // Indexer assignment overwrites an existing key instead of throwing on a duplicate.
        _settings[key] = value;
      }
    }

    /// <summary>
    /// Intended to READ settings ONLY
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string RetrieveSetting(string key) {
      lock (_lock) {
        if (_settings.TryGetValue(key, out string value)) {
          return value;
        }
      }
      // A missing key yields null, the same as a key stored with a null value.
      return null;
    }

    public static void ClearSettings() {
      lock (_lock) {
        _settings.Clear();
      }
    }
  }
}
