/*
 * Turns a library's remote location into a GET request against a local resource endpoint under the
 * web player's base folder, so the library can be fetched and saved locally. The original location
 * is serialized to JSON and sent as one query parameter. The nested models give a DynamicUrl, its
 * query dictionary and each query value a fixed JSON shape by wrapping the live objects and
 * reading and writing through them. Because the JSON goes through these wrappers, changing the
 * models changes the JSON the endpoint receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace ZALVATRO.Import.Apps
{
	public class LibraryPathTransformer
	{
		/// <summary>
		/// Keeps the root URL only up to and including its last slash, so "a/b/index.html" becomes
		/// "a/b/". A URL with no slash becomes "" and then "/".
		/// </summary>
		public LibraryPathTransformer( string webPlayerRootUrl, string localResourceEndpoint )
		{
			RootUrl = webPlayerRootUrl ?? throw new ArgumentNullException( nameof(webPlayerRootUrl) );
			RootUrl = RootUrl.Substring( 0, RootUrl.LastIndexOf( "/" ) + 1 );
			if( !RootUrl.EndsWith( "/" ) )
			{
				RootUrl += "/";
			}

			LocalResourceEndpoint = localResourceEndpoint ?? throw new ArgumentNullException( nameof(localResourceEndpoint) );
		}

		private string RootUrl { get; set; }

		private string LocalResourceEndpoint { get; set; }

		private const string LocationPropertyName = "location";

		private const string PathPropertyName = "path";

		private const string TypePropertyName = "type";

		private const string VersionPropertyName = "version";

		/// <summary>
		/// Builds a new GET URL whose query carries four literals: the JSON of the original
		/// location, the version, the normalized local path, and the full type name of SignApp. The
		/// Save deployment behavior applies to the new URL, not to the wrapped location.
		/// </summary>
		public DynamicUrl Transform( DynamicUrl libraryLocation, string libraryVersion, ResourcePath localFilePath )
		{
			return new DynamicUrl( RootUrl + LocalResourceEndpoint )
			{
				Method = DynamicUrl.RequestMethod.Get,
				DeploymentBehavior = DeploymentBehavior.Save,
				Query =
				{
					{ LocationPropertyName, new DynamicUrlLiteral( ConvertToJson( libraryLocation ) ) },
					{ VersionPropertyName, new DynamicUrlLiteral( libraryVersion ) },
					{ PathPropertyName, new DynamicUrlLiteral( localFilePath.NormalizedPath ) },
					{ TypePropertyName, new DynamicUrlLiteral( typeof (SignApp).FullName ) }
				}
			};
		}

		/// <summary>
		/// Serializes through DynamicLocationModel rather than DynamicUrl directly, so the field
		/// names are the property_ names declared on that model.
		/// </summary>
		private static string ConvertToJson( DynamicUrl location )
		{
			return JsonSerializer.Serialize( new DynamicLocationModel( location ), JsonUtil.SerializerOptions );
		}

		[Serializable]
		public class DynamicLocationModel
		{
			public DynamicLocationModel()
			{
				Location = new DynamicUrl();
			}

			public DynamicLocationModel( DynamicUrl location )
			{
				Location = location ??
				           new DynamicUrl();
			}

			[JsonPropertyName( "property_path" )]
			public string Path
			{
				get => Location.Path;
				set => Location.Path = value;
			}

			[JsonPropertyName( "property_queryParameters" )]
			public QueryModel Query
			{
				// Wraps the live query dictionary on each read, so edits made through the
				// QueryModel reach Location.Query.
				get
				{
					var queryModel = Location.Query;

					return queryModel != null
						       ? new QueryModel( queryModel )
						       : null;
				}
				set => Location.Query = value.Query;
			}

			[JsonPropertyName( "property_cacheData" )]
			public bool CacheData
			{
				// The getter yields true when Location is null.
				get => Location == null || Location.CacheData;
				set => Location.CacheData = value;
			}

			//Return null instead of an empty or whitespace string.
			[JsonPropertyName( "property_domain" )]
			public string Domain
			{
				// The whitespace to null mapping happens only when reading, so a blank domain is
				// serialized as null.
				get => string.IsNullOrWhiteSpace( Location.Domain )
					       ? null
					       : Location.Domain;
				set => Location.Domain = value;
			}

			[JsonPropertyName( "property_userName" )]
			public string Username
			{
				get => string.IsNullOrWhiteSpace( Location.Username )
					       ? null
					       : Location.Username;
				set => Location.Username = value;
			}

			[JsonPropertyName( "property_password" )]
			public string Password
			{
				get => Location.Password;
				set => Location.Password = value;
			}

			[JsonPropertyName( "property_method" )]
			public string Method
			{
				get => Location.Method.ToString();
				// Enum.Parse here is case-sensitive and throws on a name that is not a
				// RequestMethod member.
				set => Location.Method = (DynamicUrl.RequestMethod)Enum.Parse( typeof(DynamicUrl.RequestMethod), value );
			}

			[JsonPropertyName( "property_deploymentBehavior" )]
			public string DeploymentBehavior
			{
				get => Location.DeploymentBehavior.ToString();
				set => Location.DeploymentBehavior = (DeploymentBehavior)Enum.Parse( typeof(DeploymentBehavior), value );
			}

			[JsonPropertyName( "deploymentBehaviorVariableName" )]
			public string DeploymentBehaviorVariable
			{
				get => Location.DeploymentBehaviorVariableName;
				set => Location.DeploymentBehaviorVariableName = value;
			}

			[JsonPropertyName( "property_uploadData" )]
			public string UploadData
			{
				get => Location.UploadData;
				set => Location.UploadData = value;
			}

			[JsonPropertyName( "property_useUploadData" )]
			public bool UseUploadData
			{
				get => Location.UseUploadData;
				set => Location.UseUploadData = value;
			}

			[JsonPropertyName( "property_connectionString" )]
			public string ConnectionString
			{
				get => string.IsNullOrWhiteSpace( Location.EncryptedConnectionString )
					       ? null
					       : Location.EncryptedConnectionString;
				set => Location.ConnectionString = value;
			}

			[JsonPropertyName( "property_commandText" )]
			public string CommandText
			{
				get => string.IsNullOrWhiteSpace( Location.EncryptedCommandText )
					       ? null
					       : Location.EncryptedCommandText;
				set => Location.CommandText = value;
			}

			[JsonPropertyName( "property_requestHeaders" )]
			public IDictionary<string, string> Headers
			{
				// A missing or empty header dictionary is serialized as null.
				get => Location.Headers == null || !Location.Headers.Any()
					       ? null
					       : Location.Headers;
				set => Location.Headers = value;
			}

			[JsonIgnore]
			public DynamicUrl Location
			{
				get;
				private set;
			}
		}

		[Serializable]
		public class QueryModel
		{
			public QueryModel()
			{
				Query = new Dictionary<string, DynamicUrlValue>();
			}

			public QueryModel( IDictionary<string, DynamicUrlValue> query )
			{
				Query = query ?? new Dictionary<string, DynamicUrlValue>();
			}

			/// <summary>
			/// The getter builds a fresh dictionary of QueryValue wrappers on every read. Editing
			/// that dictionary does not change Query, but setting a property on one of its
			/// QueryValue entries can, unless the Type or property setters replace that entry's
			/// Value.
			/// </summary>
			[JsonPropertyName( "value" )]
			public IDictionary<string, QueryValue> QueryValues
			{
				get
				{
					IDictionary<string, QueryValue> value = new Dictionary<string, QueryValue>( Query.Count );

					foreach( var entry in Query )
					{
						value[entry.Key] = new QueryValue( entry.Value );
					}

					return value;
				}
				set
				{
					// A null value leaves Query null rather than empty, unlike both constructors.
					if( value == null )
					{
						Query = null;
						return;
					}

					Query = new Dictionary<string, DynamicUrlValue>( value.Count );

					foreach( var entry in value )
					{
						// Stores the wrapped DynamicUrlValue itself, so the QueryValue wrapper is
						// dropped and only its current Value is kept.
						Query[entry.Key] = entry.Value.Value;
					}
				}
			}

			[JsonIgnore]
			public IDictionary<string, DynamicUrlValue> Query
			{
				get;
				private set;
			}
		}

		[Serializable]
		public class QueryValue
		{
			public QueryValue()
			{
				Value = new DynamicUrlLiteral();
			}

			public QueryValue( DynamicUrlValue value )
			{
				Value = value ??
				        new DynamicUrlLiteral();
			}

			[JsonPropertyName( "type" )]
			public string Type
			{
				// Writes the runtime type's full name, which the setter resolves again in the
				// assembly that defines DynamicUrlValue.
				get => Value.GetType()
				            .FullName;
				set
				{
					var type = Assembly.GetAssembly( typeof(DynamicUrlValue) )
					                   .GetType( value );

					//Don't replace Value if the types are the same. This prevents the loss of the variables of the object.
					//Since this only impacts the Value if they are different types, no need to preserve previous variables. This level of degree is
					//  a fringe case mainly related to testing. 
					if( Value.GetType()
					         .FullName != value )
					{
						string literal      = Literal;
						string variableName = VariableName;
						string dateOffset   = DateOffset;
						string dateFormat   = DateFormat;

						// Creates the new instance with its parameterless constructor. If the name
						// does not resolve, type is null and CreateInstance throws.
						Value = (DynamicUrlValue)Activator.CreateInstance( type );

						if( Value is DynamicUrlLiteral token )
						{
							token.Text = literal;
							return;
						}

						if( Value is DynamicUrlMachineAttribute machineAttribute )
						{
							machineAttribute.Name = variableName;
							return;
						}

						if( Value is DynamicUrlDateTime dateTime )
						{
							// A null offset is skipped, since TimeSpan.Parse throws on null.
							if( dateOffset != null )
							{
								dateTime.Offset = TimeSpan.Parse( dateOffset );
							}

							dateTime.Format = dateFormat;
						}
					}
				}
			}

			[JsonPropertyName( "property_literalValue" )]
			public string Literal
			{
				get => Value is DynamicUrlLiteral dynamicUrlLiteral
					       ? dynamicUrlLiteral.Text
					       : null;
				set
				{
					// Setting a literal turns any other value kind into a literal. The same holds
					// for the name, offset and format setters with their own types, so the last
					// kind written during deserialization wins.
					if( Value is not DynamicUrlLiteral )
					{
						Value = new DynamicUrlLiteral();
					}

					( (DynamicUrlLiteral)Value ).Text = value;
				}
			}

			[JsonPropertyName( "property_name" )]
			public string VariableName
			{
				get => Value is DynamicUrlMachineAttribute dynamicUrlMachineAttribute
					       ? dynamicUrlMachineAttribute.Name
					       : null;
				set
				{
					if( Value is not DynamicUrlMachineAttribute )
					{
						Value = new DynamicUrlMachineAttribute();
					}

					( (DynamicUrlMachineAttribute)Value ).Name = value;
				}
			}

			[JsonPropertyName( "property_dateOffset" )]
			public string DateOffset
			{
				// TimeSpan.ToString gives a form such as "01:30:00" for 90 minutes, which the
				// setter's TimeSpan.Parse reads back.
				get => Value is DynamicUrlDateTime dynamicUrlDateTime
					       ? dynamicUrlDateTime.Offset.ToString()
					       : null;
				set
				{
					if( Value is not DynamicUrlDateTime )
					{
						Value = new DynamicUrlDateTime();
					}

					( (DynamicUrlDateTime)Value ).Offset = TimeSpan.Parse( value );
				}
			}

			[JsonPropertyName( "property_dateFormat" )]
			public string DateFormat
			{
				get => Value is DynamicUrlDateTime dynamicUrlDateTime
					       ? dynamicUrlDateTime.Format
					       : null;
				set
				{
					if( Value is not DynamicUrlDateTime )
					{
						Value = new DynamicUrlDateTime();
					}

					( (DynamicUrlDateTime)Value ).Format = value;
				}
			}

			[JsonIgnore]
			public DynamicUrlValue Value
			{
				get;
				private set;
			}
		}
	}
}
