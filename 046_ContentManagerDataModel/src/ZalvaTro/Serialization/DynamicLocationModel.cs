/*
 * Exposes a DynamicUrl as a JSON object whose properties read from and write to the wrapped
 * Location. Deserialising fills a fresh DynamicUrl, and serialising reads an existing one. Getters
 * turn blank strings and empty collections into null, so such members come out as null rather than
 * empty. Query values are flattened to plain strings on output and rebuilt as DynamicUrlLiteral
 * entries on input. Connection string and command text are written out from their encrypted
 * properties but read in through the plain ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace ZalvaTro.Serialization
{
	[Serializable]
	public class DynamicLocationModel
    {
        public DynamicLocationModel()
        {
            Location = new ContentManager.DataModel.DynamicUrl();
        }

        public DynamicLocationModel(ContentManager.DataModel.DynamicUrl location)
        {
            // Unlike the other models here, a null location does not throw; it falls back to an
            // empty DynamicUrl.
            Location = location ?? new ContentManager.DataModel.DynamicUrl();
        }

        [JsonPropertyName("path")]
        public string Path
        {
            get { return Location.Path; }
            set { Location.Path = value; }
        }

        [JsonPropertyName("query")]
        public IDictionary<string, string> Query
        {
            get
			{
				IDictionary<string, string> queryModel = null;

				// A null or empty query yields null rather than an empty object.
				if (Location.Query != null && Location.Query.Any())
				{
					queryModel = new Dictionary<string, string>(Location.Query.Keys.Count);
					foreach (string key in Location.Query.Keys)
					{
						// Each entry is written out as the string its Value() returns.
						string queryValue = Location.Query[key].Value();
						queryModel.Add(key, queryValue);
					}
				}

				return queryModel;
			}
            set
			{
				// A missing or null query leaves the existing entries untouched.
				if (value == null)
				{
					return;
				}

				// Merges rather than replaces: incoming keys overwrite matching entries and other
				// entries stay. Location.Query must be non-null here.
				foreach (KeyValuePair<string, string> kvp in value)
				{
					Location.Query[kvp.Key] =
						new ContentManager.DataModel.DynamicUrlLiteral(kvp.Value);
				}
			}
        }

		[JsonPropertyName("cacheData")]
        [JsonConverter(typeof(BooleanStringJsonConverter))]
        public bool CacheData
        {
            get { return Location.CacheData; }
            set { Location.CacheData = value; }
        }

        [JsonPropertyName("domain")]
        public string Domain
        {
            get
            {
                // A whitespace-only domain is emitted as null; the setter stores whatever it is
                // given.
                return string.IsNullOrWhiteSpace(Location.Domain) == false ?
                    Location.Domain : null;
            }
            set { Location.Domain = value; }
        }

        [JsonPropertyName("username")]
        public string Username
        {
            get
            {
                return string.IsNullOrWhiteSpace(Location.Username) == false ?
                    Location.Username : null;
            }
            set { Location.Username = value; }
        }

        /// <summary>
        /// Travels under the JSON key extendedProperties; both directions pass straight through to
        /// Location.Password.
        /// </summary>
        [JsonPropertyName("extendedProperties")]
        public string Password
        {
            get { return Location.Password; }
            set { Location.Password = value; }
        }

        /// <summary>
        /// The enum is written and read by member name, not by number.
        /// </summary>
        [JsonPropertyName("method")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ContentManager.DataModel.DynamicUrl.RequestMethod Method
        {
            get { return Location.Method; }
            set { Location.Method = value; }
        }

        [JsonPropertyName("deploymentBehavior")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ContentManager.DataModel.DeploymentBehavior DeploymentBehavior
        {
            get { return Location.DeploymentBehavior; }
            set { Location.DeploymentBehavior = value; }
        }

        [JsonPropertyName("deploymentBehaviorVariableName")]
        public string DeploymentBehaviorVariable
        {
            get { return Location.DeploymentBehaviorVariableName; }
            set { Location.DeploymentBehaviorVariableName = value; }
        }

        [JsonPropertyName("uploadData")]
        public string UploadData
        {
            get { return Location.UploadData; }
            set { Location.UploadData = value; }
        }

        [JsonPropertyName("useUploadData")]
        [JsonConverter(typeof(BooleanStringJsonConverter))]
        public bool UseUploadData
        {
            get { return Location.UseUploadData; }
            set { Location.UseUploadData = value; }
        }

        [JsonPropertyName("connectionString")]
        public string ConnectionString
        {
            // Output carries Location.EncryptedConnectionString (null when blank), while input is
            // assigned to Location.ConnectionString.
            get
            {
                return
                    string.IsNullOrWhiteSpace(Location.EncryptedConnectionString) == false ?
                    Location.EncryptedConnectionString : null;
            }
            set { Location.ConnectionString = value; }
        }

        [JsonPropertyName("commandText")]
        public string CommandText
        {
            // Same split as ConnectionString: the encrypted command text goes out and the plain
            // CommandText comes in.
            get
            {
                return
                    string.IsNullOrWhiteSpace(Location.EncryptedCommandText) == false ?
                    Location.EncryptedCommandText : null;
            }
            set { Location.CommandText = value; }
        }


        [JsonPropertyName("headers")]
		public IDictionary<string, string> Headers
		{
			// Returns the live dictionary, not a copy, or null when it is empty. The setter
			// replaces the reference wholesale, unlike Query, which merges.
			get
			{
				return
					Location.Headers != null &&
					Location.Headers.Any() ?
					Location.Headers : null;
			}
			set { Location.Headers = value; }
		}

		[JsonIgnore]
        public ContentManager.DataModel.DynamicUrl Location { get; private set; }
	}
}
