/*
 * Describes one storage connection (a local folder, a database connection string or a hosted
 * HTTP(S) URL) and keeps it XML-serializable. Assigning FullPath drives the rest. It stores the
 * raw text, copies it to Path, infers StorageType from the text's form, reads a client name from a
 * hosted URL's query, and for databases picks a vendor from a Provider segment that is then
 * stripped from Path. The connection string, display name, equality and encrypted PathInfo forms
 * are all derived from that state. Clone rebuilds an instance through the same constructor path.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ZALVATRO.CmCpWebShared;

[Serializable]
public class ConnectionInfo : ICloneable, IComparable
{
    private static readonly char QuerySeparator = '?';
    private static readonly char QueryPairSeparator = '&';
    private static readonly char QueryPairNameValueSeparator = '=';

    private static readonly Regex _vendorRegex = new("Provider[^;]*(;|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private static readonly Regex _catalogRegex = new(@"(Initial Catalog|Database)\s*=\s*([^;]*)(;|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private static readonly Regex _dataSourceRegex = new(@"(Data Source|Server)\s*=\s*([^;]*)(;|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// Matches any key that starts with "pa" and ends with "rd" before the equals sign, through its
    /// value. It is used to strip password-like pairs from display text.
    /// </summary>
    private static readonly Regex _sensitiveRegex = new(@"pa.*rd\s*=[^;]*(;|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// If either key is present, ConnectionString leaves a SQL Server connection string unchanged.
    /// </summary>
    private static readonly Regex _encryptRegex = new(@"(Encrypt|Trust\s*Server\s*Certificate)\s*=[^;]*(;|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private string _fullPath;
    private string _path = string.Empty;
    /// <summary>
    /// Static fields initialize in textual order, so the separators and regexes above already exist
    /// when this constructor runs the FullPath setter.
    /// </summary>
    public static readonly ConnectionInfo AppDataConnection = new(Paths.UserAppDataPath);

    [XmlIgnore]
    public bool IsAppDataStorage => Paths.UserAppDataPath.Equals(Path);

    #region Constructors and operators
    public ConnectionInfo()
    {
    }

    public ConnectionInfo(string path)
    {
        FullPath = path ?? throw new ArgumentNullException("path");
    }

    /// <summary>
    /// StorageType is set first, but the FullPath setter sets it again from the path's form in
    /// every branch. RemoteConnectionName is assigned last, replacing any name the setter read from
    /// a URL query.
    /// </summary>
    public ConnectionInfo(StorageType st, string path, string remoteConnectionName)
    {
        StorageType = st;
        FullPath = path ?? throw new ArgumentNullException("path");
        RemoteConnectionName = remoteConnectionName;
    }
    #endregion

    #region IComparable Members

    /// <summary>
    /// Orders by display Name; an argument that is not a ConnectionInfo throws
    /// InvalidCastException.
    /// </summary>
    public int CompareTo(object connectionInfo) => Name.CompareTo(((ConnectionInfo)connectionInfo).Name);

    #endregion

    private List<Guid> _recentCompanyIds = new();

    [XmlIgnore]
    public List<Guid> RecentCompanyIds
    {
        get => _recentCompanyIds;
        set
        {
            // Null clears the existing list instead of storing null, so the getter never returns
            // null.
            if (value == null) _recentCompanyIds.Clear();
            else _recentCompanyIds = value;
        }
    }

    /// <summary>
    /// XML form of the id list: each Guid is written with ToString, and each string is read back
    /// with the Guid constructor, which throws on malformed text. A null array leaves the list
    /// empty.
    /// </summary>
    [XmlArray("RecentCompanyIds")]
    public string[] SerializableRecentCompanyIds
    {
        get
        {
            var strings = new String[_recentCompanyIds.Count];
            var i = 0;
            foreach (var guid in _recentCompanyIds)
                strings[i++] = guid.ToString();
            return strings;
        }
        set
        {
            _recentCompanyIds.Clear();
            if (value != null)
                foreach (var str in value)
                    _recentCompanyIds.Add(new Guid(str));
        }
    }

    private StorageType _storageType = StorageType.Filesystem;

    public StorageType StorageType
    {
        get => _storageType;
        set
        {
            _storageType = value;
            // Re-running detection here lets the vendor update when the type becomes Database
            // after the path is already set.
            DetectDbVendorFromPath();
        }
    }

    /// <summary>
    /// Stays PostgreSql unless detection runs for a non-empty database path.
    /// </summary>
    private Vendor _vendor = Vendor.PostgreSql;

    public Vendor Vendor
    {
        get => _vendor;
        set => _vendor = value;
    }

    /// <summary>
    /// A non-empty database path defaults to MsSql unless a Provider segment is found in the full
    /// path.
    /// </summary>
    private void DetectDbVendorFromPath()
    {
        if (StorageType != StorageType.Database || string.IsNullOrEmpty(_path))
            return;

        Vendor = Vendor.MsSql;
        if (_vendorRegex.IsMatch(_fullPath))
        {
            // Example: "Provider=MySql;Server=s" has first match "Provider=MySql;", whose value
            // contains a lowercase y, so the vendor is MySql and Path becomes "Server=s".
            // "Provider=PostgreSql;" has no y and gives PostgreSql. Only the first match is
            // inspected, but every Provider segment is removed.
            if (_vendorRegex.Matches(_fullPath)[0].Value.Contains('y'))
                Vendor = Vendor.MySql;
            else
                Vendor = Vendor.PostgreSql;
            _path = _vendorRegex.Replace(_fullPath, string.Empty);
        }
    }

    [XmlIgnore]
    public string Path
    {
        get => _path;
        private set
        {
            _path = value;
            // The first assignment seeds _fullPath when none exists. Later ones re-run vendor
            // detection, which reads _fullPath rather than the new value.
            if (string.IsNullOrEmpty(_fullPath))
                _fullPath = value;
            else
                DetectDbVendorFromPath();
        }
    }

    [XmlIgnore]
    public string ConnectionString
    {
        get
        {
            var connectionString = Path;
            // Example: a SQL Server string "Server=s;Database=d" with neither Encrypt nor
            // TrustServerCertificate goes through the builder, which appends Encrypt=False.
            if (StorageType == StorageType.Database && Vendor == Vendor.MsSql && !_encryptRegex.IsMatch(connectionString))
            {
                var bld = new DbConnectionStringBuilder()
                {
                    ConnectionString = connectionString,
                    ["Encrypt"] = "False"
                };

                connectionString = bld.ConnectionString;
            }
            return connectionString;
        }
    }

    [XmlIgnore]
    public virtual string FullPath
    {
        get
        {
            // Appends "?client=<name>" once to hosted URLs without a query; this getter therefore
            // changes state. Nothing is appended while RemoteConnectionName is null.
            if (StorageType == StorageType.Hosted && _fullPath != null && RemoteConnectionName != null && !_fullPath.Contains(QuerySeparator))
                _fullPath = $"{_fullPath}{(_fullPath.EndsWith('/') ? string.Empty : "/")}{QuerySeparator}{HostedConnectionNameParameter}{QueryPairNameValueSeparator}{Uri.EscapeDataString(RemoteConnectionName)}";
            // For a default-constructed instance this stores and returns the empty Path.
            return _fullPath ??= _path;
        }
        set
        {
            // _fullPath is assigned before Path, so the Path setter takes its detection branch
            // instead of seeding _fullPath.
            _fullPath = value;
            Path = value;

            ArgumentNullException.ThrowIfNull(value, nameof(value));
            // This lower-cased, trimmed copy only classifies the path; both stored fields keep the
            // original text.
            var p = value.ToLowerInvariant().Trim();
            // Change StorageType based on prefix or connection string format
            if (p.StartsWith(Uri.UriSchemeHttp) || p.StartsWith(Uri.UriSchemeHttps))
            {
                // Setting Hosted runs detection, which returns at once for non-database types.
                StorageType = StorageType.Hosted;
                // Extract RemoteConnectionName from URI
                if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
                {
                    var queryParts = uri.GetComponents(UriComponents.Query, UriFormat.UriEscaped).Split(QueryPairSeparator);
                    // The loop stops at the first name found, and it never replaces a name that
                    // was already set.
                    for (var i = 0; i < queryParts.Length && string.IsNullOrEmpty(RemoteConnectionName); i++)
                    {
                        var nameValue = queryParts[i].Split(QueryPairNameValueSeparator);
                        if (nameValue[0] == HostedConnectionNameParameter && nameValue.Length > 1)
                            RemoteConnectionName = Uri.UnescapeDataString(nameValue[1]);
                    }
                }
            }
            else if (p.Contains(';'))
            {
                // Any semicolon marks a connection string. The provider names are set to SQL
                // Server values whatever vendor the Provider segment selects.
                StorageType = StorageType.Database;
                DatabaseDataSourceName = "MicrosoftSqlServer";
                DatabaseDataProviderName = "System.Data.SqlClient";
            }
            else
            {
                StorageType = StorageType.Filesystem;
            }
        }
    }

    public virtual string FullPathInfo
    {
        // This encrypts FullPath, which can hold a hosted query or a Provider segment. PathInfo
        // instead encrypts the stripped Path.
        get => PathToPathInfo(FullPath);
        set => FullPath = PathInfoToPath(value);
    }

    public string TenantId { get; set; }

    private const string LegacyKey = "LEGACY_KEY_PLACEHOLDER";
    private const string EnryptionVersionOnePrefix = "pop01#";
    private const string LabelText = "ENCRYPTION_KEY_PLACEHOLDER";
    private const string HostedConnectionNameParameter = "client";

    public static string PathToPathInfo(string path)
    {
        // Encrypt the path and add prefix to indicate encryption version
        return string.Concat(EnryptionVersionOnePrefix, CryptNew.Encrypt(path, LabelText));
    }

    public static string PathToPathInfoLegacy(string path)
    {
        return CryptDeprecated.Encrypt(path, ConnectionInfo.LegacyKey);
    }

    public static string PathInfoToPath(string pathInfo)
    {
        // Prefixed text is decrypted by the new scheme after the prefix is cut off. Anything else,
        // such as output of PathToPathInfoLegacy, goes to the deprecated scheme.
        if (pathInfo.StartsWith(EnryptionVersionOnePrefix))
            return CryptNew.Decrypt(pathInfo[EnryptionVersionOnePrefix.Length..], LabelText);
        else
            // Path info without version prefix uses the old, deprecated crypt
            return CryptDeprecated.Decrypt(pathInfo, LegacyKey);
    }

    public string PathInfo
    {
        get => PathToPathInfo(Path);
        // This sets only Path; StorageType is not inferred again, and vendor detection uses the
        // current type.
        set => Path = PathInfoToPath(value);
    }

    /// <summary>
    /// Friendly Name of the DB provider
    /// This is usually set along with the ADO.Net provider id
    /// </summary>
    public string DatabaseDataSourceName { get; set; }

    /// <summary>
    /// .Net friendly identifier of the Database Provider type
    /// </summary>
    public string DatabaseDataProviderName { get; set; }

    public string RemoteConnectionName { get; set; }  // Serialized

    [XmlIgnore]
    public string RemoteConnectionKey { get; set; }

    [XmlIgnore]
    private string Name
    {
        get
        {
            // App-data storage shows a fixed label. A database shows its sanitized display string,
            // and a hosted URL with a client name shows "url (name)".
            string displayString = "Local Database";
            if (!IsAppDataStorage)
            {
                var path = Path;
                displayString = path;
                if (StorageType.Database.Equals(StorageType))
                {
                    displayString = DatabaseDisplayConnectionString(path);
                }
                else if (StorageType.Hosted.Equals(StorageType) && !string.IsNullOrWhiteSpace(RemoteConnectionName))
                {
                    displayString = $"{displayString} ({RemoteConnectionName})";
                }
            }
            return displayString;
        }
    }

    public static string DatabaseDisplayConnectionString(string path)
    {
        string displayString = path;
        // Example: "Server=s1;Database=d1;Password=x" gives "d1 on s1". With no Data Source or
        // Server key, the whole path is kept minus password pairs, so "Host=h;Password=x" gives
        // "Host=h;".
        if (path != null && _dataSourceRegex.IsMatch(path))
        {
            displayString = _dataSourceRegex.Match(path).Groups[2].Value;
            if (_catalogRegex.IsMatch(path))
                displayString = _catalogRegex.Match(path).Groups[2] + " on " + displayString;
        }
        return displayString != null ? _sensitiveRegex.Replace(displayString, string.Empty) : displayString;
    }

    #region Base Object Overrides
    public override bool Equals(object obj)
    {
        if (this == obj)
            return true;
        var equals = false;
        // Types must match exactly, so a subclass instance never equals a base instance.
        if (obj is ConnectionInfo info && info.GetType() == GetType())
        {
            if (IsAppDataStorage)
            {
                equals = info.IsAppDataStorage;
            }
            else if (StorageType == info.StorageType)
            {
                if (StorageType.Database.Equals(StorageType))
                    equals = DatabaseDisplayConnectionString(Path) == DatabaseDisplayConnectionString(info.Path);
                else if (StorageType.Hosted.Equals(StorageType))
                    equals = Path == info.Path && RemoteConnectionName == info.RemoteConnectionName && RemoteConnectionKey == info.RemoteConnectionKey;
                else
                    equals = Path == info.Path;
            }
        }
        return equals;
    }

    #endregion

    /// <summary>
    /// RemoteConnectionKey is copied separately because the constructor does not take it. The path
    /// is parsed again, so storage type and vendor are derived afresh.
    /// </summary>
    public object Clone() => new ConnectionInfo(StorageType, Path, RemoteConnectionName) { RemoteConnectionKey = RemoteConnectionKey };

    #region Object Overrides

    public override int GetHashCode()
        => HashHelper.GetHashCode(IsAppDataStorage, StorageType, Path, RemoteConnectionKey, RemoteConnectionName);

    public override string ToString() => Name;
    #endregion

    [XmlIgnore]
    public string AuthenticationType { get; set; }
}
