using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.UI.Settings;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.UI.Opening;

public static class ConnectionManager
{
    public static bool ConnectionInRecentConnections(ConnectionInfo ci)
    {
        return RecentConnections is not null && RecentConnections.Contains(ci);
    }

    public static void DeleteConnection(ConnectionInfo ci)
    {
        List<ConnectionInfo>? connections = RecentConnections;
        if (connections is not null && connections.Contains(ci))
        {
            connections.Remove(ci);
        }
    }

    /// <summary>
    /// Adds a connection to the end of the list.
    /// </summary>
    /// <param name="ci">The connection to add.</param>
    public static void AddConnection(ConnectionInfo ci)
    {
        List<ConnectionInfo>? connections = RecentConnections;
        if (connections is not null && !connections.Contains(ci))
        {
            connections.Add(ci);
        }
    }

    /// <summary>
    /// Replaces the connection info
    /// </summary>
    /// <param name="oldCi">The connection to replace.</param>
    /// <param name="newCi">The connection to replace it with.</param>
    public static void ReplaceConnection(ConnectionInfo oldCi, ConnectionInfo newCi)
    {
        List<ConnectionInfo>? connections = RecentConnections;
        if (connections is not null)
        {
            for (int i = 0; i < connections.Count; i++)
            {
                // Every equal entry is replaced, not only the first. If oldCi is not in the list,
                // nothing changes.
                if (connections[i].Equals(oldCi))
                {
                    connections[i] = newCi;
                }
            }
        }
    }

    /// <summary>
    /// Sets the default connection.
    /// * Adds or replaces the connection to the top of the list.
    /// * Sets the company id to the first in the connection's list. Adds or replaces it at the top of the list. Removes anything beyond number 10
    /// </summary>
    /// <param name="ci">The connection to make the default.</param>
    /// <param name="companyId">The company Id to set as the first. Pass Guid.Empty to not change the company Id.</param>
    public static void SetDefaultConnection(ConnectionInfo ci, Guid companyId)
    {
        // The list is read without a null check so a Reset list can be rebuilt here. If settings
        // held no connections, a new empty list is created and the connection becomes its only
        // entry.
        List<ConnectionInfo> connections = RecentConnections!;
        if (connections == null)
        {
            _connections = new List<ConnectionInfo>();
            connections = _connections!;
        }
        // A stored equal entry's company list is kept, not the one on ci. This keeps the history
        // of an equal connection that has just been passed in again.
        int index = connections.IndexOf(ci);
        var temp = index >= 0 ? connections[index].RecentCompanyIds : ci.RecentCompanyIds;
        if (companyId != Guid.Empty)
        {
            // Removing first keeps each id once. If the id was already third, it moves to the
            // top and the count stays the same.
            temp.Remove(companyId);
            temp.Insert(0, companyId);
            // Only this path trims the list, so a list over 10 from settings stays as it is
            // until a company id is chosen. With 11 ids, the 11th is dropped.
            if (temp.Count > 10)
            {
                temp = temp.GetRange(0, 10);
            }
        }
        ci.RecentCompanyIds = temp;
        // Removing and then inserting below moves an existing connection to the top rather
        // than adding a second copy.
        connections.Remove(ci);
        connections.Insert(0, ci);
    }

    public static bool HasRecentConnections => RecentConnections is not null && RecentConnections.Count > 0;

    public static List<ConnectionInfo>? RecentConnections
    {
        get
        {
            // The list is loaded from settings once and cached. After Reset it is loaded again on
            // the next read.
            if (!_connectionsInitialized)
            {
                // If settings hold no list, the field keeps whatever it had. That is empty at
                // start-up and null after Reset.
                List<CmConnectionInfo>? connections = UI.Properties.Settings.Default.Connections;
                if (connections != null)
                {
                    // Loading adds straight to the list without the duplicate check used by the
                    // public AddConnection. Equal entries in settings all stay.
                    _connections = new();
                    foreach (CmConnectionInfo ci in connections)
                    {
                        AddConnection(ci);
                    }
                }

                _connectionsInitialized = true;
            }
            return _connections;
        }
    }

    private static List<ConnectionInfo>? _connections = new();
    private static bool _connectionsInitialized;

    /// <summary>
    /// This drops unsaved in-memory changes. Call UpdateConnectionsInSettings first if they should
    /// be kept.
    /// </summary>
    public static void Reset()
    {
        _connectionsInitialized = false;
        _connections = null;
    }

    public static IEnumerable<ConnectionInfo>? FilteredRecentConnections
    {
        get
        {
            if (!ShowAllConnections && RecentConnections != null)
            {
                // ToList takes a copy of the filtered entries. Removing from this result does not
                // change the recent list.
                return RecentConnections.Where(x => x.StorageType == StorageType.Database).ToList();
            }
            else
            {
                return RecentConnections;
            }
        }
    }

    public static bool ShowAllConnections => Properties.Settings.Default.ShowAllConnectionOptions;

    /// <summary>Sets the default settings connections
    /// to the current version (in memory) of the recent connections.</summary>
    public static void UpdateConnectionsInSettings()
    {
        // A null in-memory list writes null to settings rather than an empty list.
        List<CmConnectionInfo>? connectionsList = null;
        if (_connections is not null)
        {
            connectionsList = new List<CmConnectionInfo>();
            foreach (ConnectionInfo ci in _connections)
            {
                CmConnectionInfo cmCi = CiToCmCi(ci);
                connectionsList.Add(cmCi);
            }
        }

        // This only changes the in-memory settings object; nothing here writes it to disk.
        UI.Properties.Settings.Default.Connections = connectionsList;
    }

    #region Conversions to/from CmConnectionInfo (settings variant) to ConnectionInfo (used in app)

    public static CmConnectionInfo CiToCmCi(ConnectionInfo ci)
    {
        var cmConnectionInfo = new CmConnectionInfo
        {
            DatabaseDataProviderName = ci.DatabaseDataProviderName,
            DatabaseDataSourceName = ci.DatabaseDataSourceName,
            FullPathInfo1 = DpapiEncrypt(ci.FullPath),
            RecentCompanyIds = ci.SerializableRecentCompanyIds,
            RemoteConnectionKey = DpapiEncrypt(ci.RemoteConnectionKey),
            RemoteConnectionName = ci.RemoteConnectionName,
            StorageType = ci.StorageType,
            Vendor = ci.Vendor
        };
        return cmConnectionInfo;
    }

    private static ConnectionInfo CmCiToCi(CmConnectionInfo cmConnectionInfo)
    {
        var ci = new ConnectionInfo
        {
            DatabaseDataProviderName = cmConnectionInfo.DatabaseDataProviderName,
            DatabaseDataSourceName = cmConnectionInfo.DatabaseDataSourceName,
            FullPath = DecryptFullPath(cmConnectionInfo),
            SerializableRecentCompanyIds = cmConnectionInfo.RecentCompanyIds,
            RemoteConnectionKey = DpapiDecrypt(cmConnectionInfo.RemoteConnectionKey),
            RemoteConnectionName = cmConnectionInfo.RemoteConnectionName,
            StorageType = cmConnectionInfo.StorageType,
            Vendor = cmConnectionInfo.Vendor
        };
        return ci;
    }

    private static void AddConnection(CmConnectionInfo cmCi)
    {
        try
        {
            ConnectionInfo ci = CmCiToCi(cmCi);
            // Each entry is converted on its own, so one entry that cannot be read is logged and
            // skipped and does not stop the rest from loading.
            _connections!.Add(ci);
        }
        catch (Exception ex)
        {
            global::Logging.Logger.Error($"Unable to convert CmConnectionInfo to ConnectionInfo (type={cmCi.StorageType}). Skipping.", ex);
        }
    }

    private static string DecryptFullPath(CmConnectionInfo cmConnectionInfo)
    {
        string fullPath;
        // Settings without the encrypted path field fall back to the plain path info field.
        if (string.IsNullOrWhiteSpace(cmConnectionInfo.FullPathInfo1))
        {
            //This is to be backwards compatible with older settings files.
            fullPath = ConnectionInfo.PathInfoToPath(cmConnectionInfo.FullPathInfo)!;
        }
        else
        {
            fullPath = DpapiDecrypt(cmConnectionInfo.FullPathInfo1);
        }

        return fullPath;
    }

    private static string DpapiDecrypt(string encrypted)
    {
        var enc = new Utilities.DpapiEncryptor();
        // Encrypt and decrypt must use the same entropy and user scope, or values saved earlier
        // cannot be read back.
        byte[] entropy = Settings.SettingsInitializer.EnsureEntropy(enc);
        return enc.Decrypt(encrypted, entropy, Utilities.EncryptionScope.User);
    }

    private static string DpapiEncrypt(string plainText)
    {
        var enc = new Utilities.DpapiEncryptor();
        byte[] entropy = Settings.SettingsInitializer.EnsureEntropy(enc);
        return enc.Encrypt(plainText, entropy, Utilities.EncryptionScope.User);
    } 
    #endregion Conversions to/from CmConnectionInfo (settings variant) to ConnectionInfo (used in app)
}
