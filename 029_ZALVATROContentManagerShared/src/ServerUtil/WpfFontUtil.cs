using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace ZALVATRO.ContentManagerShared.ServerUtil
{
    /// <summary>
    /// Wpf has bad memory management. Load a typeface from a ttf file to a glyph would
    /// cause all ttf files to be cached in memory for the entire lifetime of the application.
    /// This class abuses WPF's resource handling code by creating helper methods to prevent
    /// memory from being permanently wasted.
    /// </summary>
    public static class WpfFontUtil
    {
        /// <summary>
        /// Loads a ttf file from disk to WPF's font cache as a Glyph. Necessary to use fonts in WPF
        /// since we don't have any native text API to do so.
        ///
        /// Since Glyph loading caches the specified ttf file for the entire lifetime of the application,
        /// we're unwittingly wasting huge amounts of memory due to repeated calls to this method.
        ///
        /// This method created a temporary URI that can be used to load a font from memory to a Glyph.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static GlyphTypeface GetGlyph(string filePath)
        {
            GlyphTypeface glyph = null;
            // The package is registered in the process-wide PackageStore for the whole block, so
            // the pack URI given to GlyphTypeface can be resolved.
            using (var memoryPackage = new MemoryPackage())
            {
                // ReadAllBytes prevents the file from being locked by 
                // WPF when creating the stream.
                using (var memStream = new MemoryStream(File.ReadAllBytes(filePath)))
                {
                    Uri packUri = memoryPackage.CreatePart(memStream);
                    glyph = new GlyphTypeface(packUri);
                    // The part is removed as soon as the glyph exists, so the package keeps no
                    // copy of the font bytes afterwards.
                    memoryPackage.DeletePart(packUri);
                }
            }

            return glyph;
        }

        private class MemoryPackage : IDisposable
        {
            /// <summary>
            /// Shared by all instances and bumped with Interlocked, so each package gets its own
            /// URI in the global PackageStore even when fonts load on several threads.
            /// </summary>
            private static int packageCounter;
            private readonly Uri _packageUri = new Uri("payload://memorypackage" + Interlocked.Increment(ref packageCounter), UriKind.Absolute);
            private readonly Package _package = Package.Open(new MemoryStream(), FileMode.Create);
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
                // Per-instance and not synchronized; parts are named "/stream1", "/stream2" and so
                // on within one package.
                var partUri = new Uri("/stream" + (++_partCounter), UriKind.Relative);
                using (Stream dest = _package.CreatePart(partUri, contentType).GetStream())
                {
                    stream.CopyTo(dest);
                }

                return PackUriHelper.Create(_packageUri, partUri);
            }

            public void DeletePart(Uri packUri)
            {
                _package.DeletePart(PackUriHelper.GetPartUri(packUri));
            }

            public void Dispose()
            {
                // Unregistered before closing, so the store never resolves a URI to a closed
                // package.
                PackageStore.RemovePackage(_packageUri);
                _package.Close();
            }
        }
    }
}
