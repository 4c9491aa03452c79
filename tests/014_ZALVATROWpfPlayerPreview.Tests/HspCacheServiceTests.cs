using System;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using Xunit;
using ZALVATRO.WpfPlayerPreview.Hsp;

namespace ZALVATRO.WpfPlayerPreview.Tests
{
    /// <summary>
    /// The preview's use of the HSP player's content cache and its cacheMap.xml, which the player writes too.
    /// </summary>
    public class HspCacheServiceTests
    {
        private static void WriteMap(string path, params CacheMapFileEntry[] entries)
        {
            var map = new CacheMap();
            foreach (var entry in entries)
            {
                map.Add(entry);
            }
            new CacheMapHandler(map).Save(path);
        }

        private static CacheMapFileEntry Entry(string fileName) =>
            new CacheMapFileEntry { CachedFilename = fileName, Url = new DynamicUrl("http://example.com/" + fileName) };

        [Fact]
        public void A_disposed_document_keeps_the_entries_the_player_wrote_after_the_lookup()
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "HspCache" + Guid.NewGuid().ToString("N"));
            string cacheDir = Path.Combine(dataDir, "Content", "Cache");
            string mapPath = Path.Combine(cacheDir, "CacheMap.xml");
            Directory.CreateDirectory(cacheDir);
            try
            {
                File.WriteAllText(Path.Combine(cacheDir, "a.png"), "a");
                WriteMap(mapPath, Entry("a.png"));
                var service = new HspCacheService(dataDir);
                var copy = service.FindInitialPermanentLocalCopy(new DynamicUrl("http://example.com/a.png"));

                // The player adds an entry after the preview looked the file up.
                WriteMap(mapPath, Entry("a.png"), Entry("b.png"));
                copy.DocumentDisposed(copy.SourcePath, null, null, "etag2");

                var saved = CacheMapHandler.Load(mapPath).Entries.ToList();
                Assert.Equal(new[] { "a.png", "b.png" }, saved.Select(e => e.CachedFilename));
                Assert.Equal("etag2", saved[0].ETag);
            }
            finally
            {
                Directory.Delete(dataDir, true);
            }
        }
    }
}
