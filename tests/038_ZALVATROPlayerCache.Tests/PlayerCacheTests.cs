using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZALVATRO.PlayerCache;
using Xunit;

// The player's document cache (lookup, disk copies and links, eviction, release), the initial-copy
// registrar, live data through the cache and image sequences, in a temp cache folder.
public class PlayerCacheTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "pc-tests-" + Guid.NewGuid().ToString("N"));
    private readonly IPlayerContext _context = new BasicContext(new Channel(), null);

    private readonly List<DownloadService> _services = new List<DownloadService>();

    public PlayerCacheTests() => Directory.CreateDirectory(_dir);

    public void Dispose()
    {
        _services.ForEach(s => s.Dispose());
        try { Directory.Delete(_dir, true); } catch { }
    }

    private DownloadService NewService(int max)
    {
        var service = new DownloadService(max, _dir, new ContentManager.Util.DefaultFilePermissionsHandler(), null, null, null);
        _services.Add(service);
        return service;
    }

    private DynamicUrl Url(string name) => new DynamicUrl(Path.Combine(_dir, "src", name));

    private CachedDocument Get(DownloadService service, DynamicUrl url, out bool canUse, StrategyInfo strategy = null) =>
        service.GetCachedDocument(url, TimeSpan.Zero, _context, strategy ?? StrategyInfo.Text, false, out canUse);

    private static string Text(CachedDocument doc) => ((TextStrategy)doc.Strategy).Text(out _);

    private string PermanentPath(DynamicUrl url, StrategyInfo strategy = null) =>
        Path.Combine(_dir, CachedDocumentDownloadResult.GetUniqueFileName(url, strategy ?? StrategyInfo.Text, _context, _dir));

    [Fact]
    public void GetCachedDocument_StoresAndLooksUpFromThePermanentCopy()
    {
        var url = Url("a.txt");
        File.WriteAllText(PermanentPath(url), "cached");
        var service = NewService(10);
        var doc = Get(service, url, out bool canUse);
        Assert.True(canUse);
        Assert.Equal("cached", Text(doc));
        Assert.True(service.TryGetCachedDocument(url, _context, StrategyInfo.Text, out var found));
        Assert.Same(doc, found);
        Assert.Equal(1, service.CacheDocumentCount);
        Assert.False(service.TryGetCachedDocument(Url("other.txt"), _context, StrategyInfo.Text, out var none));
        Assert.Null(none);
    }

    [Fact]
    public void LinkFile_RelativeTargetIsResolvedInTheCacheDirectory_EmptyTargetIsIgnored()
    {
        var url = Url("b.txt");
        var url2 = Url("c.txt");
        File.WriteAllText(Path.Combine(_dir, "real.txt"), "linked");
        File.WriteAllText(PermanentPath(url2), "plain");
        var xml = new ContentManager.Util.XmlSerializer<CachedDocumentLinkData>();
        xml.ToFile(new CachedDocumentLinkData { Target = " real.txt " }, CachedDocumentWriter.ShortcutPath(PermanentPath(url)));
        xml.ToFile(new CachedDocumentLinkData(), CachedDocumentWriter.ShortcutPath(PermanentPath(url2)));
        var service = NewService(10);
        Assert.Equal("linked", Text(Get(service, url, out _)));
        // A link without a target is skipped and the file at the unique name is used.
        Assert.Equal("plain", Text(Get(service, url2, out _)));
    }

    [Fact]
    public void FullCache_EvictsTheLeastRecentlyUsed_MemoryPressureDropsAQuarter()
    {
        var service = NewService(5);
        var urls = Enumerable.Range(0, 6).Select(i => Url(i + ".txt")).ToArray();
        for (int i = 0; i < 5; i++)
            Get(service, urls[i], out _);
        // A lookup promotes url 0, so url 1 is now the oldest.
        service.TryGetCachedDocument(urls[0], _context, StrategyInfo.Text, out _);
        Get(service, urls[5], out _);
        Assert.Equal(5, service.CacheDocumentCount);
        service.TryGetCachedDocument(urls[0], _context, StrategyInfo.Text, out var kept);
        service.TryGetCachedDocument(urls[1], _context, StrategyInfo.Text, out var evicted);
        Assert.NotNull(kept);
        Assert.Null(evicted);

        service = NewService(20);
        for (int i = 0; i < 8; i++)
            Get(service, Url(i + ".txt"), out _);
        service.ReduceMemoryPressure();
        Assert.Equal(6, service.CacheDocumentCount);
    }

    [Fact]
    public void StoringAgainForTheSameUrl_ReplacesTheCachedDocument()
    {
        var url = Url("stored.txt");
        // The channel's cache folder, which the player's deployment makes.
        Directory.CreateDirectory(ContentManager.Util.Paths.LocalContentCachePath());
        var service = NewService(10);
        service.StoreDocument(url, _context, StrategyInfo.Text, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("first")));
        service.StoreDocument(url, _context, StrategyInfo.Text, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("second")));
        Assert.Equal(1, service.CacheDocumentCount);
    }

    private sealed class Images : ICachedImageConverterFactory, ICachedImageConverter, ICachedImage
    {
        public SizeI Size { get; private set; }
        public object NativeImage => null;
        public bool MaybeAnimatedGif => false;
        public ICachedImageConverter CreateImageConverter() => new Images();
        public ICachedImage Convert(Stream stream, SizeI? desiredSize) => new Images { Size = Parse(new StreamReader(stream).ReadToEnd()) };
        private static SizeI Parse(string wxh) => new SizeI(int.Parse(wxh.Split('x')[0]), int.Parse(wxh.Split('x')[1]));
    }

    [Theory]
    [InlineData("300x50", true)]
    [InlineData("50x101", true)]
    [InlineData("100x100", false)]
    public void Release_DropsOnlyImagesLargerThan100x100(string size, bool dropped)
    {
        ImageStrategy.ConverterFactory = new Images();
        var url = Url("pic.png");
        File.WriteAllText(PermanentPath(url, StrategyInfo.Image), size);
        var service = NewService(10);
        var doc = Get(service, url, out bool canUse, StrategyInfo.Image);
        Assert.True(canUse);
        doc.Release();
        Assert.Equal(dropped ? 0 : 1, service.CacheDocumentCount);
    }

    private sealed class Service : IInitialLocalCopyService
    {
        public Func<DynamicUrl, InitialLocalCopyInfo> Find;
        public InitialLocalCopyInfo FindInitialPermanentLocalCopy(DynamicUrl url) => Find(url);
    }

    [Fact]
    public void InitialLocalCopyRegistrar_FirstAnswerWins_AThrowingServiceIsSkipped()
    {
        string seed = Path.Combine(_dir, "seed.txt");
        File.WriteAllText(seed, "seeded");
        var failing = new Service { Find = u => throw new InvalidOperationException() };
        var answering = new Service { Find = u => u.Path.EndsWith("d.txt") ? new InitialLocalCopyInfo(seed) : null };
        InitialLocalCopyRegistrar.Register(failing);
        InitialLocalCopyRegistrar.Register(answering);
        try
        {
            var service = NewService(10);
            var doc = Get(service, Url("d.txt"), out bool canUse);
            Assert.True(canUse);
            Assert.Equal("seeded", Text(doc));
            Get(service, Url("e.txt"), out bool otherCanUse);
            Assert.False(otherCanUse);
        }
        finally
        {
            InitialLocalCopyRegistrar.Unregister(failing);
            InitialLocalCopyRegistrar.Unregister(answering);
        }
        Assert.Throws<ArgumentNullException>(() => InitialLocalCopyRegistrar.Register(null));
    }

    [Fact]
    public void LiveDataService_AnswersFromAFeedFetchedThroughTheCache()
    {
        string feed = Path.Combine(_dir, "feed.csv");
        File.WriteAllText(feed, "Name,City\r\nAnn,Oslo\r\nBob,Rome\r\n");
        var content = new EventListContent
        {
            DynamicUrl = new DynamicUrl(feed),
            DataFormat = new CsvDataFormat { HasHeaderRow = true, Separator = ',' },
        };
        var service = NewService(10);
        var rows = service.CreateLiveDataService(true).CreateLiveDataRetriever(content, _context, null).Execute(30).ToList();
        Assert.Equal(new[] { "Ann", "Bob" }, rows.Select(r => r.Value("Name")));
        Assert.Equal("Rome", rows[1].Value("City"));
    }

    private sealed class Sizes : IImageSizeRetriever
    {
        public SizeI GetImageDimensions(string imagePath) => new SizeI(new FileInfo(imagePath).Name.Length, 7);
    }

    private sealed class UnreadableSizes : IImageSizeRetriever
    {
        public SizeI GetImageDimensions(string imagePath) => throw new IOException("The file is in use.");
    }

    private string Zip(string zipName, params string[] entries)
    {
        string zip = Path.Combine(_dir, zipName);
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            foreach (string name in entries)
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    writer.Write(name);
        return zip;
    }

    [Fact]
    public void ImageSequence_UnpacksSortedWithoutThumbs_AndClearsOnlySequences()
    {
        string zip = Zip("intro.zip", "b.png", "Thumbs.db", "a1.png");
        string evil = Zip("evil.zip", "../escape.png");
        File.WriteAllText(Path.Combine(_dir, "keep.txt"), "x");
        File.WriteAllText(Path.Combine(_dir, "old.imgseq"), "x");
        var service = NewService(10);
        var info = service.PrepareImageSequence(zip, TimeSpan.FromSeconds(5), new Sizes());
        Assert.True(info.IsReady);
        Assert.Equal(new[] { "a1.png", "b.png" }, info.Files.Select(Path.GetFileName));
        Assert.Equal(5, info.Width);   // from "b.png", the first file extracted
        Assert.Equal(Path.Combine(_dir, "intro Images"), Path.GetDirectoryName(info.Files.First()));
        Assert.Throws<ArgumentNullException>(() => service.PrepareImageSequence(zip, TimeSpan.FromSeconds(5), null));
        // An entry that climbs out of the folder fails the whole sequence before it is written.
        Assert.Null(service.PrepareImageSequence(evil, TimeSpan.FromSeconds(5), new Sizes()));
        Assert.False(File.Exists(Path.Combine(_dir, "escape.png")));

        service.ClearImageSequences();
        Assert.False(Directory.Exists(Path.Combine(_dir, "intro Images")));
        Assert.False(File.Exists(Path.Combine(_dir, "old.imgseq")));
        Assert.True(File.Exists(Path.Combine(_dir, "keep.txt")));
    }

    [Fact]
    public void ImageSequence_AfterAFailedUnpack_IsUnpackedWholeNextTime()
    {
        string zip = Zip("loop.zip", "1.png", "2.png");
        var service = NewService(10);
        Assert.Null(service.PrepareImageSequence(zip, TimeSpan.FromSeconds(5), new UnreadableSizes()));
        var info = service.PrepareImageSequence(zip, TimeSpan.FromSeconds(5), new Sizes());
        Assert.Equal(new[] { "1.png", "2.png" }, info.Files.Select(Path.GetFileName));
    }

    [Fact]
    public void DiskFiles_LeavesOutLinkFiles()
    {
        File.WriteAllText(Path.Combine(_dir, "x.png"), "x");
        File.WriteAllText(Path.Combine(_dir, "x.png" + DownloadService.CachedDocumentLinkExtension), "x");
        Assert.Equal(new[] { "x.png" }, DownloadService.DiskFiles(_dir).Select(Path.GetFileName));
        Assert.Empty(DownloadService.DiskFiles(Path.Combine(_dir, "missing")));
    }
}
