/*
 * Builds a report of dynamic URLs. Scan first mirrors the node tree as components: from the root
 * if it is a Machine, and from each playlist. Each component carries the dynamic URL references
 * that DynamicUrlInspector finds on its node. BuildTree then gathers every reference, keys each
 * one by its path without the query string, and regroups them into folder components that hold
 * resource child components. The result replaces Components.
 */
using ContentManager.DataModel;

namespace ContentManager.Inspector;

[Serializable]
public class UrlReportCategory : ReportCategory
{
	private ILevel _rootNode;
	private List<Playlist> _playlists;
	private DynamicUrlInspector _dynamicUrlInspector;

	public UrlReportCategory() {}

	public UrlReportCategory(ILevel rootNode, List<Playlist> playlists)
	{
		_rootNode = rootNode;
		_playlists = playlists;
		// The report is filled in as soon as it is constructed.
		Scan();
	}

	[System.Xml.Serialization.XmlIgnore]
	public override string DisplayName => "Dynamic URLs";

	public void Scan()
	{
		_dynamicUrlInspector = DynamicUrlInspector.ForResources();

		var origComponents = new List<Component>();
		// A root that is not a Machine adds no components of its own; only the playlists are
		// walked.
		if (_rootNode is Machine)
		{
			origComponents.AddRange(Inspect(_rootNode, null));
		}
		foreach (Playlist p in _playlists)
		{
			origComponents.AddRange(Inspect(p, null));
		}
		Components = BuildTree(origComponents);
	}

	/// <summary>
	/// Only the top call, with a null parent, puts its component into the returned list. Deeper
	/// calls attach to their parent, and their own return values are dropped.
	/// </summary>
	private List<Component> Inspect(ILevel node, Component parentComponent)
	{
		var components = new List<Component>();
		var component = new Component(node);
		if (parentComponent == null)
		{
			components.Add(component);
		}
		else
		{
			parentComponent.Components.Add(component);
		}
		component.AttachReferences(_dynamicUrlInspector.Inspect(node));
		foreach (ILevel n in node.Nodes)
		{
			Inspect(n, component);
		}
		return components;
	}

	private List<Component> BuildTree(List<Component> origComponents)
	{
		var resultComponents = new List<Component>();

		var dynamicUrlComponentRefs = new List<ComponentReference>();
		foreach (Component c in origComponents)
		{
			dynamicUrlComponentRefs.AddRange(c.AggregateReferences());
		}
		// Keys are handled in sorted order, so a folder made from an earlier key can absorb later
		// keys through the prefix check below.
		var urlReferences = new SortedDictionary<string, List<ComponentReference>>();
		foreach (ComponentReference r in dynamicUrlComponentRefs)
		{
			if (r.Tag is DynamicUrl du)
			{
				string path = du.Path;
				// Query strings are dropped so that "x.png?v=1" and "x.png?v=2" fall into one
				// entry.
				string pathMinusQs = GetPathMinusQueryString(path);
				if (!urlReferences.ContainsKey(pathMinusQs))
				{
					urlReferences.Add(pathMinusQs, new List<ComponentReference>());
				}
				urlReferences[pathMinusQs].Add(r);
			}
		}

		foreach (KeyValuePair<string, List<ComponentReference>> kvp in urlReferences)
		{
			string resourcePart;
			string folderPart = GetPathMinusResource(kvp.Key, out resourcePart);

			Component folder = null;
			foreach (Component c in resultComponents)
			{
				// The first existing folder whose name is a case-insensitive prefix wins; the
				// remaining folder text is kept in front of the resource. Example: "/a/" then
				// "/a/b/x.png" files b/x.png under "/a/".
				if (folderPart.StartsWith(c.Name, StringComparison.OrdinalIgnoreCase))
				{
					folder = c;
					int len = c.Name.Length;
					folderPart = folderPart.Substring(len, folderPart.Length - len);
					resourcePart = folderPart + (resourcePart.Length > 0 ? resourcePart.Substring(1) : resourcePart);
					break;
				}
			}
			// When no existing folder is a prefix, the path's own folder part becomes a new
			// top-level folder.
			if (folder == null)
			{
				folder = new Component(folderPart);
				resultComponents.Add(folder);
			}

			// Removes one leading separator. For example, "/x.png" from GetPathMinusResource
			// becomes "x.png".
			if (resourcePart != null && resourcePart.Length > 0)
			{
				resourcePart = resourcePart.Substring(0, 1).Equals("/") || resourcePart.Substring(0, 1).Equals("\\") ? resourcePart.Substring(1, resourcePart.Length - 1) : resourcePart;
			}
			// A path with nothing after its folder puts its references directly on the folder.
			if (string.IsNullOrWhiteSpace(resourcePart))
			{
				folder.References.AddRange(kvp.Value);
			}
			else
			{
				var resourceComponent = new Component(resourcePart) { References = kvp.Value };
				folder.Components.Add(resourceComponent);
			}
		}
		return resultComponents;
	}

	/// <summary>
	/// Only the text after the last '?' is cut off.
	/// </summary>
	private string GetPathMinusQueryString(string path)
	{
		if (path.Contains("?"))
		{
			int idx = path.LastIndexOf('?');
			if (idx >= 0)
			{
				return path.Substring(0, idx);
			}
		}
		return path;
	}

	/// <summary>
	/// Splits at the last '/', and falls back to '\' only when the path has no '/'. "/a/b/x.png"
	/// gives folder "/a/b/" and resource "/x.png", with the separator kept on both parts. A path
	/// with no separator is returned whole, with an empty resource.
	/// </summary>
	private string GetPathMinusResource(string path, out string resourcePart)
	{
		if (path.Contains("/"))
		{
			int idx = path.LastIndexOf('/');
			if (idx >= 0)
			{
				resourcePart = path.Substring(idx, path.Length - idx);
				return path.Substring(0, idx) + "/";
			}
		}
		else if (path.Contains("\\"))
		{
			int idx = path.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase);
			if (idx >= 0)
			{
				resourcePart = path.Substring(idx, path.Length - idx);
				return path.Substring(0, idx) + "\\";
			}
		}
		resourcePart = string.Empty;
		return path;
	}
}
