/*
 * Describes a document for a browser to load in one of three forms: a URI, an embedded assembly
 * resource, or literal text. The constructor used fixes ContentType, and only the fields of that
 * form are set. Only the resource form can open a stream. Equality requires the same Reload flag
 * and then compares the fields selected by this instance's ContentType.
 */
using System;
using System.IO;
using System.Reflection;
using ZalvaTro.Base;

namespace Signage.Browser
{
    public class BrowserDocumentInfo
    {
        private readonly Assembly _assembly;
        private readonly string _resourceName;
        
        public BrowserDocumentInfoContentType ContentType { get; }

        public Uri Uri { get; }

        public bool Reload { get; set; }

        public string DocumentText { get; }

        public BrowserDocumentInfo(Uri uri)
        {
            Uri = uri;
            ContentType = BrowserDocumentInfoContentType.Uri;
        }
        
        /// <summary>
        /// A null assembly throws here; the resource name is not checked until CreateStream.
        /// </summary>
        public BrowserDocumentInfo(Assembly assembly, string resourceName)
        {
            _assembly = assembly ?? throw new ArgumentNullException("assembly");
            _resourceName = resourceName;
            ContentType = BrowserDocumentInfoContentType.Stream;
        }
        
        public BrowserDocumentInfo(string documentText)
        {
            DocumentText = documentText;
            ContentType = BrowserDocumentInfoContentType.Text;
        }

        /// <summary>
        /// Opens a new resource stream on each call, owned by the caller. Calling it on a URI or
        /// text instance throws, and GetManifestResourceStream returns null when no resource has
        /// that name.
        /// </summary>
        public Stream CreateStream()
        {
            if (ContentType != BrowserDocumentInfoContentType.Stream)
                throw new InvalidOperationException("BrowserDocumentInfo: No stream to create.");
            return _assembly.GetManifestResourceStream(_resourceName);
        }

        public override bool Equals(object obj)
        {
            var other = obj as BrowserDocumentInfo;
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (Reload != other.Reload)
                return false;

            // The comparison depends on this instance's ContentType.
            switch (ContentType)
            {
                case BrowserDocumentInfoContentType.Uri:
                    // Uri's equality operator compares by value, not by reference.
                    return Uri == other.Uri;

                case BrowserDocumentInfoContentType.Stream:
                    return _assembly == other._assembly
                        && string.Equals(_resourceName, other._resourceName);

                case BrowserDocumentInfoContentType.Text:
                    return string.Equals(DocumentText, other.DocumentText);

                default:
                    throw new InvalidOperationException("BrowserDocumentInfo.Equals: Invalid content type value: " + ContentType);
            }
        }

        public override int GetHashCode()
        {
            // Hashes every field, including the unused ones, which stay null for the other content
            // types.
            return HashHelper.GetHashCode(ContentType, Uri, _assembly, _resourceName, DocumentText, Reload);
        }
    }
}
