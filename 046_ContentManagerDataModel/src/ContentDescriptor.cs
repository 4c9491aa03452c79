/*
 * Maps content item types to display descriptions, accepted file extensions and open-file dialog
 * filters, and maps the other way from a file extension or MIME type to the content type that
 * should load the file. AllTypes is the ordered list that both TypeFromFileExtension and
 * AllValidFileExtensions walk, and FileExtensions is the one extension table they consult.
 * Together, the order of AllTypes and these lists decide which type wins when several share an
 * extension. Every member is static and the arrays are readonly fields, so the lookups hold no
 * changing state.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel
{
    public static class ContentDescriptor
    {
        /// <summary>
        /// Order matters here: TypeFromFileExtension returns the first type whose list contains the
        /// extension. ImageContent coming before MapContent makes "jpg" resolve to ImageContent,
        /// and EventListContent coming before ContentFeedContent, ChartContent and TextContent
        /// makes it claim "csv". SignApp, QuickTimeContent and ContentCategory are not listed, so
        /// that loop never returns them and AllValidFileExtensions never includes their extensions.
        /// </summary>
        public static readonly Type[] AllTypes = new[]
        {
            typeof(ClockContent), 
            typeof(EventListContent), 
            typeof(ContentFeedContent), 
            typeof(ChartContent),
            typeof(ControlPanelContent),
            typeof(SyndicatedContent),
            typeof(ImageContent), 
            typeof(DocumentContent),
            typeof(ExcelContent),
            typeof(HtmlContent),
            typeof(VideoContent), 
            typeof(TextContent),  
            typeof(PowerPointContent),  
            typeof(FlashContent),  
            typeof(PdfContent),   
            typeof(YahooWeatherContent),
            typeof(TvContent),
            typeof(MapContent),
            typeof(VirtualEarthContent),
            typeof(SlotTopperContent),
            typeof(MixerContent),
            typeof(HtmlAppContent),
        };

        // DataModel objects are allowed their terminations for these lists, but anything exposed to the client needs to modify these lists in order to add any file handling capabilities
        private static readonly string[] WmpExtensions = { "wmv", "mpg", "mpeg", "mp3", "wav", "avi", "vob", };
        /// <summary>
        /// Both extension arrays feed the VideoContent list in FileExtensions; this one is also
        /// what IsQuickTimeFile searches.
        /// </summary>
        private static readonly string[] QuickTimeExtensions = { "mov", "mp4", "m4v", "3gp", "3g2", "m2v", };
                
        /// <summary>
        /// Returns an appropriate human-readable string, describing the
        /// type of file, based on the given type
        /// </summary>
        /// <param name="contentType">Content item type</param>
        /// <returns>Human-readable file type string</returns>
        public static string MediaType(Type contentType)
        {
            // Checks run top to bottom and stop at the first match, so the SystemContent test
            // catches SystemContent and any subclass not named earlier. ContentCategory maps to an
            // empty string, and any type reaching the end throws ArgumentException naming the
            // type.
            string type;
            if (contentType == typeof(ClockContent))
                type = "Date/Time";
            else if (contentType == typeof(ContentFeedContent))
                type = "Content Feed";
            else if (contentType == typeof(ControlPanelContent))
                type = "Control Pad";
            else if (contentType == typeof(EventListContent))
                type = "Live Data";
            else if (contentType == typeof(SyndicatedContent))
                type = "Syndicated Feed";
            else if (contentType == typeof(ImageContent))
                type = "Image";
            else if (contentType == typeof(YahooWeatherContent))
                type = "Weather";
            else if (contentType == typeof(SlotTopperContent))
                type = "Progressive Slot Meter";
            else if (contentType == typeof(DocumentContent))
                type = "MS Word";
            else if (contentType == typeof(ExcelContent))
                type = "MS Excel";
            else if (contentType == typeof(HtmlContent))
                type = "HTML";
            else if (contentType == typeof(PdfContent))
                type = "Adobe PDF";
            else if (contentType == typeof(VideoContent))
                type = "Video";
            else if (contentType == typeof(QuickTimeContent))
                type = "QuickTime";
            else if (contentType == typeof(TextContent))
                type = "Text";
            else if (contentType == typeof(PowerPointContent))
                type = "PowerPoint";
            else if (contentType == typeof(FlashContent))
                type = "Flash";
            else if (contentType == typeof(TvContent))
                type = "Live TV";
            else if (contentType.IsSubclassOf(typeof(SystemContent)) || contentType == typeof(SystemContent))
                type = "System Content";
            else if (contentType == typeof(ContentCategory))
                type = "";
            else if (contentType == typeof(MapContent))
                type = "Wayfinding";
            else if (contentType == typeof(VirtualEarthContent))
                type = "Web Maps"; 
            else if (contentType == typeof(GoogleEarthContent))
                type = "Google Earth";
            else if (contentType == typeof(SignApp))
                type = "App";
            else if (contentType == typeof(MixerContent))
                type = "Mixer";
            else if (contentType == typeof(ChartContent))
                type = "Chart";
            else if (contentType == typeof(HtmlAppContent))
                type = "HTML App";
            else
                throw new ArgumentException("Unknown type: " + contentType, "contentType");

            return type;
        }

        public static string MediaType(Content c)
        {
            // Uses the runtime type, so an unlisted subclass falls through to the exception unless
            // it derives from SystemContent. A null item throws NullReferenceException from
            // GetType.
            return MediaType(c.GetType());
        }

        public static string[] ValidFileExtensions(Type contentType)
        {
            // Starts from the type's own list. ImageContent also accepts every video extension, so
            // an image item can take, for example, "wmv" or "mov" as well as "png".
            var extensions = new List<string>();
            extensions.AddRange(FileExtensions(contentType));
            if(contentType == typeof(ImageContent))
            {
                extensions.AddRange(FileExtensions(typeof(VideoContent)));
            }
            return extensions.ToArray();
        }

        public static string[] AllValidFileExtensions()
        {
            var extensions = new List<string>();
            // Merges the valid lists of every AllTypes entry, then adds the subtitle, font and
            // script extensions that belong to no single type.
            foreach (var type in AllTypes)
            {
                extensions.AddRange(ValidFileExtensions(type));
            }
            extensions.AddRange(new[] { "srt", "vtt" }); // subtitles not in any specific content type
            extensions.AddRange(new[] { "otf", "ttf" }); // fonts not in any specific content type
            extensions.AddRange(new[] { "js", "css" }); // styles and scripts not in any specific content type
            // Distinct uses the default case-sensitive string comparison. Every entry here is
            // lowercase, so repeats such as "jpg" (from ImageContent and MapContent) or "csv"
            // (from several feed types) collapse to one.
            extensions = extensions.Distinct().ToList();
            return extensions.ToArray();
        }

        public static string[] FileExtensions(Type contentType)
        {
            string[] extensions;
            // Some types share a list: ImageContent and MapContent get the same image set, and
            // HtmlContent and VirtualEarthContent get the same markup set. VideoContent is built
            // from the two arrays plus "imgseq", which also appears in the image list. Any type
            // without a branch, such as ClockContent, gets an empty array rather than null.
            if (contentType == typeof(ImageContent) || contentType == typeof(MapContent))
                extensions = new[] { "jpg", "jpeg", "png", "apng", "bmp", "gif", "tif", "tiff", "imgseq", "svg" };
            else if (contentType == typeof(SignApp))
                extensions = new[] { "dsapp" };
            else if (contentType == typeof(PdfContent))
                extensions = new[] { "pdf" };
            else if (contentType == typeof(DocumentContent))
                extensions = new[] { "doc", "docx", "rtf", "dot", "xps" };
            else if (contentType == typeof(VideoContent))
                extensions = WmpExtensions.Concat(QuickTimeExtensions).Concat(new[] { "imgseq" }).ToArray();
            else if (contentType == typeof(PowerPointContent))
                extensions = new[] { PowerPointContent.Pre2007Extension, PowerPointContent.Office2007Extension };
            else if (contentType == typeof(FlashContent))
                extensions = new[] { "swf" };
            else if (contentType == typeof(HtmlContent) || contentType == typeof(VirtualEarthContent))
                extensions = new[] { "htm", "html" };
            else if (contentType == typeof(ExcelContent))
                extensions = new[] { "xls", "xlsx" };
            else if (contentType == typeof(EventListContent) || contentType == typeof(ChartContent))//truetime feeds can be csv or database.
                extensions = new[] { "csv", "xls", "xlsx", "xsl", "xslt", "dta", "xml", "json", "nss", "rss", "txt" };
            else if (contentType == typeof(ContentFeedContent))
                extensions = new[] { "csv", "xls", "xlsx", "xsl", "xslt", "xml", "json", "rss", "txt" };
            else if (contentType == typeof(SyndicatedContent))
                extensions = new[] { "rss", "xml", "txt", "xsl", "xslt" };
            else if (contentType == typeof(TextContent))
                extensions = new[] { "txt", "csv" };
            else if (contentType == typeof(MixerContent))
                extensions = new[] { "json" };
            else if (contentType == typeof(HtmlAppContent))
                extensions = new[] { "zip" };
            else
                extensions = new string[0];
            return extensions;
        }

        /// <summary>
        /// Returns a string formatted to be used as the "filter string" used
        /// by the .NET file open dialog
        /// </summary>
        /// <param name="contentType">Content item type</param>
        /// <returns>String formatted for use with an open file dialog</returns>
        public static string FileDialogFilter(Type contentType)
        {
            string dialogFilter;
            // Each branch yields Description|patterns pairs separated by '|', with the patterns
            // inside a pair separated by ';'. The VideoContent branch holds three pairs, offering
            // media, video-only and audio-only choices.
            if (contentType == typeof(SignApp))
                dialogFilter = string.Format("Apps (*{0})|*{0}", ".dsapp");
            else if (contentType == typeof(ImageContent))
                dialogFilter = "Image Files (*.jpg, *.jpeg, *.png, *.apng, *.bmp, *.gif, *.tif, *.tiff, *.svg, *.imgseq)|*.jpg;*.jpeg;*.png;*.apng;*.bmp;*.gif;*.tif;*.tiff;*.svg;*.imgseq";
            else if (contentType == typeof(DocumentContent))
                dialogFilter = "Microsoft Word Documents (*.doc, *.docx, *.rtf)|*.doc;*.docx;*.rtf";
            else if (contentType == typeof(ExcelContent))
                dialogFilter = "Microsoft Excel Spreadsheets (*.xls, *.xlsx)|*.xls;*.xlsx";
            else if (contentType == typeof(VideoContent))
                dialogFilter = "Media Files|*.wmv;*.mpg;*.mpeg;*.avi;*.mov;*.mp4;*.m4v;*.3gp;*.3g2;*.m2v;*.vob;*.imgseq;*.mp3;*.wav|Video Files|*.wmv;*.mpg;*.mpeg;*.avi;*.mov;*.mp4;*.m4v;*.3gp;*.3g2;*.m2v;*.vob;*.imgseq|Audio Files|*.mp3;*.wav";
            else if (contentType == typeof(QuickTimeContent))
                dialogFilter = "QuickTime Movies (*.mov, *.mp4, *.m4v, *.3gp, *.3g2, *.m2v)|*.mov;*.mp4;*.m4v;*.3gp;*.3g2;*.m2v";
            else if (contentType == typeof(PowerPointContent))
                dialogFilter = "PowerPoint Files (*.ppt, *.pptx)|*.ppt;*.pptx";
            else if (contentType == typeof(FlashContent))
                dialogFilter = "Flash Movies (*.swf)|*.swf";
            else if (contentType == typeof(HtmlContent) || contentType == typeof(VirtualEarthContent))
                dialogFilter = "HTML Files (*.html, *.htm)|*.html;*.htm";
            else if (contentType == typeof(HtmlAppContent))
                dialogFilter = "HTML App Files (*.zip)|*.zip";
            else if (contentType == typeof(MapContent))
                dialogFilter = "Map Image Files (*.jpg, *.jpeg, *.png, *.bmp, *.gif, *.tif, *.tiff, *.svg)|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff;*.svg";
            else if (contentType == typeof(PdfContent))
                dialogFilter = "Adobe PDF Files (*.pdf)|*.pdf";
            else if (contentType == typeof(GoogleEarthContent))
                dialogFilter = "Google Earth Files (*.kml, *.kmz, *.eta, *.ini)|*.kml;*.kmz;*.eta;*.ini";
            else if (contentType == typeof(MixerContent))
                dialogFilter = "Mixer Files (*.json)|*.json";
            else
                dialogFilter = String.Empty;

            // The All Files pair is always appended, with a separator only when a type-specific
            // filter exists. For example, HtmlAppContent yields "HTML App Files (*.zip)|*.zip|All
            // Files (*.*)|*.*", and an unlisted type yields just "All Files (*.*)|*.*".
            if (!String.IsNullOrEmpty(dialogFilter))
                dialogFilter += "|";
            dialogFilter += "All Files (*.*)|*.*";

            return dialogFilter;
        }

        public static string FileDialogFilter(Content c)
        {
            return FileDialogFilter(c.GetType());
        }

        private static string DotlessExtensionFromPath(string path)
        {
            // Path.GetExtension returns the extension with its leading period, or an empty string
            // when there is none. So "clips/intro.MOV" becomes ".MOV" and then "MOV"; case is kept
            // and left to the callers' comparisons.
            string extension = System.IO.Path.GetExtension(path);
            if (!string.IsNullOrEmpty(extension))
            {
                if(extension[0] == '.')
                {
                    extension = extension.Substring(1);
                }
            }
            return extension;
        }

        /// <summary>
        /// Given a file's extension, returns the content item type this type
        /// of file should be loaded into, as a System.Type
        /// </summary>
        /// <param name="ext">String containing the file's extension</param>
        /// <returns>Object type, in System.Type format, that this file should be
        /// loaded into</returns>
        public static Type TypeFromFileExtension(string ext)
        {
            // Accepts the extension with or without a leading period; null, empty or a lone "."
            // returns null.
            if (String.IsNullOrEmpty(ext))
                return null;

            if (ext[0] == '.')
                ext = ext.Substring(1);
            if (String.IsNullOrEmpty(ext))
                return null;

            // These two cases run before the table search. SignApp is not in AllTypes, and
            // "imgseq" is listed for ImageContent, which precedes VideoContent in AllTypes, so
            // without this branch it would resolve to ImageContent.
            if (ext.Equals("dsapp", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(SignApp);
            }
            else if (ext.Equals("imgseq", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(VideoContent);
            }
            else
            {
                // The first match in AllTypes order wins, compared case-insensitively. "JSON"
                // returns EventListContent rather than MixerContent, "htm" returns HtmlContent
                // rather than VirtualEarthContent, "txt" returns EventListContent, and "zip"
                // returns HtmlAppContent.
                foreach (var contentType in AllTypes)
                {
                    foreach (var extension in FileExtensions(contentType))
                    {
                        if (extension.Equals(ext, StringComparison.OrdinalIgnoreCase))
                            return contentType;
                    }
                }
            }

            // Unknown extensions return null instead of throwing.
            return null;
        }

        /// <summary>
        /// Given a mime type string, returns the content item type this type
        /// of file should be loaded into
        /// </summary>
        /// <param name="mime">MIME string</param>
        /// <returns>Content item type that this type of file should be loaded into</returns>
        public static Type TypeFromMimeType(string mime)
        {
            // Null is treated as empty, which falls through to the default case and returns null.
            if (mime == null)
                mime = string.Empty;

            // Some mime types will end with ';charset=utf-8', we only care about the part ahead of the semicolon.
            int semicolinIndex = mime.IndexOf(";", StringComparison.InvariantCultureIgnoreCase);
            // Only the text before the first semicolon is matched, so "text/plain; charset=utf-8"
            // becomes "text/plain" and maps to TextContent; surrounding whitespace is not trimmed.
            if (semicolinIndex >= 0)
            {
                mime = mime.Substring(0, semicolinIndex);
            }

            // Matching uses the lower-cased string, so "Video/MP4" still hits the VideoContent
            // group.
            switch (mime.ToLower())
            {
                case "application/vnd.dratenia.dsapp":
                    return typeof(SignApp);
                // Audio types share the VideoContent result with video types, in line with the
                // VideoContent extension list, which also holds "mp3" and "wav".
                case "application/vnd.apple.mpegurl":
                case "video/3gpp":
                case "video/h264":
                case "video/mpeg":
                case "audio/mpeg":         // video/mpeg is not correct, althought mp3 files seem to get this
                case "video/3gpp2":
                case "video/x-flv":
                case "video/x-m4v":
                case "video/avi":
                case "video/mp4":
                case "video/mpg":
                case "video/mpv":
                case "audio/mp4":  // audio/mp4a-latm is not correct, although mp4 are getting this...
                case "audio/mpa":
                case "video/ogg":
                case "audio/ogg":
                case "audio/wav":
                case "video/msvideo":
                case "audio/x-mpeg3":
                case "video/quicktime":
                case "video/x-msvideo":
                case "video/x-matroska":
                case "video/x-ms-vob":
                case "video/x-ms-wmv":
                case "audio/vnd.wave":
                case "audio/x-ms-wma":
                case "audio/vorbis":
                case "audio/x-mpeg":
                case "audio/vnd.rn-realaudio":
                case "audio/x-realaudio":
                    return typeof(VideoContent);
                // JSON maps to EventListContent, the same type TypeFromFileExtension picks for the
                // "json" extension.
                case "application/json":
                    return typeof(EventListContent);
                case "application/x-shockwave-flash":
                case "video/flash":
                    return typeof(FlashContent);
                case "application/rtf": // .rtf
                case "application/msword":
                case "application/vnd.ms-xpsdocument": // .xps
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document": // .docx
                    return typeof(DocumentContent);
                case "application/msexcel":
                case "application/-msexcel":
                case "application/vnd.ms-excel":
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet": // .xlsx
                    return typeof(ExcelContent);
                case "image/jpeg":
                case "image/apng":
                case "image/tiff":
                case "image/pjpeg":
                case "image/x-png":
                case "image/jpg":
                case "image/gif":
                case "image/png":
                case "image/bmp":
                case "image/svg+xml":
                // application/zip lands in the ImageContent group here, whereas
                // TypeFromFileExtension maps the "zip" extension to HtmlAppContent. The type
                // chosen for a zip file therefore depends on which lookup is used.
                case "application/zip":
                case "image/vnd.dratenia.imgseq":
                    return typeof(ImageContent);
                case "application/vnd.ms-powerpoint":
                case "application/mspowerpoint":
                case "application/vnd.openxmlformats-officedocument.presentationml.presentation": 
                case "application/vnd.openxmlformats-officedocument.presentationml.slideshow":
                    return typeof(PowerPointContent);
                case "application/pdf":
                case "application/x-pdf":
                    return typeof(PdfContent);
                case "text/html":
                    return typeof(HtmlContent);
                // text/xml is treated as plain text here, while the "xml" extension resolves to
                // EventListContent.
                case "text/plain":
                case "text/xml":
                    return typeof(TextContent);
                // Any other MIME type, including the empty string, returns null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Crude attempt at determining whether the file is destined for Windows Media Player or QuickTime
        /// Assumes Windows OS.  In practice, it would require a bit better file inspection than this, especially if the file is known to be video.
        /// </summary>
        public static bool IsQuickTimeFile(string path)
        {
            // Null, empty or extensionless paths return false.
            if (string.IsNullOrEmpty(path))
                return false;

            string ext = DotlessExtensionFromPath(path);

            if (string.IsNullOrEmpty(ext))
                return false;

            // mp4, m4v and m2v are excluded before the array search, so only mov, 3gp and 3g2 can
            // return true. For example, "a.MOV" gives true, "a.mp4" gives false, and an extension
            // outside QuickTimeExtensions such as "wmv" gives false.
            bool isQT = false;

            // Not doing anything about these, don't know enough to use them and cross-platform confusion
             // mp4 flv 3gp?
            if (!"mp4".Equals(ext, StringComparison.CurrentCultureIgnoreCase) &&
                !"m4v".Equals(ext, StringComparison.CurrentCultureIgnoreCase) &&
                !"m2v".Equals(ext, StringComparison.CurrentCultureIgnoreCase))
            {
                foreach (var qtExt in QuickTimeExtensions)
                {
                    // This comparison ignores case ordinally, while the exclusions above use the
                    // current culture's case rules.
                    if (string.Equals(qtExt, ext, StringComparison.OrdinalIgnoreCase))
                    {
                        isQT = true;
                        break;
                    }
                }
            }

            return isQT;
        }
    }
}
