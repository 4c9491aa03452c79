/*
 * Stores string variables per player and per domain GUID in a three-level dictionary that maps
 * player id, then domain, then name to value. The dictionary is read once from
 * persistent_variables.xml in the given directory and rewritten in full after each change.
 * Construction tries the current format first, then the legacy two-level format, whose variables
 * it files under the empty GUID; otherwise it starts empty. After construction, all dictionary
 * access goes through one lock, and every public member works only on this instance's player
 * entry.
 */
using System.Xml.Serialization;
using ContentManager.Util;

namespace ZALVATRO.WpfPlayerPreview;

/// <summary>
/// Config database for persisted variables.
/// </summary>
internal class PersistentVariablesDatabase
{
    private readonly object _lock = new();
    private readonly string _playerId;
    private readonly string _backingFilePath;

    /// <summary>
    /// Keyed by player id string, then domain GUID, then variable name; other players' entries in
    /// the file are kept and written back unchanged.
    /// </summary>
    private readonly SerializableDictionary<
        string,
        SerializableDictionary<Guid, SerializableDictionary<string, string?>>
    > _db;

    /// <param name="playerGuid">The player's unique identifier.</param>
    /// <param name="directory">
    /// HSP data directory (typically <code>config</code>). This must already exist (eg, did the caller call
    /// <see cref="Util.IO.EnsureDirectory"/>?), otherwise initializing the database will fail. No verification is performed.
    /// </param>
    public PersistentVariablesDatabase(Guid playerGuid, string directory)
    {
        _playerId = playerGuid.ToString();
        _backingFilePath = Path.Combine(directory, FileName);

        if (File.Exists(_backingFilePath))
        {
            // Null from Load means the current format failed, so the legacy reader is tried; if
            // both fail, _db stays null and the next line makes it empty.
            _db = Load() ?? LoadLegacy();
        }

        // Also covers a missing file; nothing is written to disk until the first change.
        _db ??= new();
    }

    private SerializableDictionary<
        string,
        SerializableDictionary<Guid, SerializableDictionary<string, string?>>
    >? Load()
    {
        try
        {
            return new XmlSerializer<SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string?>>>>()
                .FromFile(_backingFilePath);
        }
        catch (Exception ex)
        {
            Logging.Logger.Warn($"Error reading persisted variables from \"{_backingFilePath}\". Starting from scratch.", ex);
            // Returns null rather than an empty dictionary, so the constructor knows to try the
            // legacy format.
            return null;
        }
    }

    private SerializableDictionary<
        string,
        SerializableDictionary<Guid, SerializableDictionary<string, string?>>
    >? LoadLegacy()
    {
        Logging.Logger.Info($"Attempting to read legacy format for persisted variables from \"{_backingFilePath}\".");
        try
        {
            // The legacy layout has no domain level: each player id maps straight to name-value
            // pairs.
            var legacySettings = new XmlSerializer<SerializableDictionary<string, SerializableDictionary<string, string?>>>()
                .FromFile(_backingFilePath);
            var updatedSettings = new SerializableDictionary<
                string,
                SerializableDictionary<Guid, SerializableDictionary<string, string?>>
            >();

            foreach (var (key, value) in legacySettings)
            {
                // Each player's old variables go under the empty GUID domain; for example, legacy
                // {p1: {a: 1}} becomes {p1: {empty GUID: {a: 1}}}.
                updatedSettings.Add(
                    key,
                    new()
                    {
                        {
                            Guid.Empty,
                            value
                        }
                    }
                );
            }

            // Only write the migrated database if something comes out of the legacy config
            if (updatedSettings.Any())
            {
                // Overwrites the legacy file in the new format, so the next start reads it through
                // Load.
                Write(updatedSettings);
            }

            // An empty legacy file yields an empty map, which is returned but not written.
            return updatedSettings;
        }
        catch (Exception ex)
        {
            Logging.Logger.Warn($"Error reading legacy format for persisted variables from \"{_backingFilePath}\". Starting from scratch.", ex);
            return null;
        }
    }

    public IEnumerable<KeyValuePair<Guid, SerializableDictionary<string, string?>>> VariablesByDomain
    {
        get
        {
            lock (_lock)
            {
                // Hands back the player's stored domain dictionary itself, or an empty sequence
                // when the player has no variables yet.
                return _db.TryGetValue(_playerId, out var value) ? value : Enumerable.Empty<KeyValuePair<Guid, SerializableDictionary<string, string?>>>();
            }
        }
    }

    /// <summary>
    /// Writes the whole file only when the stored value differs or a new player, domain or name
    /// entry is created; setting the same value again does no file I/O.
    /// </summary>
    public void SetPersistedVariable(Guid domain, string name, string value)
    {
        lock (_lock)
        {
            bool changed;

            if (_db.TryGetValue(_playerId, out var domains))
            {
                if (domains.TryGetValue(domain, out var variables))
                {
                    // A stored null differs from any non-null value, so it gets replaced and
                    // written.
                    if (variables.TryGetValue(name, out var currentValue) && currentValue == value)
                    {
                        // No change
                        changed = false;
                    }
                    else
                    {
                        // Updating current value
                        variables[name] = value;
                        changed = true;
                    }
                }
                else
                {
                    // Adding variable under new domain in existing variables set
                    domains.Add(domain, new()
                    {
                        { name, value }
                    });
                    changed = true;
                }
            }
            else
            {
                // Adding variable under new player
                _db.Add(
                    _playerId,
                    new()
                    {
                        {
                            domain,
                            new()
                            {
                                { name, value }
                            }
                        }
                    }
                );
                changed = true;
            }

            if (changed)
            {
                Write(_db);
            }
        }
    }

    /// <summary>
    /// Removing a domain's last variable also removes the domain, and removing the last domain
    /// removes the player entry, so empty branches are never written. An unknown name changes
    /// nothing and writes nothing.
    /// </summary>
    public void ClearPersistedVariable(Guid domain, string name)
    {
        lock (_lock)
        {
            if (_db.TryGetValue(_playerId, out var domains)
                && domains.TryGetValue(domain, out var variables)
                && variables.ContainsKey(name))
            {
                variables.Remove(name);

                // Remove these if empty
                if (!variables.Any())
                {
                    domains.Remove(domain);

                    if (!domains.Any())
                    {
                        _db.Remove(_playerId);
                    }
                }

                // Persist immediately
                Write(_db);
            }
        }
    }

    /// <summary>
    /// Serializes the full map each time, not just the changed variable.
    /// </summary>
    private void Write(SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string?>>> vars)
    {
        new XmlSerializer<SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string?>>>>()
            .ToFile(vars, _backingFilePath);
    }

    /// <summary>
    /// File name inside the directory passed to the constructor.
    /// </summary>
    public const string FileName = "persistent_variables.xml";
}
