/*
 * Models a request location as a path plus a query dictionary, method, credentials, SQL connection
 * data, headers and deployment and caching settings, and converts between URL text and those
 * parts. Assigning Path to an absolute non-file URI strips its query into Query through
 * ParseQueryString. ToString rebuilds the full URL through PathAndQueryString and QueryParams,
 * putting the query back ahead of any fragment. Password, ConnectionString and CommandText are
 * stored encrypted behind a marker prefix: the clear-text properties decrypt on read, and the
 * Serializable and Encrypted members expose the stored form, so copying stored values never
 * encrypts twice. Matches and Equals compare Sql requests by connection string and command text,
 * and all other requests by path, query, headers, credentials and upload data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;
using static Logging;


namespace ContentManager.DataModel
{
	/// <summary>
	/// XML serialization reaches the properties marked XmlIgnore through companion members such as
	/// SerializableMethod, SerializedNameValuePairs and SerializableHeaders.
	/// </summary>
	[Serializable]
	public class DynamicUrl : BaseLevel
	{
		#region Fields

		/// <summary>
		/// These separators are used both when an incoming query is split in ParseQueryString and
		/// SplitNameValue and when it is rebuilt in QueryParams and PathAndQueryString.
		/// </summary>
		public static readonly char QuerySeparator = '?';
		public static readonly char QueryPairSeparator = '&';
		public static readonly char NameValueSeparator = '=';

		public static readonly string UriSchemeFtp = "ftp";
		public static readonly string UriSchemeSftp = "sftp";
		public static readonly string UriSchemeContent = "content";
		public static readonly string UriSchemeContentUrl = "contenturl";
		public static readonly string UriSchemeResource = "res";

		public static readonly string ContentPrefix = UriSchemeContent + Uri.SchemeDelimiter;
		public static readonly string ContentVariable = ContentPrefix + "_variable/";
		public static readonly string ContentUrlPrefix = UriSchemeContentUrl + Uri.SchemeDelimiter;

		/// <summary>
		/// e.g. res://19002
		/// </summary>
		public static readonly string ResourcePrefix = UriSchemeResource + Uri.SchemeDelimiter;

        /// <summary>
        /// Method drives much of the behavior. Only Get appends the query in ToString and can count
        /// as a file in IsFile, and Sql switches Matches, hashing and IsNullOrEmpty over to the
        /// connection string and command text.
        /// </summary>
        public enum RequestMethod
		{
			Get, Post, WebDAV, Sql, Udp, Put
		};

		/// <summary>
		/// Indicates how the path URI should be formatted and/or escaped.
		/// </summary>
		/// <remarks>UnEscaped by default for backwards-compatibility.</remarks>
		[XmlIgnore]
		public virtual UriFormat PathUriFormat { get; set; } = UriFormat.Unescaped;

		private string _domain = String.Empty;
		private string _path = String.Empty;
		private string _uploadData;
		private bool _useUploadData;
		private RequestMethod _method;
		private bool _cacheData = true;
		/// <summary>
		/// Keyed by name with the default ordinal comparer. The field is readonly, so the same
		/// dictionary instance lasts for the object's lifetime and setters change its contents.
		/// </summary>
		private readonly IDictionary<string, DynamicUrlValue> _query = new Dictionary<string, DynamicUrlValue>();
		private string _username = String.Empty;
		private string _password = String.Empty;
		private string _connectionString = String.Empty;
		private string _commandText = String.Empty;
		/// <summary>
		/// Marker at the start of a stored encrypted value. EncryptedValue skips values that
		/// already carry it, DecryptValue strips it before decrypting, and IsEncrypted tests for
		/// it.
		/// </summary>
		private const string ENCRYPTED_FIELD_PREFIX = "FW\u007F";
		/// <summary>
		/// Passed as the key argument to both CryptNew.Encrypt and CryptNew.Decrypt.
		/// </summary>
		private const string _developers = "ENCRYPTION_KEY_PLACEHOLDER";
		/// <summary>
		/// The parameterless and path constructors keep this default;
		/// DynamicUrl(DeploymentBehavior) overrides it and leaves Path empty.
		/// </summary>
		private DeploymentBehavior _deploymentBehavior = DeploymentBehavior.CopySource;
		private string _deploymentBehaviorVariableName;
		private bool _downloadImmediately;
		/// <summary>
		/// Keyed with Event.Comparer; SerializableHeaders and DbSerializableHeaders refill this
		/// same instance rather than replacing it.
		/// </summary>
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(Event.Comparer);


		#endregion

		#region Construction

		/// <summary>
		/// Goes through the Path setter, so an absolute URL passed here is split into path and
		/// Query at construction.
		/// </summary>
		public DynamicUrl(string path)
		{
			this.Path = path;
		}

		public DynamicUrl() : this(string.Empty) { }

		public DynamicUrl(DeploymentBehavior behavior)
		{
			_deploymentBehavior = behavior;
		}

		/// <summary>
		/// Keeps the base behavior but leaves Name out of XML serialization for this type.
		/// </summary>
		[XmlIgnore]
		public override string Name
		{
			get => base.Name;
			set => base.Name = value;
		}

		#endregion

		#region Query String Handling

		[ExternalProperty("property_cacheData")]
		public virtual bool CacheData
		{
			get => _cacheData;
			set => _cacheData = value;
		}

		[ExternalProperty("property_path")]
		public virtual string Path
		{
			get => _path;
			set
			{
				// Null is ignored and keeps the current path; any other value is trimmed first.
				if (value != null)
				{
					value = value.Trim();
					string trimmedPath;

					Uri uri;
					if (Uri.TryCreate(value, UriKind.Absolute, out uri))
					{
						// File URIs, and text that does not parse as an absolute URI, are stored
						// exactly as trimmed and leave Query untouched.
						if (uri.IsFile) trimmedPath = value;
						else
						{
							trimmedPath = DeterminePathAndEscaping(uri);

							// The query is read still escaped so that ParseQueryString can split
							// on '&' and '=' before it unescapes each piece. A URL with no query
							// leaves the existing Query entries in place, because ParseQueryString
							// does nothing on an empty string.
							string queryString = uri.GetComponents(UriComponents.Query, UriFormat.UriEscaped);
							ParseQueryString(uri.Scheme, queryString);
						}
					}
					else trimmedPath = value;

					_path = trimmedPath;
				}
			}
		}

		private string DeterminePathAndEscaping(Uri uri)
		{
			var pathUriFormat = UriFormat.Unescaped;
			var pathOriginal = uri.GetComponents(UriComponents.Scheme |
												 UriComponents.UserInfo |
												 UriComponents.Host |
												 UriComponents.Port |
												 UriComponents.Path |
												 UriComponents.Fragment,
												 UriFormat.Unescaped);
			var trimmedPath = pathOriginal;
			if (uri.AbsolutePath.Contains('%'))
			{
				var pathSafe = uri.GetComponents(UriComponents.Scheme |
												 UriComponents.UserInfo |
												 UriComponents.Host |
												 UriComponents.Port |
												 UriComponents.Path |
												 UriComponents.Fragment,
												 UriFormat.SafeUnescaped);
				if (pathSafe != pathOriginal && 
					pathOriginal.Contains(QuerySeparator)) 
				{
					pathUriFormat = UriFormat.SafeUnescaped;
					trimmedPath = pathSafe;
				}
			}
			PathUriFormat = pathUriFormat;
			return trimmedPath;
		}

		/// <summary>
		/// Replaces Query with the pairs in qs and returns false when any pair was rejected; a null
		/// or empty qs changes nothing and returns true.
		/// </summary>
		private bool ParseQueryString(string scheme, string qs)
		{
			var parsingSuccessful = true;
			if (!string.IsNullOrEmpty(qs))
			{
				var querycollection = this.Query;
				querycollection.Clear();

				// Example: "a=1&b=x%20y&c" yields a="1", b="x y" and c="".
				var parameterStrings = qs.Split(QueryPairSeparator);
				this.MarkChanged("Query");

				foreach (var parameterString in parameterStrings)
				{
					string[] parameterNameValue = SplitNameValue(parameterString);
					if (parameterNameValue.Length == 1 || parameterNameValue.Length == 2)
					{
						var paramName = Uri.UnescapeDataString(parameterNameValue[0]);
						var paramValue = parameterNameValue.Length < 2 ? string.Empty : Uri.UnescapeDataString(parameterNameValue[1]);
						// The first definition of a name wins; each later duplicate is logged and
						// skipped, and the result becomes false.
						if (!querycollection.ContainsKey(paramName))
						{
							// A value that unescapes to an absolute URL is kept in its escaped
							// form, so "u=http%3A%2F%2Fh%2F" stores "http%3A%2F%2Fh%2F".
							// QueryParams then sees that it unescapes to a URL and writes it back
							// unchanged, so the value round-trips without being escaped twice.
							if (System.Uri.IsWellFormedUriString(paramValue, UriKind.Absolute)) // Do not urlencode this
								querycollection[paramName] = new DynamicUrlLiteral(parameterNameValue[1]);
							else
								querycollection[paramName] = new DynamicUrlLiteral(paramValue);
						}
						else
						{
							parsingSuccessful = false;
							Logger.Warn("Query string \"" + qs + "\" is invalid. Parameter \"" + paramName + "\" is already defined in query string. Ignoring subsequent definitions, including \"" + parameterString + "\".");
						}
					}
					else
					{
						parsingSuccessful = false;
						Logger.Warn("Query string \"" + qs + "\" is invalid, the part \"" + parameterString + "\" in particular.");
					}
				}
			}
			return parsingSuccessful;
		}

		/// <summary>
		/// Splits at the first '=' only: "a=b=c" gives ["a", "b=c"], "a" gives ["a"], and "" gives
		/// [""].
		/// </summary>
		public static string[] SplitNameValue(string s)
		{
			return s.Split(NameValueSeparator, 2); //  BEWARE AND BE AWARE:  "2" actually refers to a count "AT MOST 2"
		}

		/// <summary>
		/// The setter passes the new dictionary to ProcessDictionaryChange together with the
		/// existing instance, since _query itself cannot be replaced.
		/// </summary>
		[ExternalProperty("property_queryParameters")]
		[XmlIgnore]
		public virtual IDictionary<string, DynamicUrlValue> Query
		{
			get => _query;
            set
            {
                this.ProcessDictionaryChange(_query, value);
            }
		}

		#endregion

		#region Serialization helper properties

		/// <summary>
		/// XML form of Query. The getter builds a fresh array in dictionary enumeration order on
		/// each call. The setter clears Query and refills it, so null leaves it empty and a
		/// repeated name keeps its last value.
		/// </summary>
		[XmlArray("Query")]
		public virtual DynamicUrlNameValuePair[] SerializedNameValuePairs
		{
			get
			{
				var querycollection = this.Query;
				DynamicUrlNameValuePair[] nameValues = new DynamicUrlNameValuePair[querycollection.Count];
				var i = 0;
				foreach (var param in querycollection.Keys)
				{
					var nameValue = new DynamicUrlNameValuePair(param, querycollection[param]);
					nameValues[i] = nameValue;
					i++;
				}
				return nameValues;
			}
			set
			{
				var querycollection = this.Query;
				querycollection.Clear();
				if (value != null)
				{
					foreach (DynamicUrlNameValuePair nameValue in value)
						querycollection[nameValue.Name] = nameValue.Value;
				}
			}
		}

		#endregion

		#region MULTIPART REQUESTS

		/// <summary>
		/// This text is compared in MatchesUploadData only while UseUploadData is true.
		/// </summary>
		[ExternalProperty("property_uploadData", IgnoreNull = true)]
		public virtual string UploadData
		{
			get => _uploadData;
			set => _uploadData = value;
		}

		[ExternalProperty("property_useUploadData")]
		public virtual bool UseUploadData
		{
			get => _useUploadData;
			set => _useUploadData = value;
		}

		#endregion

		/// <summary>
		/// String form of Method for XML. The setter writes the field directly and passes Get to
		/// EnumUtils.Convert as the fallback value.
		/// </summary>
		[XmlElement("Method")]
		public virtual string SerializableMethod
		{
			get => Method.ToString();
			set
			{
				this._method = Util.EnumUtils.Convert(this, value, RequestMethod.Get);
			}
		}

		[ExternalProperty("property_method")]
		[XmlIgnore]
		public virtual RequestMethod Method
		{
			get => _method;
			set => _method = value;
		}

		#region Authentication

		[ExternalProperty("property_userName")]
		public virtual string Username
		{
			get => _username;
			set => _username = value;
		}

		/// <summary>
		/// Holds the stored, encrypted form, which is what XML serialization writes. The setter
		/// encrypts clear text but keeps values that already start with the marker, so copying one
		/// instance's Password to another does not encrypt it twice.
		/// </summary>
		public virtual string Password
		{
			get => _password;
			set => _password = EncryptedValue(value);
		}

		/// <summary>
		/// Clear-text view of the password, exposed as property_password. Reading decrypts the
		/// stored value; writing goes through Password and is encrypted.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_password", ExternalPropertyAttribute.TabType.General, false, 100, "", false, true, false)]
		public virtual string ExtendedProperties
		{
			get => GetPasswordAsClearText();
			set => Password = value;
		}

		/// <summary>
		/// Null and empty become an empty string, and an already-marked value is returned as is.
		/// Anything else becomes the marker followed by the CryptNew ciphertext.
		/// </summary>
		internal static string EncryptedValue(string value)
		{
			string encryptedValue = value ?? String.Empty;

			if (!String.IsNullOrEmpty(value) && !IsEncrypted(value))
				encryptedValue = ENCRYPTED_FIELD_PREFIX + CryptNew.Encrypt(value, _developers);

			return encryptedValue;
		}

		public virtual string GetPasswordAsClearText()
		{
			return DecryptValue(_password);
		}

		/// <summary>
		/// Null or empty gives an empty string, and an unmarked value is returned unchanged as
		/// clear text. A marked value has the marker removed and the rest decrypted; if decryption
		/// throws, the error is logged and an empty string is returned.
		/// </summary>
		internal static string DecryptValue(string value)
		{
			var clearTextPassword = string.Empty;
			try
			{
				if (!string.IsNullOrEmpty(value))
				{
					clearTextPassword = value;
					if (value.StartsWith(ENCRYPTED_FIELD_PREFIX))
					{
						var raw = value;
						var prefixChars = ENCRYPTED_FIELD_PREFIX.Length;
						clearTextPassword = CryptNew.Decrypt(raw.Substring(prefixChars, raw.Length - prefixChars), _developers);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error while trying to decrypt password. This could be caused by the FIPS implementation, or it could be a an attempt to breach security.", ex);
				clearTextPassword = string.Empty;
			}

			return clearTextPassword;
		}						

		public static bool IsEncrypted(string value)
		{
			return (value != null && value.StartsWith(ENCRYPTED_FIELD_PREFIX));
		}

		#endregion

		/// <summary>
		/// Null is ignored; Domain takes part in Matches only for non-Sql requests.
		/// </summary>
		[ExternalProperty("property_domain")]
		public virtual string Domain
		{
			get => _domain;
			set
			{
				if (value != null)
					_domain = value;
			}
		}

		/// <summary>
		/// Uses Matches with culture-invariant, case-sensitive comparison. Paths that differ only
		/// in case are therefore unequal here, although the one-argument Matches treats them as
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
            if (ReferenceEquals(this, obj))
                return true;

			var rhs = obj as DynamicUrl;
			return rhs != null && this.Matches(rhs, StringComparison.InvariantCulture);
		}
        #region DataSource Extension

        /// <summary>
        /// Clear-text view for callers: a marked stored value is decrypted, and an unmarked one is
        /// returned as stored. Every set stores the encrypted form.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_connectionString", ExternalPropertyAttribute.TabType.General, false, 100, "", false, true, false)]
        public virtual string ConnectionString
        {
            get => IsEncrypted(_connectionString) ? DecryptValue(_connectionString) : _connectionString;
            set => _connectionString = EncryptedValue(value);
        }

        /// <summary>
        /// Stored form, used by Assign so that the copy keeps the same ciphertext instead of
        /// encrypting it again.
        /// </summary>
        public virtual string EncryptedConnectionString => _connectionString;

        /// <summary>
        /// XML reads and writes the stored form directly, bypassing encryption in both directions.
        /// </summary>
        [XmlElement("ConnectionString")]
        public virtual string SerializableConnectionString
        {
            get => _connectionString;
            set => _connectionString = value;
        }

        [XmlIgnore]
        [ExternalProperty("property_commandText", ExternalPropertyAttribute.TabType.General, false, 100, "", false, true, false)]
        public virtual string CommandText
        {
            get => IsEncrypted(_commandText) ? DecryptValue(_commandText) : _commandText;
            // The text passes through ConvertUnixNewline before it is encrypted, so both the
            // stored and the decrypted forms carry the converted newlines.
            set => _commandText = EncryptedValue(value.ConvertUnixNewline());
        }

        public virtual string EncryptedCommandText => _commandText;

        /// <summary>
        /// Like SerializableConnectionString, this copies the stored form as is.
        /// </summary>
        [XmlElement("CommandText")]
        public virtual string SerializableCommandText
        {
            get => _commandText;
            set => _commandText = value;
        }

        #endregion

        /// <summary>
        /// Headers and query parameters are sorted before hashing so that insertion order does not
        /// change the hash. Sql requests hash only the connection string and command text, as
        /// Equals compares only those; others use the stored encrypted strings and the
        /// case-sensitive path.
        /// </summary>
        public override int GetHashCode()
		{
			// Method and CacheData feed both branches, since Matches checks them for Sql and for
			// other requests alike.
			var hashNonCollections = HashHelper.GetHashCode(Method, _cacheData);
			if (RequestMethod.Sql == this.Method)
				return HashHelper.GetHashCode(hashNonCollections, HashHelper.GetDeterministicHashCode(new[] { ConnectionString, CommandText }));
			var hashStrings = HashHelper.GetDeterministicHashCode(new[] { _path, _username, _password, _connectionString, _commandText });

            var orderedHeaders = new SortedDictionary<string,string>(this.Headers);
            var hashOrderedHeaderKeys = HashHelper.GetDeterministicHashCode(orderedHeaders.Keys);
            var hashOrderedHeaderValues = HashHelper.GetDeterministicHashCode(orderedHeaders.Values);

            var orderedQueryParamKeys = new SortedDictionary<string, DynamicUrlValue>(_query);
            var hashOrderedParamKeys = HashHelper.GetDeterministicHashCode(orderedQueryParamKeys.Keys);
            var hashOrderedParamValues = HashHelper.GetHashCode(orderedQueryParamKeys.Values);

            return HashHelper.GetHashCode(hashNonCollections, hashStrings, hashOrderedHeaderKeys, hashOrderedHeaderValues, hashOrderedParamKeys, hashOrderedParamValues);           
		}

		/// <summary>
		/// Null counts as empty. An Sql request is judged by its stored connection string, any
		/// other request by Path.
		/// </summary>
		public static bool IsNullOrEmpty(DynamicUrl url)
		{
			if (url == null) return true;

			return String.IsNullOrEmpty(url._method == DynamicUrl.RequestMethod.Sql ? url._connectionString : url.Path);
		}
		public virtual bool CanCache()
		{
			return !IsCustomUrl && CacheData;
		}

		public static string ToFileName(DynamicUrl durl)
		{
		    var filename = string.Empty;
			if (durl != null)
			{
				Uri uri = durl.UriOrNull();
				if (uri != null)
				{
                    try
                    {
                        filename = System.IO.Path.GetFileNameWithoutExtension(uri.LocalPath);
                    }
                    catch { }
				}
            }
			return filename;
		} 
		
		#region Query String Generation
		/// <summary>
		/// File paths and non-Get requests print the bare Path; Get requests also get the query
		/// rebuilt from Query.
		/// </summary>
		public override string ToString()
		{
			return IsFile() || Method != RequestMethod.Get ? Path : PathAndQueryString(Path);
		}

		private string PathAndQueryString( string path )
		{
			string queryString = null;
			string fragment = null;

			if (Method == RequestMethod.Get)
			{
				queryString = QueryParams();

				if (!String.IsNullOrEmpty(queryString))
				{
					if (!queryString.StartsWith(QuerySeparator))
						queryString = QuerySeparator + queryString;

					// Only an absolute path containing '#' is split. Its parts are re-rendered
					// with PathUriFormat, the format chosen when Path was set.
					if (path.Contains('#') 
						&& System.Uri.TryCreate( path, UriKind.Absolute, out Uri uri ) )
					{
						fragment = uri.GetComponents(UriComponents.Fragment, PathUriFormat);
							
						path = uri.GetComponents(UriComponents.Scheme |
												 UriComponents.UserInfo |
												 UriComponents.Host |
												 UriComponents.Port |
												 UriComponents.Path,
												 PathUriFormat);
					}
				}
			}

			var sb = new StringBuilder(path);

			if (!String.IsNullOrEmpty(queryString))
				sb.Append(queryString);
			if (!String.IsNullOrEmpty(fragment))
				sb.Append('#').Append(fragment);

			return sb.ToString();
		}

		/// <summary>
		/// Writes each Query entry as name=value, joined by '&amp;', in dictionary enumeration
		/// order. Names are always escaped; values are escaped unless they unescape to an absolute
		/// URL. Example: {a: "b c", flag: ""} gives "a=b%20c&amp;flag".
		/// </summary>
		private string QueryParams()
		{
			StringBuilder sb = new StringBuilder();
			var first = true;
			foreach (var key in this.Query.Keys)
			{
				var urlValue = this.Query[key];
				var escapedParamName = Uri.EscapeDataString(key);
				// Value() comes from the DynamicUrlValue subtype. A null result, which
				// DynamicUrlMachineAttribute returns, writes the name alone with no '='.
				var rawParamValue = urlValue.Value();
				var escapedParamValue = rawParamValue;
				if (!String.IsNullOrEmpty(rawParamValue) && !Uri.IsWellFormedUriString(Uri.UnescapeDataString(rawParamValue), UriKind.Absolute))
				{
					//  URL Encoding must be done on the queryParams to not break the URL, and to prevent injection attacks.
					//
					//  However!
					//  We cannot encode an entire absolute URL without it becoming illegible.
					//  Please remember that we need to protect against DOUBLE-ENCODING as well.
					escapedParamValue = Uri.EscapeDataString(rawParamValue);
				}

				if (first)
					first = false;
				else
					sb.Append(QueryPairSeparator);

				sb.Append(escapedParamName);
				if (!String.IsNullOrEmpty(escapedParamName) &&
					!String.IsNullOrEmpty(escapedParamValue))
				{
					//  NEVER Append the "=" when there is no query value.
					//  Or else, the URL can't be generated at a future time.
					sb.Append(NameValueSeparator);
				}
				sb.Append(escapedParamValue);
			}

			return sb.ToString();
		}

		#endregion
		#region Content URIs

		public static string GenerateContentUrlReferencePath(Guid contentId)
		{
			return DynamicUrl.ContentUrlPrefix + contentId.ToString();
		}

        #endregion |Content URIs|

        #region Caching

        /// <summary>
        /// The backing field is read and written as is. Behavior combines this value with
        /// DownloadImmediately and CacheData into a single setting.
        /// </summary>
        [ExternalProperty("property_deploymentBehavior")]
        [XmlIgnore]
        public virtual DeploymentBehavior DeploymentBehavior
        {
            get => _deploymentBehavior == DeploymentBehavior.CopySource ? DeploymentBehavior.CopySource : _deploymentBehavior;
            set => _deploymentBehavior = (value == DeploymentBehavior.CopySource) ? DeploymentBehavior.CopySource : value;
        }

        /// <summary>
        /// On get, CopySource and any unlisted value map to CopySource, DownloadSource splits on
        /// DownloadImmediately, and UseCurrentLocation splits on CacheData.
        /// </summary>
        [ExternalProperty("property_cachingBehavior", ExternalPropertyAttribute.TabType.General, false, 100, "", false, false, true)]
        [XmlIgnore]
        public virtual DynamicUrlBehavior Behavior
        {
            get
            {
                switch (DeploymentBehavior)
                {
	                default: return DynamicUrlBehavior.CopySource;
                    case DeploymentBehavior.CopySource: return DynamicUrlBehavior.CopySource;
                    case DeploymentBehavior.DownloadSource: return DownloadImmediately ? DynamicUrlBehavior.DownloadSourceImmediate : DynamicUrlBehavior.DownloadSource;
                    case DeploymentBehavior.UseCurrentLocation: return CacheData ? DynamicUrlBehavior.UseCurrentLocation : DynamicUrlBehavior.UseCurrentLocationNoCache;
                }
            }
            set
            {
                // Both flags are reset before the switch, so each choice starts from
                // DownloadImmediately false and CacheData true. An unrecognised value returns with
                // those resets applied and DeploymentBehavior unchanged.
                DownloadImmediately = false;
                CacheData = true;
                switch (value)
                {
	                default: return;
                    case DynamicUrlBehavior.CopySource:
                        DeploymentBehavior = DeploymentBehavior.CopySource;
                        break;
                    case DynamicUrlBehavior.DownloadSource:
                        DeploymentBehavior = DeploymentBehavior.DownloadSource;
                        break;
                    case DynamicUrlBehavior.DownloadSourceImmediate:
                        DeploymentBehavior = DeploymentBehavior.DownloadSource;
                        DownloadImmediately = true;
                        break;
                    case DynamicUrlBehavior.UseCurrentLocation:
                        DeploymentBehavior = DeploymentBehavior.UseCurrentLocation;
                        break;
                    case DynamicUrlBehavior.UseCurrentLocationNoCache:
                        DeploymentBehavior = DeploymentBehavior.UseCurrentLocation;
                        CacheData = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Compared in Matches alongside DeploymentBehavior.
        /// </summary>
        [ExternalProperty("property_deploymentBehaviorVariable")]
        public virtual string DeploymentBehaviorVariableName
        {
            get => _deploymentBehaviorVariableName;
            set => _deploymentBehaviorVariableName = value;
        }

        /// <summary>
        /// XML string form; the setter writes the field directly, with CopySource as the
        /// EnumUtils.Convert fallback.
        /// </summary>
        [XmlElement("DeploymentBehavior")]
        public virtual string SerializableDeploymentBehavior
        {
            get => DeploymentBehavior.ToString();
            set => this._deploymentBehavior = Util.EnumUtils.Convert(this, value, DeploymentBehavior.CopySource);
        }

        /// <summary>
        /// Only compared in Matches when DeploymentBehavior is DownloadSource.
        /// </summary>
        [ExternalProperty("property_downloadImmediately")]
        public virtual bool DownloadImmediately
        {
            get => _downloadImmediately;
            set => _downloadImmediately = value;
        }

        #endregion

        #region Headers

        /// <summary>
        /// The setter passes the new headers to ProcessDictionaryChange along with the property
        /// name, leaving the _headers instance in place.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_requestHeaders")]
        public virtual IDictionary<string,string> Headers
        {
            get => this._headers;
            set => this.ProcessDictionaryChange(_headers, value, nameof(this.Headers));
        }

        /// <summary>
        /// JSON form for database storage; the setter deserializes into the existing _headers
        /// dictionary.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableHeaders
        {
            get => JsonDictionarySerializer.Serialize<string, string>(this._headers);
            set => JsonDictionarySerializer.Deserialize<string, string>(value, this._headers);
        }

        /// <summary>
        /// The getter copies Headers into a new SerializableDictionary on each call. The setter
        /// clears and refills with Add, so null leaves no headers, and a key repeated under
        /// Event.Comparer throws from Dictionary.Add.
        /// </summary>
        [XmlElement("Headers")]
        public virtual SerializableDictionary<string, string> SerializableHeaders
        {
            get => new SerializableDictionary<string, string>(this.Headers);
            set
            {
                this._headers.Clear();
                if (value != null)
                {
                    foreach (var headerKVP in value)
                        this._headers.Add(headerKVP.Key, headerKVP.Value);
                }
            }
        }

        #endregion

        #region Assignment

        /// <summary>
        /// Copies every setting from another DynamicUrl; if source is not a DynamicUrl, the cast
        /// throws InvalidCastException.
        /// </summary>
        public override void Assign(object source)
		{
            if (ReferenceEquals(this, source))
                return;

			base.Assign(source);
			var that = (DynamicUrl)source;

			this.Method = that.Method;
			// Path is set before Query because the Path setter can replace Query when it parses a
			// query out of the URL. The Query assignment that follows then sets the final
			// contents.
			this.Path = that.Path;
			// When Cloning is set, the dictionaries are duplicated through CloneDictionary;
			// otherwise the source dictionaries are passed straight to the setters.
			this.Query = Cloning ? this.CloneDictionary(that.Query) : that.Query;
			this.Headers = Cloning ? this.CloneDictionary(that.Headers) : that.Headers;

			this.Username = that.Username;
			// that.Password is the stored encrypted form, which EncryptedValue leaves unchanged,
			// so the password is not encrypted a second time. ConnectionString and CommandText
			// below rely on the same rule through the Encrypted properties.
			this.Password = that.Password;
			this.CacheData = that.CacheData;
			this.DeploymentBehavior = that.DeploymentBehavior;
			this.DeploymentBehaviorVariableName = that.DeploymentBehaviorVariableName;
			this.DownloadImmediately = that.DownloadImmediately;

			this.Domain = that.Domain;
            this.ConnectionString = that.EncryptedConnectionString;
            this.CommandText = that.EncryptedCommandText;
			this.UploadData = that.UploadData;
			this.UseUploadData = that.UseUploadData;
		}

        #region Content URI Support
        public virtual bool TryGetContentForContentUrl(IDataLookupHelper dataHelper, out Content content)
        {
            content = null;

			if (IsContentUrlReference && Uri.TryCreate(this.Path, UriKind.RelativeOrAbsolute, out var uri))
			{
				if (dataHelper != null && Guid.TryParse(uri.Host, out var parentId))
                {
                    content = dataHelper.FindContent(parentId);
                }
            }
            return (content != null);
        }
        #endregion |Content URL Support|
        #endregion

        #region Comparison
        public virtual bool Matches(DynamicUrl location)
        {
            return Matches(location, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Checks the cheap fields first and returns false at the first difference. comparisonType
        /// applies only to Path, or to the decrypted connection string and command text for Sql.
        /// Username, Password and Domain are compared with ==, so they stay case-sensitive.
        /// </summary>
        public virtual bool Matches(DynamicUrl location, StringComparison comparisonType)
        {
            if (null == location)
                return false;

            if (Method != location.Method)
                return false;
            if (DeploymentBehavior != location.DeploymentBehavior)
                return false;
            if (DeploymentBehaviorVariableName != location.DeploymentBehaviorVariableName)
                return false;
            if (DeploymentBehavior == DeploymentBehavior.DownloadSource && DownloadImmediately != location.DownloadImmediately)
                return false;

            if (RequestMethod.Sql == this.Method)
            {
                return this.ConnectionString.Equals(location.ConnectionString, comparisonType)
                    && this.CommandText.Equals(location.CommandText, comparisonType)
                    && this._cacheData == location._cacheData;
            }
            else
            {
                var hasSalientMatches = false;

                // Query counts are compared here, before the full DictionaryEquals calls. Headers
                // have no count check and are compared only if the query matched. Password is
                // compared in its stored, encrypted form.
                hasSalientMatches = this.Path.Equals(location.Path, comparisonType)
                    && this._cacheData == location._cacheData
                    && this._query.Count == location._query.Count
                    && this.Username == location.Username
                    && this.Password == location.Password
                    && this.Domain == location.Domain
                    && this.MatchesUploadData(location);

                if (hasSalientMatches)
                {
                    var queryMatches = EqualsHelpers.DictionaryEquals(this.Query, location.Query);
                    if (queryMatches)
                        queryMatches = EqualsHelpers.DictionaryEquals(this.Headers, location.Headers);
                    return queryMatches;
                }
                else
                    return false;
            }
        }

		/// <summary>
		/// Equal when both have UseUploadData off, whatever their text, or when both have it on and
		/// their text matches under CurrentCulture comparison.
		/// </summary>
		private bool MatchesUploadData(DynamicUrl that)
		{
			return (this._useUploadData == that._useUploadData &&
			        (!this._useUploadData || ZalvaTro.Base.Text.StringsMatch(this._uploadData, that._uploadData, StringComparison.CurrentCulture)));
		}
		#endregion
		#region Uri Support

		public virtual bool IsFile()
		{
			foreach (char cInvalid in System.IO.Path.GetInvalidPathChars())
			{
				if (Path.Contains(cInvalid))
				{
					return false;
				}
			}

			Uri uri;
			try
			{
				uri = UriOrNull();
			}
			catch (UriFormatException ex)
			{
				Logger.Debug("Unable to create URI for URL with path \"" + Path + "\".", ex);
				uri = null;
			}

			// An empty Path yields no URI and reaches the fallback, where it gives false.
			if (uri != null)
				return _method == RequestMethod.Get && (!uri.IsAbsoluteUri || uri.IsFile);
			else 
				return !String.IsNullOrEmpty(Path) && Path.StartsWith(@"\\."); // If we cannot verify, assume UNC (special path)
		}

        /// <summary>
        /// Builds a Uri from Path plus the generated query, allowing relative results. It returns
        /// null for an empty Path or for text that Uri.TryCreate rejects.
        /// </summary>
        private Uri UriOrNull()
        {
            Uri value = null;

            var absoluteSource = this.Path;
            if (!string.IsNullOrEmpty(absoluteSource))
            {
                absoluteSource = this.PathAndQueryString(absoluteSource);
                if (Uri.TryCreate(absoluteSource, UriKind.RelativeOrAbsolute, out var uri))
                    value = uri;
            }

            return value;
        }

		public virtual bool IsUdp
		{
			get
			{
				try
				{
					bool isUdp = false;
					string path = Path.ToUpper();// e.g. UDP://@203.0.113.10:5000/ or RTP://@:5000
					path = path.Trim();
					path = path.Replace("\\", "/");

					if (path.StartsWith("UDP://") ||
						path.StartsWith("RTP://"))
					{
						var udpIndex = path.IndexOf("//");
						if (udpIndex > -1)
						{
							var end = path.IndexOf(':', udpIndex + 1);
							string m;
							if (end > -1)
							{
								m = path.Substring(udpIndex + 2, end - (udpIndex + 2));
							}
							else
							{
								m = path.Substring(udpIndex + 2);
								if (m.Length > 1)
								{
									m = m.Substring(0, m.Length - 1);
								}

							}
							isUdp = true;
							if (end > -1)
							{
								ushort p;
								ushort.TryParse(path.Substring(end + 1).Replace("/", String.Empty), out p);
							}
						}
					}
					return isUdp;
				}
				catch (Exception) { }
				return false;
			}
		}

		public virtual bool IsContent
		{
            get => Path != null && Path.StartsWith(DynamicUrl.ContentPrefix, StringComparison.OrdinalIgnoreCase);
		}

		public virtual bool IsContentVariable
		{
            get => Path != null && Path.StartsWith(DynamicUrl.ContentVariable, StringComparison.OrdinalIgnoreCase);
		}

		public virtual bool IsContentUrlReference
		{
            get => Path != null && Path.StartsWith(DynamicUrl.ContentUrlPrefix, StringComparison.OrdinalIgnoreCase);
		}


		public virtual bool IsResource
		{
            get => Path != null && Path.StartsWith(DynamicUrl.ResourcePrefix, StringComparison.OrdinalIgnoreCase);
		}

		public virtual bool IsCustomUrl
		{
            get => IsContent || IsResource;
		}

		#endregion

		#region IPersistDependent Members

		/// <summary>
		/// Adds every query value to the base list, so the DynamicUrlValue entries are reported as
		/// dependent items alongside the base ones.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var levels = new List<ILevel>(base.DependentPersistentItems);
				levels.AddRange(Query.Values);
				return levels;
			}
		}

		#endregion
	}
}
