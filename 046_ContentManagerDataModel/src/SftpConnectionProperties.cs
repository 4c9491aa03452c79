/*
 * Describes a remote or local deployment location. It holds a protocol and a path on top of the
 * base's host, port, user and password. It finds the nearest valid settings for a channel by
 * checking the channel first and then its parent locations. It parses a URL into settings and
 * formats settings back as display text or a URL. Validate checks per protocol which of host, user
 * and path are required. Equality covers the base fields plus path and protocol, and Matches
 * compares every field directly.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    [Serializable]
    public class SftpConnectionProperties : ConnectionPropertiesBase
    {
        /// <summary>
        /// Uses the channel's own properties when they are valid. Otherwise it takes the first
        /// valid set found on the parent locations and stops there, or returns null when none is
        /// valid.
        /// </summary>
        public static SftpConnectionProperties FindRemoteConnectionProperties(Channel channel)
        {
            SftpConnectionProperties props = null;

            if (IsValid(channel.SftpConnectionProperties))
            {
                props = channel.SftpConnectionProperties;

            }
            else
            {
                channel.IterateParentLocations((Location loc, out bool keepGoing) =>
                {
                    keepGoing = true;

                    if (IsValid(loc.SftpConnectionProperties))
                    {
                        props = loc.SftpConnectionProperties;
                        keepGoing = false;
                    }
                });
            }

            return props;
        }
        
        public virtual string GetDeploymentLocationName()
        {
            // Lan locations are named by their path and every other protocol by its host.
            return Protocol == Protocol.Lan
                ? Path
                : Hostname;
        }

        public static SftpConnectionProperties FindZalvatroServicesConnectionProperties(Channel channel)
        {
            SftpConnectionProperties props = null;

            if (IsValid(channel.ZalvatroServicesConnectionProperties))
            {
                props = channel.ZalvatroServicesConnectionProperties;
            }
            else
            {
                channel.IterateParentLocations((Location loc, out bool keepGoing) =>
                {
                    keepGoing = true;

                    if (IsValid(loc.ZalvatroServicesConnectionProperties))
                    {
                        props = loc.ZalvatroServicesConnectionProperties;
                        keepGoing = false;
                    }
                });
            }

            return props;
        }
        
        #region Fields
        
        /// <summary>
        /// Unparsable stored protocol strings fall back to Zalvatro as well.
        /// </summary>
        private Protocol _protocol = Protocol.Zalvatro;
        private string _path = string.Empty;
        
        #endregion Fields

        //--------------------------------------------------

        #region Properties

        [ExternalProperty("property_protocol")]
        [XmlIgnore]
        public virtual Protocol Protocol
        {
            get => _protocol;
            set => _protocol = value;
        }

        [JsonIgnore]
        [XmlElement("Protocol")]
        public virtual string SerializableProtocol
        {
            get => Protocol.ToString();
            set
            {
                // Maps the stored text "SFTP", exact case only, to the enum name before it is
                // converted.
                if (value == @"SFTP")
                {
                    value = Protocol.Sftp.ToString();
                }

                Protocol = EnumUtils.Convert(this, value, Protocol.Zalvatro);
            }
        }

        [ExternalProperty("property_directory")]
        public virtual string Path
        {
            get => _path;
            set => _path = value;
        }

        #endregion Properties

        //--------------------------------------------------

        #region Methods


        public static string ProtocolScheme(Protocol p)
        {
            // Any value not listed here throws, and this also applies in TryParseScheme and
            // ToString.
            switch (p)
            {
                case Protocol.Ftp:
                    return "ftp";
                case Protocol.Sftp:
                    return "sftp";
                case Protocol.Lan:
                    return "file";
                case Protocol.Http:
                    return "http";
                case Protocol.Https:
                    return "https";
                case Protocol.Zalvatro:
                    return "ZALVATRO";
                case Protocol.ZalvatroDrive:
                    return "ZALVATRO Drive";
                case Protocol.ZalvatroCloud:
                    return "ZALVATRO Cloud";
                default:
                    throw new ArgumentException("Unknown protocol: " + p, nameof(p));
            }
        }

        public static bool TryParseScheme(string scheme, out Protocol result)
        {
            // Returns the first protocol whose scheme text matches ignoring case. On failure the
            // out value is Ftp.
            foreach (Protocol p in Enum.GetValues(typeof(Protocol)))
            {
                if (string.Equals(ProtocolScheme(p), scheme, StringComparison.OrdinalIgnoreCase))
                {
                    result = p;
                    return true;
                }
            }

            result = Protocol.Ftp;
            return false;
        }

        public override string ToString()
        {
            string addr;
            switch (Protocol)
            {
                case Protocol.Zalvatro:
                    // Zalvatro is shown as "user@ZALVATRO:host" and never includes the port or the
                    // path.
                    addr = !string.IsNullOrEmpty(Username) ? Username + "@" : string.Empty;
                    addr += ProtocolScheme(Protocol);
                    if (!string.IsNullOrEmpty(Hostname))
                    {
                        addr += ":" + Hostname;
                    }
                    break;
                
                case Protocol.Lan:
                    addr = string.IsNullOrEmpty(Username) ? string.Empty : Username + "@";
                    addr += Path;
                    break;
                
                case Protocol.ZalvatroCloud:
                    addr = "ZALVATRO Cloud" + ": " + Hostname;
                    break;
                
                case Protocol.ZalvatroDrive:
                    addr = "ZALVATRO Drive" + ": " + Hostname;
                    break;
                
                default:
                    addr = !string.IsNullOrEmpty(Username) ? Username + "@" : string.Empty;
                    addr += ProtocolScheme(Protocol)
                            + Uri.SchemeDelimiter
                            + Hostname
                            + ":"
                            + Port
                            + "/" + Path;
                    break;
            }

            return addr;
        }

        public virtual string ToUrlString()
        {
            string scheme = ProtocolScheme(Protocol) + Uri.SchemeDelimiter;
            string host = Hostname;
            if (host.StartsWith(scheme))
            {
                host = host.Substring(scheme.Length);
            }
            if (host.EndsWith("/"))
            {
                host = host.Substring(0, host.Length - 1);
            }
            string path = Path;
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            return scheme + host + ":" + Port + "/" + path;
        }

        /// <summary>
        /// Reports which of the three checked fields passed, so a caller can point at the field
        /// that failed.
        /// </summary>
        public class Validity
        {
            public readonly bool IsHostnameValid;
            public readonly bool IsUsernameValid;
            public readonly bool IsPathValid;

            public Validity(bool isHostnameValid, bool isUsernameValid, bool isPathValid)
            {
                IsHostnameValid = isHostnameValid;
                IsUsernameValid = isUsernameValid;
                IsPathValid = isPathValid;
            }

            public bool IsValid => IsHostnameValid && IsUsernameValid && IsPathValid;
        }

        /// <summary>
        /// Succeeds only for an absolute URL whose scheme matches a protocol scheme. Uri schemes
        /// cannot contain spaces, so the Drive and Cloud schemes never match here.
        /// </summary>
        public static bool TryParse(string url, out SftpConnectionProperties result)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                result = null;
                return false;
            }

            result = new SftpConnectionProperties();

            if (!TryParseScheme(uri.Scheme, out Protocol p))
            {
                result = null;
                return false;
            }

            if (!string.IsNullOrEmpty(uri.UserInfo))
            {
                // Splits at the last colon, so the user info "a:b:c" gives username "a:b" and
                // password "c". Both parts are unescaped.
                int i = uri.UserInfo.LastIndexOf(":");
                if (i >= 0)
                {
                    result.Password = Uri.UnescapeDataString(uri.UserInfo.Substring(i + 1));
                }
                result.Username = Uri.UnescapeDataString(uri.UserInfo.Substring(0, (i >= 0) ? i : uri.UserInfo.Length));
            }

            result.Protocol = p;
            if (result.Protocol == Protocol.Lan)
            {
                int i = string.IsNullOrEmpty(uri.UserInfo) ? -1 : url.IndexOf("@");
                result.Path = (i < 0) ? url : url.Substring(i + 1);
            }
            else if (result.Protocol == Protocol.Ftp)
            {
                result.Protocol = Protocol.Ftp;
                // FTP and SFTP take the URL host and unescaped path, and the URL port or 21 and 22.
                result.Hostname = uri.Host;
                result.Path = Uri.UnescapeDataString(uri.AbsolutePath);
                result.Port = (uri.Port >= 0) ? uri.Port : 21;
            }
            else if (result.Protocol == Protocol.Sftp)
            {
                result.Protocol = Protocol.Sftp;
                result.Hostname = uri.Host;
                result.Path = Uri.UnescapeDataString(uri.AbsolutePath);
                result.Port = (uri.Port >= 0) ? uri.Port : 22;
            }
            else
            {
                result.Hostname = uri.Host;
                // Here the path keeps its query and is not unescaped. The port is copied only when
                // the Uri reports one, and otherwise it stays at its current value.
                result.Path = uri.PathAndQuery;
                if (uri.Port >= 0)
                {
                    result.Port = uri.Port;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            var that = obj as SftpConnectionProperties;
            // Base equality plus Path and Protocol. GetHashCode combines the same parts.
            return that != null
                && (ReferenceEquals(this, that)
                    || (base.Equals(that)
                        && Path == that.Path
                        && Protocol == that.Protocol));
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(base.GetHashCode(), Protocol, Path);
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                // Runs after base.Assign, and source must be an SftpConnectionProperties or the
                // cast throws.
                SftpConnectionProperties that = (SftpConnectionProperties)source;
                Path = that.Path;
                Protocol = that.Protocol;
            }
        }

        public virtual bool Matches(SftpConnectionProperties that)
        {
            // Compares each field on its own, the password included, without relying on the base
            // Equals.
            return that != null
                   && Hostname == that.Hostname
                   && Password == that.Password
                   && Path == that.Path
                   && Port == that.Port
                   && Protocol == that.Protocol
                   && Username == that.Username;
        }

        public static void GetDomainAndUser(string fullUsername, out string domain, out string user)
        {
            if (string.IsNullOrEmpty(fullUsername))
            {
                domain = string.Empty;
                user = string.Empty;
                return;
            }

            // Splits only at the first backslash, so "dom\a\b" gives domain "dom" and user "a\b".
            // Text without a backslash is taken as the user with an empty domain. Both parts are
            // trimmed.
            string[] parts = fullUsername.Split(new []{'\\'}, 2);
            if (parts.Length == 2)
            {
                domain = parts[0].Trim();
                user = parts[1].Trim();
            }
            else if (parts.Length == 1)
            {
                domain = string.Empty;
                user = parts[0].Trim();
            }
            else
            {
                domain = string.Empty;
                user = string.Empty;
            }
        }

        public virtual void GetDomainAndUser(out string domain, out string user)
        {
            GetDomainAndUser(Username, out domain, out user);
        }

        public static bool IsValid(SftpConnectionProperties props)
        {
            return props != null && IsValid(props.Protocol, props.Username, props.Hostname, props.Path);
        }

        public static bool IsValid(Protocol protocol, string username, string hostname, string path)
        {
            return Validate(protocol, username, hostname, path).IsValid;
        }

        public static Validity Validate(Protocol protocol, string username, string hostname, string path)
        {
            bool hostnameValid = true;
            bool usernameValid = true;
            bool pathValid = true;

            // A host is required for Ftp, Sftp, Zalvatro, Http and Https.
            if (protocol == Protocol.Ftp || protocol == Protocol.Sftp || protocol == Protocol.Zalvatro || protocol == Protocol.Http || protocol == Protocol.Https)
            {
                if (string.IsNullOrEmpty(hostname))
                {
                    hostnameValid = false;
                }
            }

            // A username is required only for Ftp and Sftp.
            if (protocol == Protocol.Ftp || protocol == Protocol.Sftp)
            {
                if (string.IsNullOrEmpty(username))
                {
                    usernameValid = false;
                }
            }

            // Lan needs a path that is not only whitespace. Protocols not named in these checks
            // pass all three.
            if (protocol == Protocol.Lan)
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    pathValid = false;
                }
            }

            return new Validity(hostnameValid, usernameValid, pathValid);
        }

        #endregion Methods
    }
}
