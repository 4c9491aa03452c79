/*
 * Reports the dynamic URLs of scheduled content, either as joins between data sources or as URLs
 * grouped by deployment behavior. The factory methods set the mode and choose which deployment
 * behaviors count; ForJoins and ForResources turn every behavior on. In Join mode Inspect builds
 * at most one reference per node from the content's URLs and joins. In the other modes
 * DynamicUrlIterator is given a callback that sends each URL it reports to
 * GetDynamicUrlReferences, which adds to the same list through the closure.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using System.Text;

namespace ContentManager.Inspector
{
	public class DynamicUrlInspector : IInspector
	{
		private enum Mode
		{
			Join,
			Resource,
			Deployment
		}

		private readonly bool _includeAsk;
		private readonly bool _includeCopy;
		private readonly bool _includeNetwork;
		private readonly bool _includeNetworkNoCache;
		private readonly bool _includeDownload;

		/// <summary>
		/// Not readonly because the factories set it in an object initializer, which runs after the
		/// constructor's default of Deployment.
		/// </summary>
		private Mode _mode;

		public static DynamicUrlInspector ForJoins()
		{
			return new DynamicUrlInspector(true, true, true, true, true)
			{
				_mode = Mode.Join
			};
		}

		public static DynamicUrlInspector ForResources()
		{
			return new DynamicUrlInspector(true, true, true, true, true)
			{
				_mode = Mode.Resource
			};
		}

		public static DynamicUrlInspector ForDeploymentBehaviors(bool includeAsk, bool includeCopy, bool includeNetwork, bool includeNetworkNoCache, bool includeDownload)
		{
			return new DynamicUrlInspector(includeAsk, includeCopy, includeNetwork, includeNetworkNoCache, includeDownload)
			{
				_mode = Mode.Deployment
			};
		}

		private DynamicUrlInspector(bool includeAsk, bool includeCopy, bool includeNetwork, bool includeNetworkNoCache, bool includeDownload)
		{
			_includeAsk = includeAsk;
			_includeCopy = includeCopy;
			_includeNetwork = includeNetwork;
			_includeNetworkNoCache = includeNetworkNoCache;
			_includeDownload = includeDownload;
			_mode = Mode.Deployment;
		}

		public List<ComponentReference> Inspect(ILevel node)
		{
			var references = new List<ComponentReference>();

			if(node is ScheduledContent content)
			{
				if (_mode == Mode.Join)
					references.AddRange(GetReferencesForJoin(content));
				else
					DynamicUrlIterator.IterateScheduledContentPaths(content, references, 
						new DynamicUrlIteratorCallback((url, sc, ctx, secondary) => GetDynamicUrlReferences(url, sc, references, ctx, secondary)));
			}

			return references;
		}

		private static List<ComponentReference> GetReferencesForJoin(ScheduledContent content)
		{
			var references = new List<ComponentReference>();

			// All three conditions must hold (the content is IJoinable, Urls is non-null, and
			// there is at least one join); otherwise the result is empty.
			if (content.Content is IJoinable data &&
			    content.Content.Urls != null &&
			    data.Joins.Any())
			{
				var detailBuilder = new StringBuilder();
				// Details list every URL and then every join, one per line.
				foreach (var url in content.Content.Urls)
					detailBuilder.AppendLine(url.ToString());
				foreach (var join in data.Joins)
					detailBuilder.AppendLine(join.ToString());

				var reference = new ComponentReference
				{
					ContentUniqueId = content.UniqueId,
					ReferenceContext = "Join",
					PrimaryLocationContext = data is EventListContent ? ContextType.LiveData : ContextType.Chart,
					ContextDetails = detailBuilder.ToString()
				};

				references.Add(reference);
			}
			return references;
		}

		private void GetDynamicUrlReferences(DynamicUrl url, ScheduledContent content, ICollection<ComponentReference> references, ContextType primaryContext, string secondaryContext)
		{
			// A URL with a null or empty path produces no reference.
			if (url == null || string.IsNullOrEmpty(url.Path))
				return;

			ComponentReference reference = null;
			// The label starts as the mode name and gets the behavior appended only in Deployment
			// mode, giving "DeploymentCopy" or "DeploymentNetwork (No Cache)"; in Resource mode it
			// stays "Resource".
			string refContext = _mode.ToString();
			var detailBuilder = new StringBuilder();
			detailBuilder.AppendLine($"Url: {url}");
			bool include = false;
			bool isDownloadable = false;

			// A behavior value with no case here, or whose flag is off, leaves include false, so
			// nothing is added.
			switch (url.DeploymentBehavior)
			{
				case DeploymentBehavior.CopySource:
					if (_includeCopy)
					{
						include = true;
						refContext = _mode == Mode.Deployment ? refContext + "Copy" : refContext;
						detailBuilder.AppendLine("Deployment Behavior: Copy resource to the player machine when deploying.");
					}
					break;
				case DeploymentBehavior.DownloadSource:
					if (_includeDownload)
					{
						include = true;
						isDownloadable = true;
						refContext = _mode == Mode.Deployment ? refContext + "Download" : refContext;
						detailBuilder.AppendLine("Deployment Behavior: Let player download this resource and check for updates.");
					}
					break;
				case DeploymentBehavior.UseCurrentLocation:
					// Either flag admits this case. With only the no-cache flag set, a URL whose
					// CacheData is true is skipped and one whose CacheData is false is included.
					if (_includeNetwork || (_includeNetworkNoCache && !url.CacheData))
					{
						include = true;
						isDownloadable = true;
						refContext = _mode == Mode.Deployment ? 
							refContext + (url.CacheData ? "Network" : "Network (No Cache)") : refContext;
						detailBuilder.AppendLine("Deployment Behavior: Don't copy this resource; use the network location.");
						detailBuilder.AppendLine($"Cache: {url.CacheData}");
					}
					break;
				case DeploymentBehavior.Ask:
					if (_includeAsk)
					{
						include = true;
						isDownloadable = true;
						refContext = _mode == Mode.Deployment ? refContext + "Ask" : refContext;
						detailBuilder.AppendLine("Deployment Behavior: Ask me what to do when deploying this resource.");
					}
					break;
			}

			if (include)
			{
				// Copy sources are not marked downloadable. Only the other three behaviors add an
				// update interval, and only when the content implements IUpdatable.
				if (isDownloadable)
				{
					if (content.Content is IUpdatable updatable)
						detailBuilder.AppendLine($"Update Interval: {updatable.UpdateInterval.ToString()}");
				}

				// The URL object itself is kept in Tag next to the text details.
				reference = new ComponentReference
				{
					ContentUniqueId = content.UniqueId,
					ReferenceContext = refContext,
					PrimaryLocationContext = primaryContext,
					SecondaryLocationContext = secondaryContext,
					ContextDetails = detailBuilder.ToString(),
					Tag = url
				};
			}

			if (reference != null)
				references.Add(reference);
		}
	}
}
