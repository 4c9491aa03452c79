/*
 * Exposes the outcome of a cached document download and turns it into local copies. Header values
 * come straight from the underlying DynamicUrlDownloadResult. On a not-modified response, the
 * last-modified date and MIME type are reported as null. The file names (local name, desired
 * extension, unique and legacy cache names) are worked out lazily by the nested ComputedPaths on
 * first use, and only once. CreateTemporaryCopy and CreatePermanentCopy both mark the downloader's
 * temp file as retained, so the copy can outlive the downloader's cleanup.
 */
using System;
using System.Data;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.Cache
{
    public class CachedDocumentDownloadResult
    {
        internal CachedDocumentDownloadResult(DynamicUrlDownloadResult urlResult, string localCopyDirectory, StrategyInfo strategyInfo)
        {
            _urlResult = urlResult ?? throw new ArgumentNullException(nameof(urlResult));
            // Lazy defers the file-name work, which may call into the context, until
            // DesiredExtension, IsFromContentDisposition or CreatePermanentCopy first needs it.
            // The result is then cached for later calls.
            _computedPaths = new Lazy<ComputedPaths>(() => new ComputedPaths(_urlResult, localCopyDirectory, strategyInfo));
        }
        
        public DynamicUrl DynamicUrl => _urlResult.DynamicUrl;
        
        public string ETag => _urlResult.ETag;
        
        public bool NotModified => _urlResult.NotModified;
        
        /// <summary>
        /// A not-modified response carries no new content, so its date and MIME type are
        /// suppressed. That keeps a copy made from it from overwriting stored metadata with stale
        /// or empty values.
        /// </summary>
        public DateTime? LastModifiedDate => NotModified ? null : _urlResult.LastModifiedDate;

        public string MimeType => NotModified ? null : _urlResult.MimeType;

        public Stream Stream => _urlResult.Stream;
        
        public IDataReader Reader => _urlResult.Reader;
        
        public string TempPath => _urlResult.TempPath;
        
        public string DesiredExtension => _computedPaths.Value.DesiredExtension;
        
        public bool IsFromContentDisposition => _computedPaths.Value.IsFromContentDisposition;
        
        /// <summary>
        /// Builds the cache file name from the resolved URL and context. The strategy's desired
        /// size is used as a distinguishing id, so the same URL cached at two sizes gets two names.
        /// With no strategy or no size, the id is the empty string.
        /// </summary>
        public static string GetUniqueFileName(DynamicUrl resolvedUrl, StrategyInfo strategyInfo, IPlayerContext playerContext, string directory)
        {
            string id = strategyInfo?.DesiredSize?.ToSimpleString() ?? string.Empty;
            return DynamicUrlUtil.GetDescriptiveFileName(resolvedUrl, playerContext, null, id, directory);
        }

        /// <summary>
        /// Same naming without any size id. It gives the older name, so a file cached under the
        /// previous scheme can still be found.
        /// </summary>
        public static string GetLegacyUniqueFileName(DynamicUrl resolvedUrl, IPlayerContext playerContext, string directory)
        {
            return DynamicUrlUtil.GetDescriptiveFileName(resolvedUrl, playerContext, null, directory);
        }

        public bool CanCreateTemporaryCopy => !string.IsNullOrEmpty(TempPath);

        /// <summary>
        /// Works only when the downloader left a temp file, and throws InvalidOperationException
        /// otherwise, so check CanCreateTemporaryCopy first.
        /// </summary>
        public TemporaryLocalCopy CreateTemporaryCopy()
        {
            if (string.IsNullOrEmpty(TempPath))
            {
                throw new InvalidOperationException(
                    "CachedDocumentDownloadResult: downloader result does not have a temp path.");
            }

            // Retaining the temp file stops the downloader from deleting it on cleanup, which
            // would leave the copy pointing at a missing file.
            _urlResult.RetainTempFile();
            
            return new TemporaryLocalCopy(
                TempPath,
                LastModifiedDate,
                ETag,
                DesiredExtension,
                MimeType);
        }

        /// <summary>
        /// Chooses the file to back the copy in three ways. An existing temp file is used as is and
        /// retained. A FileStream's own file is used, not marked as temp, after the stream is
        /// closed to release the handle. Any other stream is copied into a new randomly named file
        /// in the system temp directory, marked as temp. The name and path info computed by
        /// ComputedPaths go along with it.
        /// </summary>
        public PermanentLocalCopy CreatePermanentCopy(bool independentFileRequired)
        {
            ComputedPaths paths = _computedPaths.Value;

            string path;
            bool isTemp;
            if (!string.IsNullOrEmpty(TempPath))
            {
                path = TempPath;
                isTemp = true;
                
                // Don't delete the temp file when the downloader is cleaned up.
                _urlResult.RetainTempFile();
            }
            else if(Stream is FileStream maybeFile)
            {
                path = maybeFile.Name;
                isTemp = false;
                Stream.Close();
            }
            else
            {
                // Stream will be copied into a file.
                path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                isTemp = true;
                
                using Stream outputStream = new FileStream(path, FileMode.Create);
                // The stream is copied from its current position, and the using declaration closes
                // the output file before the copy object is built.
                Stream.CopyTo(outputStream);
            }
            
            return new PermanentLocalCopy(
                independentFileRequired,
                paths.LocalFileName,
                paths.PathInfo,
                paths.LegacyPathInfo,
                path,
                isTemp,
                LastModifiedDate,
                ETag,
                paths.DesiredExtension,
                MimeType);
        }

        /// <summary>
        /// Derives all names once per result. The local file name decides the desired extension,
        /// which is then applied to both the unique and legacy path infos.
        /// </summary>
        private class ComputedPaths
        {
            public ComputedPaths(DynamicUrlDownloadResult urlResult, string localCopyDirectory, StrategyInfo strategyInfo)
            {
                LocalFileName = GenerateLocalFileName(urlResult, localCopyDirectory, out bool isFromContentDisposition);
                IsFromContentDisposition = isFromContentDisposition;
                DesiredExtension = Path.GetExtension(LocalFileName);

                string uniqueFileName = GetUniqueFileName(urlResult.DynamicUrl, strategyInfo, urlResult.Context,
                    localCopyDirectory);
                PathInfo = new CachedDocumentPathInfo(uniqueFileName, localCopyDirectory, DesiredExtension);

                string legacyUniqueFileName =
                    GetLegacyUniqueFileName(urlResult.DynamicUrl, urlResult.Context, localCopyDirectory);
                // A legacy path is kept only when it exists and differs from the new unique name
                // ignoring case. Otherwise LegacyPathInfo stays null and there is no second
                // location to check.
                if (!string.IsNullOrWhiteSpace(legacyUniqueFileName) &&
                    !string.Equals(uniqueFileName, legacyUniqueFileName, StringComparison.OrdinalIgnoreCase))
                {
                    LegacyPathInfo = new CachedDocumentPathInfo(legacyUniqueFileName, localCopyDirectory, DesiredExtension);
                }
            }
            
            public string DesiredExtension { get; }
            
            public bool IsFromContentDisposition { get; }
            
            public string LocalFileName { get; }
            
            public CachedDocumentPathInfo PathInfo { get; }
            
            public CachedDocumentPathInfo LegacyPathInfo { get; }
            
            private static string GenerateLocalFileName(DynamicUrlDownloadResult urlResult, string localDirectory,
                out bool isFromContentDisposition)
            {
                // A server-supplied Content-Disposition name wins when it is not blank. Otherwise
                // a descriptive name is derived from the URL. Either way, the name is passed
                // through DetermineValidFileName for the target directory.
                string name = urlResult.FileNameFromContentDisposition();
                isFromContentDisposition = !string.IsNullOrWhiteSpace(name);

                if (!isFromContentDisposition)
                {
                    name = urlResult.GetDescriptiveFileName(localDirectory);
                }
                
                return ContentManager.Util.IO.DetermineValidFileName(localDirectory, name);
            }
        }
        
        private readonly DynamicUrlDownloadResult _urlResult;
        private readonly Lazy<ComputedPaths> _computedPaths;
    }
}
