using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZALVATRO.PlayerCache;

namespace ZalvaTro.UtilWpf.ViewModels.Fonts
{
    /// <summary>
    /// Font utility used as part of the dialog font setup.
    /// </summary>
    public static class FontUtil
    {
        /// <summary>
        /// Set through RegisterDownloader. While it is null, NeedDownloadFonts returns false and
        /// remote fonts are used by family name only.
        /// </summary>
        private static IFontDownloader? _downloader;

        /// <summary>
        ///     Add the custom fonts to the font family collection.
        /// </summary>
        /// <param name="fonts"></param>
        /// <param name="context">    </param>
        /// <param name="downloadService">Service used to perform file downloads.</param>
        /// <param name="progressAction">        </param>
        /// <param name="cancellationToken">      </param>
        public static async Task AddCustomFontFamilies(ICollection<FontFamilyExtended> fonts,
                                                       IPlayerContext context,
                                                       IPlayerDownloadService downloadService,
                                                       IProgress<int> progressAction,
                                                       CancellationToken cancellationToken)
        {
            // Without a context or channel, nothing is added and no progress is reported.
            if (context?.Channel == null)
            {
                return; // no channel, skip
            }

            IEnumerable<CustomFont> customFonts = context.GetCustomFonts();

            // Counted once before the loop. With zero fonts the loop body never runs, so the
            // division below never sees zero.
            int count = customFonts.Count();

            int currentItem = 0;

            foreach (CustomFont font in customFonts)
            {
                // Checked only between fonts. Cancelling throws out of the method and leaves the
                // fonts added so far in the collection.
                cancellationToken.ThrowIfCancellationRequested();

                CustomFont? customFont = font;

                // An entry without a family name is resolved from its URL: the file is located or
                // downloaded and the name read from the font itself.
                if (string.IsNullOrWhiteSpace(font.Family))
                {
                    Uri? customFontUri = await GetCustomFontUriAsync(font.FontUrl,
                                                                     null,
                                                                     context,
                                                                     downloadService,
                                                                     cancellationToken);
                    customFont = CreateCustomFont(customFontUri, font.FontUrl);
                }

                // Remove existing from collection before add.
                FontFamilyExtended? existingFamily = fonts.FirstOrDefault(f => f is not null && string.Equals(f.DisplayName, customFont.Family, StringComparison.CurrentCultureIgnoreCase));
                // Matching is by display name ignoring case, so a custom font replaces an entry of
                // the same name instead of duplicating it. The old entry is removed even if
                // creating the new family fails below.
                if (existingFamily != null)
                    fonts.Remove(existingFamily);

                // A font whose glyph could not be read has a null family and is skipped, but it
                // still counts toward progress.
                if (customFont.Family != null)
                {
                    try
                    {
                        FontFamilyExtended fontFamily = await CreateFontFamilyAsync(customFont, context);
                        fonts.Add(fontFamily);
                    }
                    catch (Exception ex)
                    {
                        // A failure for one font is logged and the loop continues with the rest.
                        Logging.Logger.Warn(
                            $"Unable to add custom font {{{customFont}}} to list of fonts.",
                            ex);
                    }
                }

                currentItem++;
                // Example: the third of eight fonts reports 3*100/8 = 37. The last one always
                // reports 100.
                var percentComplete = currentItem * 100 / count;

                progressAction.Report(percentComplete);
            }
        }

        /// <summary>
        /// Test for any fonts that still need downloaded.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool NeedDownloadFonts(IPlayerContext context)
        {
            bool needsDownloading = false;

            if (_downloader != null)
            {
                if (context?.Channel != null)
                {
                    IEnumerable<CustomFont> customFonts = context.GetCustomFonts();
                    foreach (CustomFont customFont in customFonts)
                    {
                        // True as soon as one font has a URL that is not a local file. Local-file
                        // fonts never count.
                        if (!DynamicUrl.IsNullOrEmpty(customFont.FontUrl) &&
                            !DynamicUrlUtil.IsFile(customFont.FontUrl, context))
                        {
                            needsDownloading = true;
                            break;
                        }
                    }
                }
            }

            return needsDownloading;
        }

        public static GlyphTypeface? GetGlyph(string filePath)
        {
            GlyphTypeface? glyph = null;

            // The file is read fully into memory and exposed as a pack URI part, so the typeface
            // reads from the package rather than from filePath.
            using (var package = new MemoryPackage())
            {
                using (var stream = new MemoryStream(File.ReadAllBytes(filePath)))
                {
                    Uri partUri = package.CreatePart(stream);

                    // Must be created before DeletePart and Dispose remove the part and unregister
                    // the package.
                    glyph = new GlyphTypeface(partUri);

                    package.DeletePart(partUri);
                }
            }

            return glyph;
        }

        private static async Task<Uri?> GetCustomFontUriAsync(DynamicUrl? location,
                                                              string? uploadedFilePath,
                                                              IPlayerContext context,
                                                              IPlayerDownloadService downloadService,
                                                              CancellationToken cancelToken)
        {
            Uri? result = null;

            // Precedence: a local-file location first, then an uploaded path, then a download. An
            // unparsable local location is logged at debug level and yields null.
            if (DynamicUrlUtil.IsFile(location, context))
            {
                // Must do an unsafe "upload." Location is a 
                // local file.

                try
                {
                    result = new Uri(DynamicUrlUtil.ToUri(location, context).AbsoluteUri);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Debug($"Invalid font URL entered \"{location}\".",
                                         ex);
                }
            }
            else if (!string.IsNullOrEmpty(uploadedFilePath))
            {
                // A relative or malformed path throws here; unlike the file branch, this is not
                // caught.
                result = new Uri(uploadedFilePath);
            }
            else if (!DynamicUrl.IsNullOrEmpty(location))
            {
                string? localPath = await DownloadFileAndSaveAsync(DynamicUrlUtil.GetResolved(location, context),
                                                                   context,
                                                                   downloadService,
                                                                   cancelToken);

                // A failed or cancelled download gives a null path, which leaves the result null.
                if (!string.IsNullOrEmpty(localPath))
                    Uri.TryCreate(localPath, UriKind.Absolute, out result);
            }

            return result;
        }

        /// <summary>
        /// Download the file downloaded to the destination location. This method does NOT remove existing or throw any exceptions.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="context"></param>
        /// <param name="downloadService">Service used to perform file downloads.</param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        private static async Task<string?> DownloadFileAndSaveAsync(DynamicUrl url,
                                                                    IPlayerContext context,
                                                                    IPlayerDownloadService downloadService,
                                                                    CancellationToken cancelToken)
        {
            string? result = null;

            // An empty URL returns null without creating a downloader.
            if (DynamicUrl.IsNullOrEmpty(url))
                return result;

            DynamicUrlDownloadResult? downloadResult = null;

            using (var downloader = new DynamicUrlDownloader(
                       url,
                       context,
                       downloadService))
            {
                try
                {
                    // Cancellation and any other exception are caught below, so callers only ever
                    // see a null path.
                    downloadResult = await downloader.ExecuteAsync(cancelToken);

                    if (downloadResult != null && (downloadResult.Stream != null || downloadResult.TempPath != null))
                    {
                        // Generate random file name to prevent overwriting existing file.
                        string tempFile = Guid.NewGuid().ToString();

                        // To use file typing, add extension after random ID.
                        string? extension = Path.GetExtension(downloadResult.LocalFileName());
                        if (!string.IsNullOrWhiteSpace(extension)) tempFile += extension;

                        // Written to the user's temp folder and not removed here; each call
                        // creates a new file.
                        string destPath = Path.Combine(Path.GetTempPath(), tempFile);

                        // DynamicUrlDownloadResult.Stream is never null AND NeedsTempFile
                        // == true... in other words you cannot have both at
                        // same time.
                        if (downloadResult.Stream != null)
                        {
                            // Use memory stream when getting results for network replies.
                            using (var tempFileStream = new FileStream(destPath, FileMode.Create))
                                downloadResult.Stream.CopyTo(tempFileStream);
                        }
                        else if (downloadResult.TempPath != null)
                        {
                            // Use temp file when saving to tmp.
                            File.Copy(downloadResult.TempPath, destPath);
                        }

                        // Set only after the copy completes. An exception during the copy leaves
                        // the result null but can leave a partial file behind.
                        result = destPath;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Consume exceptions related to ordered cancels.
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(
                        "Unexpected exception while downloading file.",
                        ex);
                }
            }

            return result;
        }

        /// <summary>
        /// On any failure the returned font carries only FontUrl with a null Family, which
        /// AddCustomFontFamilies then skips.
        /// </summary>
        private static CustomFont CreateCustomFont(Uri? customFontUri, DynamicUrl? fontUrl)
        {
            GlyphTypeface? glyph = null;

            if (customFontUri != null && !DynamicUrl.IsNullOrEmpty(fontUrl))
                try
                {
                    // Reading throws for a missing or invalid font file.
                    glyph = GetGlyph(customFontUri.LocalPath);
                }
                catch
                {
                    // The user is told and loading continues with a CustomFont that has no family.
                    MessageBox.Show($"Unable to load font from \"{fontUrl}\". Check the URL and try again.",
                                    "Error loading font");
                }

            var customFont = new CustomFont
                             {
                                 FontUrl = fontUrl,
                             };

            if (glyph != null)
            {
                // Stored as text; FontStyleFromText, FontWeightFromText and FontStretchFromText
                // turn them back into values.
                customFont.Style = glyph.Style.ToString();
                customFont.Stretch = glyph.Stretch.ToString();
                customFont.Weight = glyph.Weight.ToString();

                // Takes the first Win32 family name whatever its culture. An empty set gives "",
                // which is not null, so the caller still tries to add it.
                if (glyph.Win32FamilyNames.Count >= 1) customFont.Family = glyph.Win32FamilyNames.First().Value;
                else customFont.Family = "";
            }

            return customFont;
        }

        /// <summary>
        /// Clean of the family name. For example, <c>./#opensans</c> returns <c>opensans</c>.
        /// </summary>
        /// <param name="familyName"></param>
        /// <returns></returns>
        public static string? CleanFamilyName(string? familyName)
        {
            // Null and "" are returned unchanged.
            if (string.IsNullOrEmpty(familyName))
                return familyName;

            if (familyName.Contains("#"))
            {
                // Keeps everything after the last '#', e.g. "C:/fonts/#A#B" gives "B" and "./#"
                // gives "".
                int index = familyName.LastIndexOf('#') + 1;
                return familyName.Substring(index, familyName.Length - index);
            }

            return familyName;
        }

        public static void RegisterDownloader(IFontDownloader downloader)
        {
            // Replaces any earlier downloader. The field is static, so the change applies to every
            // later call.
            _downloader = downloader;
        }

        private static FontFamilyExtended CreateFontFamily(CustomFont font,
                                                           IPlayerContext context)
        {
            ArgumentNullException.ThrowIfNull(font, nameof(font));
            // A name without a URL is used as an installed family, with no file lookup or
            // download.
            if (font.FontUrl == null && !string.IsNullOrWhiteSpace(font.Family))
            {
                // Hmmmmm. This appears to be a system font.
                return new FontFamilyExtended(font.Family);
            }

            string? downloadedPath;

            // Local-file URLs never go through the downloader. If no path comes back, the name
            // helper below returns null.
            if (DynamicUrlUtil.IsFile(font.FontUrl, context)) downloadedPath = DynamicUrlUtil.FindFile(font.FontUrl, context);
            else if (_downloader != null)
            {
                try
                {
                    downloadedPath = _downloader.Retrieve(font, context);
                }
                catch (Exception ex)
                {
                    // If retrieval fails and a family name is known, that name is used instead.
                    // Without a name, the error is logged and rethrown.
                    if (!string.IsNullOrWhiteSpace(font.Family))
                    {
                        Logging.Logger.Warn(
                            $"Error retrieving font from \"{font.FontUrl}\". Font fanily \"{font.Family}\" is known however.",
                            ex);

                        // The font exists on this system but the URL is not valid.
                        return new FontFamilyExtended(font.Family);
                    }

                    Logging.Logger.Error(
                        $"Error retrieving font from \"{font.FontUrl}\".",
                        ex);
                    throw;
                }
            }
            else
            {
                Logging.Logger.Debug("Font downloader is null.");

                return new FontFamilyExtended(font.Family);
            }

            return CreateFontFamily(font.Family, downloadedPath);
        }

        /// <summary>
        /// Follows the same rules as CreateFontFamily, with retrieval awaited; keep both in step.
        /// </summary>
        private static async Task<FontFamilyExtended> CreateFontFamilyAsync(CustomFont font,
                                                                            IPlayerContext context)
        {
            ArgumentNullException.ThrowIfNull(font, nameof(font));
            if (font.FontUrl == null && !string.IsNullOrWhiteSpace(font.Family))
            {
                // Hmmmmm. This appears to be a system font.
                return new FontFamilyExtended(font.Family);
            }

            string? downloadedPath;

            if (DynamicUrlUtil.IsFile(font.FontUrl, context)) downloadedPath = DynamicUrlUtil.FindFile(font.FontUrl, context);
            else if (_downloader != null)
            {
                try
                {
                    downloadedPath = await _downloader.RetrieveAsync(font, context);
                }
                catch (Exception ex)
                {
                    if (!string.IsNullOrWhiteSpace(font.Family))
                    {
                        Logging.Logger.Warn(
                            $"Error retrieving font from \"{font.FontUrl}\". Font fanily \"{font.Family}\" is known however.",
                            ex);

                        // The font exists on this system but the URL is not valid.
                        return new FontFamilyExtended(font.Family);
                    }

                    Logging.Logger.Error(
                        $"Error retrieving font from \"{font.FontUrl}\".",
                        ex);
                    throw;
                }
            }
            else
            {
                Logging.Logger.Debug("Font downloader is null.");

                return new FontFamilyExtended(font.Family);
            }
            
            return CreateFontFamily(font.Family, downloadedPath);
        }

        /// <summary>
        /// Builds a name of the form "&lt;directory&gt;/#&lt;family&gt;", so WPF looks the family
        /// up among the font files in that directory.
        /// </summary>
        private static FontFamilyExtended? CreateFontFamily(string? familyName, string? urlString)
        {
            // Font families with a unique name are created here. This allows
            // custom fonts to function and an ID is part of the familyName so
            // that we know which font to use.
            //
            // Font Family name format:
            //      /C:/Users/TestUser/Downloads/#ShockDrop - Unlimited AOE

            string? path = Path.GetDirectoryName(urlString);

            if (path != null)
            {
                // A comma in a WPF family name separates fallback families, so commas in the
                // directory are doubled, e.g. "C:\a,b" becomes "C:\a,,b\#Name".
                familyName = Path.Combine(path.Replace(",", ",,"), "#" + familyName);

                return new FontFamilyExtended(familyName);
            }

            // A null, empty or root-only urlString has no directory and gives null.
            return null;
        }

        /// <summary>
        ///     Convert a custom font family stored in the select <paramref name="context"></paramref> into
        ///     a <see cref="FontFamily"></see>, retrieving the custom font family if necessary, and
        ///     return the full font name.
        /// </summary>
        /// <param name="familyName"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static string QualifyFamilyName(string familyName, IPlayerContext context)
        {
            FontFamilyExtended? font = null;

            if (context?.Channel != null)
            {
                // Only the first case-insensitive name match is used.
                CustomFont? customFont = context.GetCustomFonts().FirstOrDefault(f => string.Equals(f.Family, familyName, StringComparison.CurrentCultureIgnoreCase));

                if (customFont != null)
                {
                    // OK we have an existing custom font with that name...
                    // attempt to construct a custom TT font family for
                    // customFont.

                    font = CreateFontFamily(customFont, context);
                }
            }

            // font will be null is above fails, or it won't even be tried if
            // no custom font by the familyName exists.
            return font != null ? font.Source : familyName;
        }

        /// <summary>
        /// Null, empty or unparsable text gives null; a parse failure is only logged.
        /// </summary>
        public static TextDecorationCollection? TextDecorationsFromText(string text)
        {
            TextDecorationCollection? decorations = null;

            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    decorations = TextDecorationCollectionConverter.ConvertFromString(text);
                }
                catch (Exception ex)
                {
                    // Not aborting because this will handle it and supply a
                    // default. May not be desired in all cases... but this is
                    // not critical because we do not guarantee searchability
                    // or persistance here.
                    Logging.Logger.Warn(
                        "FontUtil: Could not convert TextDecorations text \"" + text + "\". Ignoring.",
                        ex);
                }
            }

            return decorations;
        }

        public static FontWeight FontWeightFromText(string text)
        {
            // Null, empty or unparsable text yields Normal instead of an error.
            FontWeight result = FontWeights.Normal;

            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    result = (FontWeight) new FontWeightConverter().ConvertFromString(text);
                }
                catch (Exception ex)
                {
                    // Not aborting because this will handle it and supply a
                    // default. May not be desired in all cases... but this is
                    // not critical because we do not guarantee searchability
                    // or persistance here.
                    Logging.Logger.Warn(
                        "FontUtil: Could not convert FontWeight text \"" + text + "\". Ignoring.",
                        ex);
                }
            }

            return result;
        }

        public static FontStyle FontStyleFromText(string text)
        {
            // Null, empty or unparsable text yields Normal.
            FontStyle result = FontStyles.Normal;

            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    result = (FontStyle) new FontStyleConverter().ConvertFromString(text);
                }
                catch (Exception ex)
                {
                    // Not aborting because this will handle it and supply a
                    // default. May not be desired in all cases... but this is
                    // not critical because we do not guarantee searchability
                    // or persistance here.
                    Logging.Logger.Warn(
                        "FontUtil: Could not convert FontStyle text \"" + text + "\". Ignoring.",
                        ex);
                }
            }

            return result;
        }

        public static FontStretch FontStretchFromText(string text)
        {
            // Null, empty or unparsable text yields Normal.
            FontStretch result = FontStretches.Normal;

            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    result = (FontStretch) new FontStretchConverter().ConvertFromString(text);
                }
                catch (Exception ex)
                {
                    // Not aborting because this will handle it and supply a
                    // default. May not be desired in all cases... but this is
                    // not critical because we do not guarantee searchability
                    // or persistance here.
                    Logging.Logger.Warn(
                        "FontUtil: Could not convert FontStretch text \"" + text + "\". Ignoring.",
                        ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Convert <paramref name="textFormat"/> that was created with either GDI or WPF/.NET font settings
        /// to a WPF text stretch value.
        /// </summary>
        /// <param name="textFormat"></param>
        /// <returns></returns>
        public static string FontStretchTextFromTextFormat(TextFormat textFormat)
        {
            // GDI-style formats return "", which FontStretchFromText turns into Normal.
            if (!textFormat.IsUsingGdiStyle())
            {
                return textFormat.WpfStretch;
            }

            // Base format specified with text format stretch meaning not supported.
            // GDI formats don't have this concept.
            return string.Empty;
        }

        /// <summary>
        /// A package implementation that is saved in memory instead of on disk
        /// </summary>
        private class MemoryPackage : IDisposable
        {
            private static int packageCounter;

            /// <summary>
            /// Each instance gets its own package URI from the shared counter, so packages
            /// registered at the same time do not collide. Interlocked keeps this correct across
            /// threads.
            /// </summary>
            private readonly Uri _packageUri = new Uri("payload://memorypackage" + Interlocked.Increment(ref packageCounter), UriKind.Absolute);

            private readonly Package _package =
                Package.Open(new MemoryStream(), FileMode.Create);

            private int _partCounter;

            public MemoryPackage()
            {
                PackageStore.AddPackage(_packageUri, _package);
            }

            public Uri CreatePart(Stream stream)
            {
                return CreatePart(stream, "application/octet-stream");
            }

            public Uri CreatePart(Stream stream, string contentType)
            {
                // Create the Part and it's content
                var uri = new Uri("/stream" + ++_partCounter,
                                  UriKind.Relative);
                // Part names run "/stream1", "/stream2", … and are unique within this package.
                using (Stream outStream =
                       _package.CreatePart(uri, contentType).GetStream())
                    stream.CopyTo(outStream);

                // Returns the absolute pack URI of package plus part, the form DeletePart expects
                // back.
                return PackUriHelper.Create(_packageUri, uri);
            }

            public void DeletePart(Uri packUri)
            {
                _package.DeletePart(PackUriHelper.GetPartUri(packUri));
            }

            public void Dispose()
            {
                // Unregistered before closing, so no pack URI resolves to a closed package.
                PackageStore.RemovePackage(_packageUri);
                _package.Close();
            }
        }
    }
}
