/*
 * Builds the DeploymentOptions for a deployment from database settings, connection details and
 * application settings. When web signs are allowed, Create builds the web-player client URL and a
 * map of web signs keyed by alias. InitializeDeploymentOptions then fills in transfer tuning,
 * manifest hashing options, cloud credentials, an exporter and an image-size callback. Each
 * application-setting reader keeps the option's default when the setting is blank, and logs a
 * warning when it does not parse.
 */
using ZALVATRO.CmCpWebShared;
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.UI.Settings;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Deploy;
using ZalvaTro.PlayerManagerLink;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Deployment
{
	public static class DeploymentOptionsFactory
	{
		public static DeploymentOptions Create(IDataLookupHelper dataHelper, ConnectionInfo ci, IAccessTokenContainer tokenContainer, bool canHaveWebSigns)
		{
			var options = new DeploymentOptions();

			if (canHaveWebSigns)
			{
				string url = dataHelper.Settings?.WebPlayerUrl;
				// The URL is extended only when the setting parses as an absolute URI. Otherwise
				// the raw value, possibly null, is still assigned below.
				if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
				{
					// The code appends the query separator when the URL has none, and the pair
					// separator when it already has one, so the new pairs join any existing query.
					url += (url.Contains(DynamicUrl.QuerySeparator) ? DynamicUrl.QueryPairSeparator : DynamicUrl.QuerySeparator);
					if (ci.StorageType == StorageType.Hosted)
					{
						// Hosted storage identifies the client by its remote connection name,
						// escaped for use in a query.
						url += $"client{DynamicUrl.NameValueSeparator}{Uri.EscapeDataString(ci.RemoteConnectionName)}";
						// For hosted storage the company pair is optional and added only when a
						// company id exists.
						if (dataHelper.Company.CompanyId.HasValue)
						{
							url += $"{DynamicUrl.QueryPairSeparator}company{DynamicUrl.NameValueSeparator}{Uri.EscapeDataString(dataHelper.Company.CompanyId.ToString())}";
						}
					}
					else
					{
						// Non-hosted storage always writes the company pair; a null id becomes an
						// empty value.
						url += $"company{DynamicUrl.NameValueSeparator}{Uri.EscapeDataString(dataHelper.Company.CompanyId.ToString())}" +
							$"{DynamicUrl.QueryPairSeparator}connection{DynamicUrl.NameValueSeparator}{Uri.EscapeDataString(ci.PathInfo)}";
					}
				}
				options.WebPlayerClientUrl = url;

				// A null result leaves WebSigns unset rather than empty.
				var webSigns = dataHelper.FindAllWebSigns();
				if (webSigns != null)
				{
					var signsDict = new Dictionary<string, WebSign>(Event.Comparer);
					foreach (var webSign in webSigns)
					{
						// Indexer assignment means that when aliases are duplicated under
						// Event.Comparer, the last sign wins instead of an exception being thrown.
						signsDict[webSign.Alias] = webSign;
					}
					options.WebSigns = signsDict;
				}
			}

			InitializeDeploymentOptions(tokenContainer, dataHelper, options);
			return options;
		}

		private static void InitializeDeploymentOptions(IAccessTokenContainer tokenContainer, IDataLookupHelper dataHelper, DeploymentOptions options)
		{
			ReadOptionsTimeout(options);
			ReadOptionsChunkTransferDuration(options);
			ReadOptionsInitialChunkSize(options);
			ReadOptionsChunkSampleInterval(options);
			ReadManifestOptions(dataHelper, options);

			// Cloud company id, cloud base URL and token container are set only for a cloud
			// database; otherwise they keep their defaults.
			if (dataHelper != null && dataHelper.Settings.IsZalvatroCloudDatabase)
			{
				var settingsFactory = new SsoSettingsFactory();
				var ssoSettings = settingsFactory.Create();

				options.ZalvatroCompanyId = dataHelper.Settings.ZalvatroCloudCompanyId;
				options.ZalvatroCloudBaseUrl = ssoSettings.ZalvatroCloudUrl;
				options.AccessTokenContainer = tokenContainer;
			}

			options.ChannelExporter = new ChannelExporter();
			// The callback turns the out parameters of Presentation.GetImageDimensions into a
			// (width, height) tuple.
			options.GetImageDimensions = path =>
			{
				Presentation.GetImageDimensions(path, out double width, out double height);
				return Tuple.Create(width, height);
			};
		}

		private static void ReadOptionsTimeout(DeploymentOptions options)
		{
			string timeoutText = ApplicationSettings.RetrieveSetting("DeploymentTimeoutSecs");
			if (!String.IsNullOrWhiteSpace(timeoutText))
			{
				// Parsing uses the current culture. For example, "90" becomes a 90-second timeout.
				if (Double.TryParse(timeoutText, out var timeoutSecs))
				{
					options.Timeout = TimeSpan.FromSeconds(timeoutSecs);
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug("DeploymentOptions timeout: " + options.Timeout);
					}
				}
				else
				{
					Logging.Logger.Warn("Configuration error: \"DeploymentTimeoutSecs\" was not a valid duration. Using default value.");
				}
			}
		}

		private static void ReadOptionsChunkTransferDuration(DeploymentOptions options)
		{
			string durationText = ApplicationSettings.RetrieveSetting("DeploymentPreferredChunkTransferDurationSecs");
			if (!String.IsNullOrWhiteSpace(durationText))
			{
				if (Double.TryParse(durationText, out var durationSecs))
				{
					options.PreferredChunkTransferDuration = TimeSpan.FromSeconds(durationSecs);
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug("DeploymentOptions preferred chunk transfer duration: " + options.PreferredChunkTransferDuration);
					}
				}
				else
				{
					Logging.Logger.Warn("Configuration error: \"DeploymentPreferredChunkTransferDurationSecs\" was not a valid duration. Using default value.");
				}
			}
		}

		private static void ReadOptionsInitialChunkSize(DeploymentOptions options)
		{
			string valueText = ApplicationSettings.RetrieveSetting("DeploymentInitialChunkSize");
			if (!String.IsNullOrWhiteSpace(valueText))
			{
				// Only whole numbers are accepted; text such as "1.5" fails to parse and logs a
				// warning.
				if (Int32.TryParse(valueText, out var value))
				{
					options.InitialChunkSize = value;
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug("DeploymentOptions initial chunk size: " + options.InitialChunkSize);
					}
				}
				else
				{
					Logging.Logger.Warn("Configuration error: \"DeploymentInitialChunkSize\" was not a valid value. Using default value.");
				}
			}
		}

		private static void ReadOptionsChunkSampleInterval(DeploymentOptions options)
		{
			string valueText = ApplicationSettings.RetrieveSetting("DeploymentChunkSampleInterval");
			if (!String.IsNullOrWhiteSpace(valueText))
			{
				if (Int32.TryParse(valueText, out var value))
				{
					options.ChunkSampleInterval = value;
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug("DeploymentOptions chunk size sample interval: " + options.ChunkSampleInterval);
					}
				}
				else
				{
					Logging.Logger.Warn("Configuration error: \"DeploymentChunkSampleInterval\" was not a valid value. Using default value.");
				}
			}
		}

		/// <summary>Reads manifest options from database.</summary>
		private static void ReadManifestOptions(IDataLookupHelper dataHelper, DeploymentOptions options)
		{
			var databaseSettings = dataHelper.Settings;
			// Null or empty extension text yields an empty list, so no extensions are named for
			// full hashing.
			var extensions = ParseFullHashComputationExtensionsText(databaseSettings.FullHashComputationExtensions);

			options.ManifestOptions = new ContentManifestOptions(
				databaseSettings.MaxBytesToHash,
				databaseSettings.ComputeSparseHashValues,
				extensions
			);
		}

		private static IEnumerable<string> ParseFullHashComputationExtensionsText(string extensionsText)
		{
			if (!String.IsNullOrEmpty(extensionsText))
			{
				// For example, ".mp4, .png,,.jpg" gives ".mp4", ".png" and ".jpg". A
				// whitespace-only entry survives the split and becomes an empty string after Trim.
				// The sequence is evaluated lazily.
				return extensionsText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(ext => ext.Trim());
			}

			else
			{
				return Array.Empty<string>();
			}
		}
	}
}
