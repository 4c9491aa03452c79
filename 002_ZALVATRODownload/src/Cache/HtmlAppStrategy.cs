/*
 * Expands a downloaded zip archive into a per-URL directory under Paths.LocalAppsPath, then
 * returns the path of its entry HTML page as the loaded content. Any existing directory for the
 * same name is removed first. The archive is checked with ZipUtil.IsZipArchiveValid before
 * extraction, and it is rejected with a SecurityException when the check fails. Every failure is
 * caught and logged, and IndexFilePath is returned instead of the exception propagating.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.Download.Cache
{
    public class HtmlAppStrategy : BaseStrategy
    {
        public string IndexFilePath { get; private set; }

        public override object LoadFromStream(Stream stream, DynamicUrl dynamicUrl)
        {
            // The directory name comes from the URL's hash code, so loading the same URL again
            // targets the same directory. That is why an existing directory is deleted before
            // extracting.
            string appName = "HtmlApp_" + dynamicUrl.GetHashCode();
            
            try
            {
                string tmpDirPath = Path.Combine(Paths.LocalAppsPath, appName);
                
                // Delete directory, if it exists.
                if (Directory.Exists(tmpDirPath))
                {
                    IndexFilePath = null; // No suitable file.
                    try
                    {
                        // A failed delete is only logged, and extraction is still attempted into
                        // the existing directory.
                        Directory.Delete(tmpDirPath, true);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.WarnFormat($"Error deleting existing HTML app directory at \"{tmpDirPath}\".", ex);
                    }
                }
                
                using (var zipArchive = new ZipArchive(stream))
                {
                    // Check that the archive is secure before extracting.
                    if (!ZipUtil.IsZipArchiveValid(zipArchive))
                    {
                        throw new SecurityException(
                            $"Zip archive at \"{dynamicUrl}\" for HTML app is determined to pose a security threat.");
                    }

                    // Extraction runs only after validation, while the archive is still open. The
                    // using block then closes the archive, and with it the downloaded stream.
                    zipArchive.ExtractToDirectory(tmpDirPath);
                }

                string indexFileName = FindIndexFile(tmpDirPath);
                if (indexFileName is null)
                {
                    Logging.Logger.Warn($"HtML app \"{dynamicUrl}\" appears to be invalid as no entry page was found.");
                }
                else
                {
                    IndexFilePath = Path.Combine(tmpDirPath, indexFileName);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected error while expanding HTML app.", ex);
                return IndexFilePath;
            }
            
            return IndexFilePath;
        }
        
        /// <summary>
        /// Find file named index.html or index.htm. If not existing, find
        /// any html file. If not existing, returns null.
        /// </summary>
        /// <param name="outputDirectory">Directory path.</param>
        /// <returns>File name (not path) or null if output directory contains
        /// no file that we consider an expected index file.</returns>
        public static string FindIndexFile(string outputDirectory)
        {
            // One pass picks an index.htm or index.html, stopping at once when it finds one.
            // Otherwise it keeps the first .htm or .html file enumerated. Matching ignores case.
            // Trace: with about.html and then INDEX.HTM, about.html is remembered first and then
            // replaced by INDEX.HTM. With only a.txt, the result is null.
            string bestMatch = null;
            foreach (string fileName in Directory.GetFiles(outputDirectory))
            {
                string withoutExtension = Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant();
                string extension = Path.GetExtension(fileName).ToLowerInvariant();

                if (withoutExtension == "index")
                {
                    if (extension == ".htm" || extension == ".html")
                    {
                        // Found it and cannot get any better.
                        bestMatch = Path.GetFileName(fileName);
                        break;
                    }
                }

                if (extension == ".htm" || extension == ".html")
                {
                    if (bestMatch == null)
                    {
                        bestMatch = Path.GetFileName(fileName);
                    }
                }
            }
            
            return bestMatch;
        }
    }
}
