using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;
using ZalvaTro.WebServicesShared;

public class WebServicesSharedTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "wss-" + Guid.NewGuid().ToString("N"));

    public WebServicesSharedTests() { Directory.CreateDirectory(_dir); }
    public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

    string MakeFile(string relPath, string text)
    {
        var path = Path.Combine(_dir, relPath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void ZipWriter_then_ZipReader_round_trips_files_by_name()
    {
        var a = MakeFile(Path.Combine("src", "a.txt"), "alpha");
        var b = MakeFile(Path.Combine("src", "sub", "b.log"), "bravo bravo");
        var zip = Path.Combine(_dir, "out.zip");
        new ZipWriter(new[] { a, b }, zip).Execute();

        var dest = Path.Combine(_dir, "dest");
        Directory.CreateDirectory(dest);
        var reader = new ZipReader(zip, dest);
        reader.Execute();

        Assert.Equal(new[] { Path.Combine(dest, "a.txt"), Path.Combine(dest, "b.log") }, reader.DestPaths.ToArray());
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(dest, "a.txt")));
        Assert.Equal("bravo bravo", File.ReadAllText(Path.Combine(dest, "b.log")));
    }

    [Fact]
    public void ZipWriter_refuses_an_existing_zip()
    {
        var a = MakeFile("a.txt", "alpha");
        var zip = MakeFile("out.zip", "already here");
        Assert.Throws<IOException>(() => new ZipWriter(a, zip).Execute());
        Assert.Equal("already here", File.ReadAllText(zip));
    }

    [Fact]
    public void Same_named_sources_become_two_entries_and_the_second_extraction_fails()
    {
        var a1 = MakeFile(Path.Combine("one", "a.txt"), "first");
        var a2 = MakeFile(Path.Combine("two", "a.txt"), "second");
        var zip = Path.Combine(_dir, "out.zip");
        new ZipWriter(new[] { a1, a2 }, zip).Execute();
        using (var z = ZipFile.OpenRead(zip))
            Assert.Equal(new[] { "a.txt", "a.txt" }, z.Entries.Select(e => e.FullName).ToArray());

        var dest = Path.Combine(_dir, "dest");
        Directory.CreateDirectory(dest);
        var reader = new ZipReader(zip, dest);
        Assert.Throws<IOException>(() => reader.Execute());
        Assert.Equal("first", File.ReadAllText(Path.Combine(dest, "a.txt")));
        Assert.Equal(2, reader.DestPaths.Count());
    }

    [Fact]
    public void ZipReader_creates_subfolders_and_skips_folder_entries()
    {
        var zip = Path.Combine(_dir, "tree.zip");
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            z.CreateEntry("sub/");
            using (var w = new StreamWriter(z.CreateEntry("sub/deeper/b.txt").Open())) w.Write("bravo");
        }
        var dest = Path.Combine(_dir, "dest");
        Directory.CreateDirectory(dest);
        var reader = new ZipReader(zip, dest);
        reader.Execute();

        Assert.Equal("bravo", File.ReadAllText(Path.Combine(dest, "sub", "deeper", "b.txt")));
        Assert.Single(reader.DestPaths);
    }

    [Theory]
    [InlineData("../evil.txt")]
    [InlineData("../dest2/evil.txt")]
    public void ZipReader_stops_at_an_entry_outside_the_destination(string entryName)
    {
        var zip = Path.Combine(_dir, "evil.zip");
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using (var w = new StreamWriter(z.CreateEntry("ok.txt").Open())) w.Write("ok");
            using (var w = new StreamWriter(z.CreateEntry(entryName).Open())) w.Write("bad");
        }
        var dest = Path.Combine(_dir, "dest");
        Directory.CreateDirectory(dest);
        Directory.CreateDirectory(Path.Combine(_dir, "dest2"));

        Assert.Throws<IOException>(() => new ZipReader(zip, dest).Execute());
        Assert.True(File.Exists(Path.Combine(dest, "ok.txt")));
        Assert.False(File.Exists(Path.Combine(_dir, "evil.txt")));
        Assert.False(File.Exists(Path.Combine(_dir, "dest2", "evil.txt")));
    }

    [Fact]
    public void PartialFileStream_reads_no_further_than_EndPosition()
    {
        var path = MakeFile("p.bin", "0123456789");
        using (var s = new PartialFileStream(path, FileShare.Read, 4))
        {
            Assert.Equal(4, s.Length);
            Assert.Equal("0123", new StreamReader(s).ReadToEnd());
        }
        using (var s = new PartialFileStream(path, FileShare.Read, -1))
            Assert.Equal(10, s.Length);
    }

    [Fact]
    public void HashValue_is_dashed_md5()
    {
        using (var ms = new MemoryStream(Encoding.ASCII.GetBytes("abc")))
            Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", SharedUtils.HashValue(ms));
    }

    [Fact]
    public void Custom_error_round_trips_through_CheckForCustomError()
    {
        var error = SharedUtils.NewCustomError("no such player", "NotFound");
        var fromEvent = SharedUtils.CheckForCustomError(new AsyncCompletedEventArgs(error, false, null));
        var fromAggregate = SharedUtils.CheckForCustomError(new AggregateException(new AggregateException(error)));

        foreach (var ex in new[] { fromEvent, fromAggregate })
        {
            Assert.IsNotType<AuthenticationException>(ex);
            Assert.Equal("NotFound", ex.ErrorCode);
            Assert.Equal("no such player", ex.Message);
        }
        Assert.Null(SharedUtils.CheckForCustomError(new AggregateException(new InvalidOperationException("x"))));
        Assert.Throws<ArgumentException>(() => SharedUtils.NewCustomError("m", "NotAStatus"));
    }

    [Fact]
    public void Unauthorized_error_gives_AuthenticationException()
    {
        var error = SharedUtils.NewCustomError("bad password", "Unauthorized");
        Assert.IsType<AuthenticationException>(SharedUtils.CheckForCustomError(new AsyncCompletedEventArgs(error, false, null)));
        Assert.IsType<AuthenticationException>(SharedUtils.CheckForCustomError(new AggregateException(error)));
    }

    [Theory]
    [InlineData("http://127.0.0.1/svc", "Player", "http://127.0.0.1/svc/Player")]
    [InlineData("http://127.0.0.1/svc/", "Player", "http://127.0.0.1/svc/Player")]
    [InlineData("http://127.0.0.1/svc/Player", "Player", "http://127.0.0.1/svc/Player")]
    public void RemoteAddress_appends_the_service_once(string baseUrl, string service, string expected)
    {
        Assert.Equal(expected, SharedUtils.RemoteAddress(baseUrl, service));
    }

    [Fact]
    public void Log_upload_filename_parses_back_to_its_utc_time()
    {
        var before = DateTime.UtcNow.AddSeconds(-1);
        var name = SharedUtils.GenerateLogUploadServerFilename("lobby");
        Assert.StartsWith("lobby--", name);
        Assert.True(SharedUtils.TryParseDateTimeFromLogFileName(Path.Combine(_dir, name), out var when));
        Assert.Equal(DateTimeKind.Utc, when.Kind);
        Assert.InRange(when, before, DateTime.UtcNow.AddSeconds(1));
        Assert.False(SharedUtils.TryParseDateTimeFromLogFileName("lobby--bad.zip", out _));
        // A player name holding the separator still parses.
        Assert.True(SharedUtils.TryParseDateTimeFromLogFileName(SharedUtils.GenerateLogUploadServerFilename("east--lobby"), out var named));
        Assert.InRange(named, before, DateTime.UtcNow.AddSeconds(1));
    }

    [Fact]
    public void Status_xml_is_read_into_sorted_flattened_kvs()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<Status><Zeta>1</Zeta><LastContentPlayed><Url>u1</Url><Name/></LastContentPlayed>" +
            "<Zeta>2</Zeta><RemoteDeploymentDownloadedContentFiles><ContentFile>a.swf</ContentFile>" +
            "<ContentFile>b.swf</ContentFile></RemoteDeploymentDownloadedContentFiles></Status>");

        var kvs = StatusUtils.XmlElementToKvs(doc.DocumentElement);

        Assert.Equal("1", kvs["Zeta"]);
        Assert.Equal("u1", kvs["LastContentPlayedUrl"]);
        Assert.Null(kvs["LastContentPlayedName"]);
        Assert.Equal("a.swf, b.swf", kvs["RemoteDeploymentDownloadedFileNames"]);
        Assert.Equal(kvs.Keys.OrderBy(k => k, StringComparer.Ordinal), kvs.Keys);

        var back = StatusUtils.KvsToXmlElement("S", doc, new Dictionary<string, string> { { "A", "x<y" } });
        Assert.Equal("<S><A>x&lt;y</A></S>", back.OuterXml);
        Assert.Null(StatusUtils.KvsToXmlElement("S", doc, null));
    }

    [Fact]
    public void PlayerProfiles_match_by_device_profiles_in_any_order()
    {
        PlayerProfile Make(params (string name, string dep)[] ps) => new PlayerProfile
        {
            Name = "p", PublicId = new Guid("11111111-1111-1111-1111-111111111111"), TimeZoneId = "UTC", PlayerPlatformId = 2,
            DatabaseId = ps.Length, DeviceProfiles = ps.Select(p => new ProfileData { ProfileName = p.name, DeploymentId = p.dep }).ToList(),
        };
        var a = Make(("x", "1"), ("y", "2"));

        Assert.Equal(a, Make(("y", "2"), ("x", "1")));
        Assert.Equal(a.GetHashCode(), Make(("x", "1"), ("y", "2")).GetHashCode());
        Assert.NotEqual(a, Make(("x", "1"), ("y", "3")));
        Assert.NotEqual(a, Make(("x", "1")));
        Assert.NotEqual(a, new PlayerProfile { Name = "p", PublicId = a.PublicId, TimeZoneId = "UTC", PlayerPlatformId = 2 });
    }

    [Fact]
    public void PathRelativeTo_strips_only_a_whole_leading_folder()
    {
        var sep = Path.DirectorySeparatorChar;
        var root = _dir + sep + "data";
        Assert.Equal("a" + sep + "b.txt", ContentFileInfo.PathRelativeTo(root.ToUpperInvariant() + sep + "a" + sep + "b.txt", root));
        Assert.Equal(_dir + sep + "database" + sep + "x", ContentFileInfo.PathRelativeTo(_dir + sep + "database" + sep + "x", root));
        Assert.Equal("b.txt", ContentFileInfo.FromSystemFileInfo(new FileInfo(MakeFile(Path.Combine("data", "b.txt"), "bb")), root).Path);
    }
}
