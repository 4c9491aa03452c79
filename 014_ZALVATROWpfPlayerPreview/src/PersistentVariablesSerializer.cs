using Signage.PersistentVariables;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Keeps a preview player's persistent variables between previews, in the cache folder's persisted variables file
    /// (<see cref="PersistentVariablesDatabase"/>) under the player's id: hands the stored values to a starting
    /// player, and stores each variable the player sets or unsets.
    /// </summary>
    internal class PersistentVariablesSerializer
    {
        private readonly PersistentVariablesDatabase _database;

        public PersistentVariablesSerializer(Guid playerGuid, string cacheFolder)
        {
            Directory.CreateDirectory(cacheFolder);
            _database = new PersistentVariablesDatabase(playerGuid, cacheFolder);
        }

        /// <summary>The player's stored variables, by name, of every domain.</summary>
        public IEnumerable<KeyValuePair<string, string>> GetEntriesForPlayer()
        {
            return _database.VariablesByDomain.SelectMany(domain => domain.Value).ToList();
        }

        public void OnSetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            _database.SetPersistedVariable(e.Domain, e.Key, e.Value);
        }

        public void OnUnsetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            _database.ClearPersistedVariable(e.Domain, e.Key);
        }
    }
}
