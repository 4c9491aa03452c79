using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using static Logging;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Reads a DynamicUrl as it stands in one player context: markup in its path, headers and
    /// credentials ("{&amp;var:Name}") is evaluated, machine-attribute and date query values are
    /// filled in, and a content URL reference (contenturl://id) is replaced by the address of the
    /// content it names. The stored DynamicUrl is never changed: GetResolved works on a clone.
    /// </summary>
    public static class DynamicUrlUtil
    {
        private const char MarkupStart = '{';

        /// <summary>
        /// Returns a resolved clone, or null for a null URL. Without a context the clone keeps its
        /// markup and its query values give their own Value().
        /// </summary>
        public static DynamicUrl GetResolved(this DynamicUrl url, IPlayerContext context)
        {
            if (url == null)
            {
                return null;
            }

            var resolved = (DynamicUrl)url.Clone();

            if (context != null && resolved.IsContentUrlReference
                && resolved.TryGetContentForContentUrl(context.DataHelper, out Content content)
                && content?.DynamicUrl != null && !ReferenceEquals(content.DynamicUrl, url))
            {
                return GetResolved(content.DynamicUrl, context);
            }

            resolved.Path = ResolveText(url.Path, context);
            resolved.Username = ResolveText(url.Username, context);
            resolved.Domain = ResolveText(url.Domain, context);

            var query = new Dictionary<string, DynamicUrlValue>();
            foreach (KeyValuePair<string, DynamicUrlValue> pair in url.Query)
            {
                query[pair.Key] = pair.Value == null || pair.Value.IsStatic
                    ? pair.Value
                    : new DynamicUrlLiteral(DynamicUrlValueUtil.Value(pair.Value, context) ?? string.Empty);
            }
            resolved.Query = query;

            var headers = new Dictionary<string, string>(Event.Comparer);
            foreach (KeyValuePair<string, string> pair in url.Headers)
            {
                headers[pair.Key] = ResolveText(pair.Value, context);
            }
            resolved.Headers = headers;

            return resolved;
        }

        /// <summary>
        /// Evaluates the markup in text against the context. Text without markup, or with no
        /// context, comes back unchanged.
        /// </summary>
        private static string ResolveText(string text, IPlayerContext context)
        {
            if (context == null || string.IsNullOrEmpty(text) || text.IndexOf(MarkupStart) < 0)
            {
                return text;
            }
            return new Evaluator().Value(text, new LiveDataContainer(context));
        }

        public static string ToUrlString(this DynamicUrl url, IPlayerContext context)
        {
            return GetResolved(url, context)?.ToString();
        }

        /// <summary>
        /// The resolved address (with its query for a Get) as a URI, absolute or relative; null
        /// when it is empty or not a URI.
        /// </summary>
        public static Uri UriOrNull(this DynamicUrl url, IPlayerContext context)
        {
            string text = ToUrlString(url, context);
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out Uri uri) ? uri : null;
        }

        /// <exception cref="UriFormatException">The resolved address is empty or not a URI.</exception>
        public static Uri ToUri(this DynamicUrl url, IPlayerContext context)
        {
            return UriOrNull(url, context)
                   ?? throw new UriFormatException("Invalid URL: \"" + ToUrlString(url, context) + "\".");
        }

        public static bool IsFile(this DynamicUrl url, IPlayerContext context)
        {
            return IsFile(url, context, out _);
        }

        /// <summary>
        /// True for a local or network file path (see DynamicUrl.IsFile); uri is the resolved
        /// address, null when it is not a URI.
        /// </summary>
        public static bool IsFile(this DynamicUrl url, IPlayerContext context, out Uri uri)
        {
            uri = null;
            DynamicUrl resolved = GetResolved(url, context);
            if (resolved == null)
            {
                return false;
            }
            uri = UriOrNull(resolved, null);
            return resolved.IsFile();
        }

        public static bool IsFtp(this DynamicUrl url, IPlayerContext context)
        {
            return HasScheme(url, context, DynamicUrl.UriSchemeFtp);
        }

        public static bool IsSftp(this DynamicUrl url, IPlayerContext context)
        {
            return HasScheme(url, context, DynamicUrl.UriSchemeSftp);
        }

        private static bool HasScheme(DynamicUrl url, IPlayerContext context, string scheme)
        {
            string path = GetResolved(url, context)?.Path;
            return !string.IsNullOrEmpty(path)
                   && Uri.TryCreate(path, UriKind.Absolute, out Uri uri)
                   && string.Equals(uri.Scheme, scheme, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The query values in the context, in the URL's order.
        /// </summary>
        public static NameValueCollection QueryCollection(this DynamicUrl url, IPlayerContext context)
        {
            var result = new NameValueCollection();
            if (url != null)
            {
                foreach (KeyValuePair<string, DynamicUrlValue> pair in url.Query)
                {
                    result.Add(pair.Key, DynamicUrlValueUtil.Value(pair.Value, context));
                }
            }
            return result;
        }

        /// <summary>
        /// True when there is something to fetch: an SQL command, a content or resource address, an
        /// existing file, or an absolute address of another kind.
        /// </summary>
        public static bool CanDownload(this DynamicUrl url, IPlayerContext context)
        {
            if (DynamicUrl.IsNullOrEmpty(url))
            {
                return false;
            }
            if (url.Method == DynamicUrl.RequestMethod.Sql)
            {
                return true;
            }

            DynamicUrl resolved = GetResolved(url, context);
            if (string.IsNullOrEmpty(resolved?.Path))
            {
                return false;
            }
            if (resolved.IsCustomUrl || resolved.IsUdp)
            {
                return true;
            }
            if (resolved.IsFile())
            {
                return FindFileOrDirectory(resolved, null) != null;
            }
            Uri uri = UriOrNull(resolved, null);
            return uri != null && uri.IsAbsoluteUri;
        }

        public static string FindFile(this DynamicUrl url, IPlayerContext context)
        {
            return FindFileOrDirectory(LocalPath(url, context), context, true, false);
        }

        public static string FindFileOrDirectory(this DynamicUrl url, IPlayerContext context)
        {
            return FindFileOrDirectory(LocalPath(url, context), context, true, true);
        }

        /// <summary>
        /// The full path of an existing file or directory: the path itself, else the path under each
        /// search path (DynamicUrlSearch), else its last segment under each search path. Null when
        /// none exists. A path that is not a file path is returned as it is.
        /// </summary>
        public static string FindFileOrDirectory(string path, IPlayerContext context, bool forFile = true, bool forDirectory = true, bool logOnMissingShare = false)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            string found = DynamicUrlSearch.FindPath(path, forFile, forDirectory);
            if (found == null && logOnMissingShare && path.StartsWith(@"\\", StringComparison.Ordinal))
            {
                string share = ShareRoot(path);
                if (share != null && !Directory.Exists(share))
                {
                    Logger.Warn("Network share \"" + share + "\" of \"" + path + "\" is not reachable.");
                }
            }
            return found;
        }

        /// <summary>
        /// "\\server\share" of a UNC path, or null when the path has no share part.
        /// </summary>
        private static string ShareRoot(string uncPath)
        {
            string[] parts = uncPath.Substring(2).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length >= 2 ? @"\\" + parts[0] + @"\" + parts[1] : null;
        }

        /// <summary>
        /// The resolved path, turned into a local path when it is a file: URI.
        /// </summary>
        private static string LocalPath(DynamicUrl url, IPlayerContext context)
        {
            string path = GetResolved(url, context)?.Path;
            if (!string.IsNullOrEmpty(path) && Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                return uri.LocalPath;
            }
            return path;
        }

        public static string GetDescriptiveFileName(this DynamicUrl url, IPlayerContext context, string mimeType, string directory)
        {
            return GetDescriptiveFileName(url, context, mimeType, null, directory);
        }

        /// <summary>
        /// A file name for the URL's data in directory: the last segment of the resolved path, a
        /// hash of the whole resolved address (and of id, when given) that keeps two addresses
        /// apart, and an extension taken from the path or else from the MIME type. The same URL,
        /// context and id always give the same name.
        /// </summary>
        public static string GetDescriptiveFileName(this DynamicUrl url, IPlayerContext context, string mimeType, string id, string directory)
        {
            DynamicUrl resolved = GetResolved(url, context);
            string address = resolved?.Method == DynamicUrl.RequestMethod.Sql
                ? resolved.ConnectionString + "|" + resolved.CommandText
                : resolved?.ToString() ?? string.Empty;

            string path = resolved?.Path ?? string.Empty;
            int slash = path.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            string segment = path.Substring(slash);
            int queryStart = segment.IndexOfAny(new[] { '?', '#' });
            if (queryStart >= 0)
            {
                segment = segment.Substring(0, queryStart);
            }

            string extension = Path.GetExtension(IO.CleanFileName(segment));
            if (!IO.IsValidExtension(extension))
            {
                string fromMime = MimeType.Extension(mimeType).FirstOrDefault();
                extension = fromMime != null ? "." + fromMime : string.Empty;
            }

            string baseName = IO.CleanFileName(Path.GetFileNameWithoutExtension(segment));
            if (string.IsNullOrWhiteSpace(baseName))
            {
                baseName = "file";
            }

            string hash = Hash(address + (string.IsNullOrEmpty(id) ? string.Empty : "|" + id));
            string text = baseName + "_" + hash + (string.IsNullOrEmpty(id) ? string.Empty : "_" + IO.CleanFileName(id)) + extension;
            return IO.DetermineValidFileName(directory, text);
        }

        private static string Hash(string text)
        {
            byte[] digest = HashUtil.MD5Hash(Encoding.UTF8.GetBytes(text));
            var builder = new StringBuilder(16);
            for (int i = 0; i < 8; i++)
            {
                builder.Append(digest[i].ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Points a content URL reference at the address of the content it names and returns that
        /// content (with the contents it in turn refers to), so a deployment can take them along. A
        /// location that is no such reference, or whose content is not found, is left as it is and
        /// gives no contents.
        /// </summary>
        public static IEnumerable<Content> ReplaceContentUrlWithResolvedUrl(this DynamicUrl location, IPlayerContext context)
        {
            var referenced = new List<Content>();
            var seen = new HashSet<Guid>();
            while (location != null && context != null && location.IsContentUrlReference
                   && location.TryGetContentForContentUrl(context.DataHelper, out Content content)
                   && seen.Add(content.UniqueId))
            {
                referenced.Add(content);
                DynamicUrl target = content.DynamicUrl;
                location.Path = target?.Path ?? string.Empty;
                if (target != null)
                {
                    location.Method = target.Method;
                    location.Query = new Dictionary<string, DynamicUrlValue>(target.Query);
                }
            }
            return referenced;
        }

        /// <summary>
        /// For a content URL reference, the address of the content it names; any other text is
        /// returned unchanged.
        /// </summary>
        public static string GetResolvedContentUrlString(string value, IPlayerContext context)
        {
            if (string.IsNullOrEmpty(value) || !value.StartsWith(DynamicUrl.ContentUrlPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return value;
            }
            var location = new DynamicUrl(value);
            return ReplaceContentUrlWithResolvedUrl(location, context).Any() ? location.ToString() : value;
        }

        /// <summary>
        /// Connection settings for an ftp:// or sftp:// URL: host, port (21 or 22 by default),
        /// remote path, and the URL's credentials, which win over those written in the address.
        /// </summary>
        public static SftpConnectionProperties ToRemoteConnectionProperties(this DynamicUrl url, IPlayerContext context)
        {
            DynamicUrl resolved = GetResolved(url, context);
            string path = resolved?.Path;
            if (string.IsNullOrEmpty(path)
                || !Uri.TryCreate(path, UriKind.Absolute, out Uri uri)
                || !SftpConnectionProperties.TryParse(path, out SftpConnectionProperties result))
            {
                throw new ArgumentException("Not a remote file address: \"" + path + "\".", nameof(url));
            }

            result.Hostname = uri.Host;
            result.Path = Uri.UnescapeDataString(uri.AbsolutePath);
            if (!string.IsNullOrEmpty(resolved.Username))
            {
                result.Username = resolved.Username;
                result.Password = resolved.GetPasswordAsClearText();
            }
            return result;
        }
    }
}
