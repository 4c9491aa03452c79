/*
 * Reads and writes a small XML sidecar shortcut that points a cache entry at the file holding its
 * content, with the MIME type and ETag. The shortcut file's path is recorded on load or save.
 */
using ContentManager.Util;

#nullable enable

namespace ZALVATRO.PlayerCache;

internal class CachedDocumentLink
{
	public static readonly string DefaultExtension = ".idslnk";

	private CachedDocumentLinkData _data = new CachedDocumentLinkData();

	public string? Path { get; private set; }

	public string? MimeType
	{
		get
		{
			return _data.MimeType;
		}
		set
		{
			_data.MimeType = value;
		}
	}

	public string? ETag
	{
		get
		{
			return _data.ETag;
		}
		set
		{
			_data.ETag = value;
		}
	}

	public string Target
	{
		get
		{
			// A missing target reads as an empty string and surrounding whitespace is trimmed, so
			// callers need only test for empty.
			return (_data.Target ?? string.Empty).Trim();
		}
		set
		{
			_data.Target = value;
		}
	}

	public CachedDocumentLink()
	{
	}

	public CachedDocumentLink(string path)
	{
		// Loading happens in the constructor, so any read or parse error from the serializer
		// reaches the caller.
		Load(path);
	}

	private void Load(string path)
	{
		CachedDocumentLinkData data = new XmlSerializer<CachedDocumentLinkData>().FromFile(path);
		_data = data;
		Path = path;
	}

	public void Save(string path)
	{
		new XmlSerializer<CachedDocumentLinkData>().ToFile(_data, path);
		Path = path;
	}
}

/// <summary>
/// Plain data shape that is serialized to XML; its property names define the file's format.
/// </summary>
[System.Serializable]
public class CachedDocumentLinkData
{
	public string? Target { get; set; }

	public string? MimeType { get; set; }

	public string? ETag { get; set; }
}
