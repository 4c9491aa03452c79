/*
 * Describes one storage connection and infers its kind from the path string: http or https URLs
 * become hosted storage, strings containing a semicolon become database connection strings, and
 * anything else is a filesystem path. Assigning FullPath drives this inference. It stores the raw
 * string, routes it through the private Path setter and sets StorageType. For databases it also
 * runs vendor detection, which strips Provider clauses from the kept path. Equality, hashing,
 * ordering and ToString all use one display name built from Path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using System.Text.RegularExpressions;
namespace ContentManager.DataModel
{
    [Serializable]
    public class ConnectionInfo : ICloneable, IComparable
    {
        /// <summary>
        /// Keeps the string as assigned, plus any appended client parameter, while _path holds the
        /// form that vendor detection may have stripped.
        /// </summary>
        private string _fullPath;

        [XmlIgnore]
        public bool IsAppDataStorage => Paths.UserAppDataPath.Equals(Path);

        private Schema _schema = Schema.Unknown;
        [XmlIgnore]
        public Schema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        private List<Guid> _recentCompanyIds = new List<Guid>();
        [XmlIgnore]
        public List<Guid> RecentCompanyIds
        {
            get { return _recentCompanyIds; }
            // Assigning null empties the current list instead of storing null, so the getter never
            // returns null; a non-null list is kept by reference.
            set
            {
                if (value == null)
                {
                    _recentCompanyIds.Clear();
                }
                else
                {
                    _recentCompanyIds = value;
                }
            }
        }

        /// <summary>
        /// XML form of the Guid list, written as strings under the RecentCompanyIds element while
        /// the list property itself is ignored.
        /// </summary>
        [XmlArray("RecentCompanyIds")]
        public string[] SerializableRecentCompanyIds
        {
            get
            {
                var ids = new string[_recentCompanyIds.Count];
                var i = 0;
                foreach (var rc in _recentCompanyIds)
                    ids[i++] = rc.ToString();
                return ids;
            }
            set
            {
                // The list contents are replaced. A null array leaves the list empty, and each
                // string must parse as a Guid or the Guid constructor throws.
                _recentCompanyIds.Clear();
                if (value != null)
                    foreach (string s in value)
                        _recentCompanyIds.Add(new Guid(s));
            }
        }

        private const string PathInfoKey = "PATH_INFO_KEY_PLACEHOLDER";
        private const string HostedConnectionNameParameter = "client";

        public ConnectionInfo()
        {
        }

        public ConnectionInfo(string path)
        {
            FullPath = path ?? throw new ArgumentNullException(nameof(    path));
        }


        /// <summary>
        /// StorageType is set while _path is still empty, so its vendor detection returns at once.
        /// The FullPath setter then sets the type again from the form of path, and
        /// RemoteConnectionName is assigned last, overriding any client name parsed from a URL.
        /// </summary>
        public ConnectionInfo(StorageType st, string path, string remoteConnectionName)
        {
            StorageType = st;
            FullPath = path ?? throw new ArgumentNullException(nameof(path));
            RemoteConnectionName = remoteConnectionName;
        }

        private StorageType _storageType = StorageType.Filesystem;
        public StorageType StorageType
        {
            get { return _storageType; }
            set
            {
                _storageType = value;
                // Detection only acts when the type is Database and _path is non-empty.
                DetectDbVendorFromPath();
            }
        }

        private Vendor _vendor = Vendor.PostgreSql;
        public Vendor Vendor
        {
            get { return _vendor; }
            set { _vendor = value; }
        }

        public int CompareTo(object connectionInfo)
        {
            return Name.CompareTo(((ConnectionInfo)connectionInfo).Name);
        }

        /// <summary>
        /// For database connections, the first Provider segment chooses the Vendor, and every
        /// Provider segment is then removed from _path; a SQLNCLI provider also drops an empty
        /// Server SPN attribute.
        /// </summary>
        private void DetectDbVendorFromPath()
        {
            if (StorageType != StorageType.Database || string.IsNullOrEmpty(_path))
                return;

            var matches = ExtendedPropertiesRegEx.Match(_path);
            if (matches.Groups.Count > 1)
            {
                _path = matches.Groups[1].Value;
            }

            // With no Provider segment the vendor stays MsSql.
            Vendor = Vendor.MsSql;
            if (VendorRegex.IsMatch(_path))
            {
                string vendorStr = VendorRegex.Matches(_path)[0].Value;
                if (vendorStr.Contains("SQLOLEDB"))
                    Vendor = Vendor.MsSql;
                else if (vendorStr.Contains("SQLNCLI"))
                {
                    Vendor = Vendor.MsSql;
                    _path = _path.Replace(@"Server SPN=""""", string.Empty);
                }
                else if (vendorStr.Contains("y"))
                    Vendor = Vendor.MySql;
                else
                    Vendor = Vendor.PostgreSql;
                // Example: in "Provider=SQLOLEDB;Data Source=srv" the pattern matches
                // "Provider=SQLOLEDB;", so removing it leaves "Data Source=srv".
                _path = VendorRegex.Replace(_path, string.Empty);
            }
        }

        private string _path = string.Empty;
        [XmlIgnore]
        public string Path
        {
            get { return _path; }
            // Only FullPath and PathInfo assign this. If no full path is stored yet, the value is
            // copied there; otherwise vendor detection runs on it.
            private set
            {
                _path = value;
                if (String.IsNullOrEmpty(this._fullPath))
                    this._fullPath = value;
                else
                    DetectDbVendorFromPath();
            }
        }

        private static readonly Regex VendorRegex = new Regex(@"Provider[^;]*(;|$)");
        private static readonly Regex ExtendedPropertiesRegEx = new Regex(@"Extended Properties=\""(.*)\""");
        /// <summary>
        /// Group 2 of each pattern captures the catalog or server value up to the next semicolon.
        /// </summary>
        public static Regex CatalogRegex = new Regex(@"(Initial Catalog|Database)=([^;]*)(;|$)");
        public static Regex DataSourceRegex = new Regex(@"(Data Source|Server)=([^;]*)(;|$)");
        /// <summary>
        /// Ignoring case, matches a key from p through d= and its value, such as "Pwd=abc;" or
        /// "Password=abc;", so it can be removed from display text.
        /// </summary>
        private static readonly Regex _sensitiveRegex = new Regex(@"p.*d=([^;]*)(;|$)", RegexOptions.IgnoreCase);

        [XmlIgnore]
        public virtual string FullPath
        {
            get
            {
                // For hosted storage the connection name is appended as a "client" query parameter
                // once, the first time the path is read without a "?" while a name is set.
                if (StorageType == StorageType.Hosted && this._fullPath != null)
                {
                    if (!this._fullPath.Contains(QuerySeparator.ToString()) && RemoteConnectionName != null)
                    {
                        this._fullPath += (this._fullPath.EndsWith("/") ? String.Empty : @"/") 
                                        + QuerySeparator
                                        + HostedConnectionNameParameter
                                        + QueryPairNameValueSeparator
                                        + Uri.EscapeDataString(RemoteConnectionName);
                    }
                }
                // A null _fullPath falls back to _path and caches it.
                return this._fullPath ?? (this._fullPath = _path);
            }
            set
            {
                this._fullPath = value;
                this.Path = value;
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                var lowerTrim = value.ToLowerInvariant().Trim();
                if (lowerTrim.StartsWith(Uri.UriSchemeHttp) || lowerTrim.StartsWith(Uri.UriSchemeHttps))
                {
                    StorageType = StorageType.Hosted;
                    Uri uri;
                    if (Uri.TryCreate(value, UriKind.Absolute, out uri))
                    {
                        var pairs = uri.GetComponents(System.UriComponents.Query, System.UriFormat.UriEscaped)
                                       .Split(QueryPairSeparator);
                        int i = 0;
                        while (string.IsNullOrEmpty(RemoteConnectionName) && i < pairs.Length)
                        {
                            var pair = pairs[i].Split(QueryPairNameValueSeparator);
                            if (pair[0] == HostedConnectionNameParameter && pair.Length > 1)
                            {
                                RemoteConnectionName = Uri.UnescapeDataString(pair[1]);
                            }
                            i++;
                        }
                    }
                }
                else if (lowerTrim.Contains(";"))
                {
                    // Sets SQL Server source and provider names and the latest schema as defaults
                    // for any connection string.
                    StorageType = StorageType.Database;
                    Schema = Schema.Latest;
                    DatabaseDataSourceName = "MicrosoftSqlServer";
                    DatabaseDataProviderName = "System.Data.SqlClient";
                    // Setting StorageType above already ran detection on _path, so the path is
                    // reset to the raw string before detection runs again.
                    _path = value;
                    DetectDbVendorFromPath();
                }
                else
                {
                    StorageType = StorageType.Filesystem;
                }
            }
        }

        /// <summary>
        /// The setter decrypts the value and then goes through FullPath, so the storage type is
        /// inferred again.
        /// </summary>
        public virtual string FullPathInfo
        {
            get { return PathToPathInfo(FullPath); }
            set { FullPath = PathInfoToPath(value); }
        }

        private static readonly char QuerySeparator = '?';
        private static readonly char QueryPairSeparator = '&';
        private static readonly char QueryPairNameValueSeparator = '=';

        public static string PathToPathInfo(string path)
        {
            return CryptDeprecated.Encrypt(path, PathInfoKey);
        }

        public static string PathInfoToPath(string pathInfo)
        {
            return CryptDeprecated.Decrypt(pathInfo, PathInfoKey);
        }

        /// <summary>
        /// Encrypts Path rather than FullPath; its setter only uses the private Path setter, so
        /// StorageType is not re-inferred.
        /// </summary>
        public string PathInfo
        {
            get { return PathToPathInfo(this.Path); }
            set { this.Path = PathInfoToPath(value); }
        }

        public string DatabaseDataSourceName { get; set; }
        public string DatabaseDataProviderName { get; set; }
        public static ConnectionInfo AppDataConnection = new ConnectionInfo(Paths.UserAppDataPath);

        public string RemoteConnectionName { get; set; }

        [XmlIgnore]
        private string Name
        {
            get
            {
                string s = @"Local Database";
                if (!IsAppDataStorage)
                {
                    var path = this.Path;
                    s = path;
                    if (StorageType.Database.Equals(StorageType))
                    {
                        s = DatabaseDisplayConnectionString(path);
                    }
                    else if (StorageType.Hosted.Equals(StorageType) && !string.IsNullOrWhiteSpace(RemoteConnectionName))
                    {
                        s = String.Format("{0} ({1})", s, RemoteConnectionName);
                    }
                }
                return s;
            }
        }

        /// <summary>
        /// Example: "Data Source=srv1;Initial Catalog=Sales" gives "Sales on srv1". Without a Data
        /// Source or Server key the whole path is kept. Password-like pairs are stripped either
        /// way, and null stays null.
        /// </summary>
        public static string DatabaseDisplayConnectionString(string path)
        {
            string s = path;
            if (path != null && DataSourceRegex.IsMatch(path))
            {
                s = DataSourceRegex.Match(path).Groups[2].Value;
                if (CatalogRegex.IsMatch(path))
                {
                    s = CatalogRegex.Match(path).Groups[2]?.ToString() + @" on " + s;
                }
            }

            if (s != null)
                s = _sensitiveRegex.Replace(s, String.Empty);
            return s;
        }

        /// <summary>
        /// Instances whose paths differ only in parts the display name omits compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ConnectionInfo otherInfo = obj as ConnectionInfo;
            return otherInfo != null && this.Name == otherInfo.Name;
        }

        public object Clone()
        {
            // Passes Path rather than FullPath, so the clone starts from the path after vendor
            // detection; the detected vendor and other settings are then copied over.
            var clone = new ConnectionInfo(StorageType, this.Path, RemoteConnectionName)
            {
                Vendor = this.Vendor,
                Schema = this.Schema,
                DatabaseDataSourceName = this.DatabaseDataSourceName,
                DatabaseDataProviderName = this.DatabaseDataProviderName,
                RecentCompanyIds = new List<Guid>(this.RecentCompanyIds)
            };
            // Copying the field keeps the exact full string, including any client parameter.
            clone._fullPath = this._fullPath;
            return clone;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }

        [XmlIgnore]
        public string AuthenticationType { get; set; }

    }
}
