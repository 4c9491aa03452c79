/*
 * Builds the DeploymentOptions for a publish. When web signs are allowed, it checks the configured
 * web player URL and rewrites its query to carry a client parameter and, when known, a company
 * parameter. If that succeeds, it stores the URL and a lookup of web signs by alias. It then fills
 * timeout and chunking values from application settings, manifest hashing options from the
 * database settings, cloud identity values for cloud databases, a channel exporter and an
 * image-size callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.Apps;
using ZalvaTro.Base;
using ZalvaTro.Contracts;
using ZalvaTro.Deploy;
using ZalvaTro.PlayerManagerLink;
using ZALVATRO.CmCpWebShared;
using static Logging;

namespace ContentManager.UI.ViewModels.Deployment
{
	public static class DeploymentOptionsFactory
	{
		public static DeploymentOptions Create(IDataLookupHelper dataHelper, ConnectionInfo ci,
			IAccessTokenContainer tokenContainer, ISsoSettings ssoSettings,
			IImageDimensionsProvider imageDimensionsProvider,
			bool canHaveWebSigns)
		{
			DeploymentOptions options = new DeploymentOptions();
			if (canHaveWebSigns)
			{
				bool webPlayerValid = false;
				string testUri = dataHelper.Settings?.WebPlayerUrl;
				// A missing, relative or unparsable URL only logs a warning, and no web player URL
				// or signs are set.
				if (Uri.TryCreate(testUri, UriKind.Absolute, out Uri u))
				{
					// The builder's query is cleared so that it can be rebuilt from the parsed
					// pairs below. It is used only when a client parameter ends up present.
					var uriBuilder = new UriBuilder(u) { Query = null };
					// FromUri may yield null, and a fresh empty container then stands in.
					QueryContainer query = QueryContainer.FromUri(u) ?? new QueryContainer();
					bool hasClientQueryParam = query.Pairs.ContainsKey("client");
					string companyId = dataHelper.Company?.UniqueId.ToString();
					// A hosted connection always sets client to the remote connection name,
					// replacing any client already in the URL.
					if (ci.StorageType == StorageType.Hosted)
					{
						query.Pairs["client"] = Uri.EscapeDataString(ci.RemoteConnectionName);
						if (!String.IsNullOrWhiteSpace(companyId))
						{
							query.Pairs["company"] = Uri.EscapeDataString(companyId);
						}
						hasClientQueryParam = true;
					}
					else if (hasClientQueryParam && !String.IsNullOrWhiteSpace(companyId))
					{
						query.Pairs["company"] = Uri.EscapeDataString(companyId);
					}

					if (hasClientQueryParam)
					{
						// Rebuilds the query from every pair using the DynamicUrl separators, so
						// existing parameters other than client and company are kept.
						uriBuilder.Query = $"{DynamicUrl.QuerySeparator}{query.ToString(DynamicUrl.NameValueSeparator.ToString(), DynamicUrl.QueryPairSeparator.ToString())}";
						testUri = uriBuilder.Uri.AbsoluteUri;
						webPlayerValid = true;
					}
					else
					{
						Logging.Logger.Warn("Web player URL is not valid. It must have a client query parameter of currently using a hosted database connection.");
					}
				}
				else
				{
					Logging.Logger.Warn("Web player URL is not a valid Uri.");
				}

				if (webPlayerValid)
				{
					options.WebPlayerClientUrl = testUri;
					var signs = dataHelper.FindAllWebSigns();
					if (signs != null)
					{
						IDictionary<string, WebSign> aliasDict = new Dictionary<string, WebSign>(Event.Comparer);
						foreach (var sign in signs)
						{
							// A later sign with an alias that the comparer treats as equal
							// replaces the earlier one.
							aliasDict[sign.Alias] = sign;
						}

						options.WebSigns = aliasDict;
					}
				}
			}

			// Runs whether or not the web sign handling above succeeded.
			InitializeDeploymentOptions(tokenContainer, dataHelper, ssoSettings, imageDimensionsProvider,
				options);
			return options;
		}

		private static void InitializeDeploymentOptions(IAccessTokenContainer tokenContainer,
			IDataLookupHelper dataHelper, ISsoSettings ssoSettings,
			IImageDimensionsProvider imageDimensionsProvider, DeploymentOptions options)
		{
			ReadOptionsTimeout(options);
			ReadOptionsChunkTransferDuration(options);
			ReadOptionsInitialChunkSize(options);
			ReadOptionsChunkSampleInterval(options);
			ReadManifestOptions(dataHelper, options);

			if (dataHelper != null && dataHelper.Settings.IsZalvatroCloudDatabase)
			{
				options.ZalvatroCompanyId = dataHelper.Settings.ZalvatroCloudCompanyId;
				options.ZalvatroCloudBaseUrl = ssoSettings.ZalvatroCloudUrl;
				options.AccessTokenContainer = tokenContainer;
			}

			options.ChannelExporter = new ChannelExporter();
			// Adapts the provider's out-parameter call into a function that returns a width and
			// height tuple.
			options.GetImageDimensions = path =>
			{
				double width;
				double height;
				imageDimensionsProvider.GetImageDimensions(path, out width, out height);
				return Tuple.Create(width, height);
			};
		}

		private static void ReadOptionsTimeout(DeploymentOptions options)
		{
			// Each Read method leaves the option at its default when the setting is blank, and
			// warns when it does not parse. A value of "90" becomes a 1:30 timeout.
			var seconds = ApplicationSettings.RetrieveSetting("DeploymentTimeoutSecs");
			if (!String.IsNullOrWhiteSpace(seconds))
			{
				double secs;
				if (Double.TryParse(seconds, out secs))
				{
					options.Timeout = TimeSpan.FromSeconds(secs);
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug($"DeploymentOptions timeout: {options.Timeout.ToString()}");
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
			var seconds = ApplicationSettings.RetrieveSetting("DeploymentPreferredChunkTransferDurationSecs");
			if (!String.IsNullOrWhiteSpace(seconds))
			{
				double secs;
				if (Double.TryParse(seconds, out secs))
				{
					options.PreferredChunkTransferDuration = TimeSpan.FromSeconds(secs);
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug($"DeploymentOptions preferred chunk transfer duration: {options.PreferredChunkTransferDuration.ToString()}");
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
			// The chunk settings parse as Int32, so a value with a decimal point such as "1.5"
			// only logs a warning.
			var val = ApplicationSettings.RetrieveSetting("DeploymentInitialChunkSize");
			if (!String.IsNullOrWhiteSpace(val))
			{
				int size;
				if (Int32.TryParse(val, out size))
				{
					options.InitialChunkSize = size;
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug($"DeploymentOptions initial chunk size: {options.InitialChunkSize.ToString()}");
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
			var val = ApplicationSettings.RetrieveSetting("DeploymentChunkSampleInterval");
			if (!String.IsNullOrWhiteSpace(val))
			{
				int size;
				if (Int32.TryParse(val, out size))
				{
					options.ChunkSampleInterval = size;
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug($"DeploymentOptions chunk size sample interval: {options.ChunkSampleInterval.ToString()}");
					}
				}
				else
				{
					Logging.Logger.Warn("Configuration error: \"DeploymentChunkSampleInterval\" was not a valid value. Using default value.");
				}
			}
		}

		private static void ReadManifestOptions(IDataLookupHelper dataHelper, DeploymentOptions options)
		{
			DatabaseSettings settings = dataHelper.Settings;
			var extensions = ParseFullHashComputationExtensionsText(settings.FullHashComputationExtensions);
			options.ManifestOptions = new ContentManifestOptions(settings.MaxBytesToHash, settings.ComputeSparseHashValues, extensions);
		}

		private static System.Collections.Generic.IEnumerable<string> ParseFullHashComputationExtensionsText(string extensionsText)
		{
			if (!String.IsNullOrEmpty(extensionsText))
			{
				// ".mp4, .mov" yields ".mp4" and ".mov". An entry of only spaces survives the
				// split and trims to an empty string. Null or empty text yields an empty sequence.
				return extensionsText.Split(new [] {','}, StringSplitOptions.RemoveEmptyEntries)
					.Select(ext => ext.Trim());
			}
			return Array.Empty<string>();
		}
	}
}
