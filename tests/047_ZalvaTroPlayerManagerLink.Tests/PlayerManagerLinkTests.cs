using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using Xunit;
using ZalvaTro.PlayerManagerLink;

public class Entry { public string Text { get; set; } }

public sealed class TempDir : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
    public TempDir() { Directory.CreateDirectory(Path); }
    public string File(string name, string text = "x")
    {
        var p = System.IO.Path.Combine(Path, name);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(p));
        System.IO.File.WriteAllText(p, text);
        return p;
    }
    public void Dispose() { try { Directory.Delete(Path, true); } catch { } }
}

// Test double: "decrypts" by copying the file with a marker.
class CopyEncryptor : IFileEncryptor
{
    public void EncryptFile(string inputFilePath, string outputFilePath) => throw new NotSupportedException();
    public void DecryptFile(string inputFilePath, string outputFilePath) =>
        File.WriteAllText(outputFilePath, "plain:" + File.ReadAllText(inputFilePath));
}

public class ChannelExporterTests
{
    static string[] Entries(string zip, out ZipArchive archive)
        => (archive = ZipFile.OpenRead(zip)).Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();

    [Fact]
    public void CreateDsFile_ZipsFolder_SkipsEncryptedWithoutDecryptor_AndWritesData()
    {
        using var dir = new TempDir();
        var src = Path.Combine(dir.Path, "deploy");
        dir.File("deploy/channel.xml"); dir.File("deploy/Deployment.bin"); dir.File("deploy/sub/a.txt");
        var zip = Path.Combine(dir.Path, "Channel.ds");
        using (var exporter = new ChannelExporter())
        {
            exporter.CreateDsFile(zip, src);
            exporter.WriteData(new Entry { Text = "hi" }, @"data\entry.xml");
            exporter.Close();
        }
        var names = Entries(zip, out var archive);
        using (archive)
        {
            Assert.Equal(new[] { "channel.xml", "data/entry.xml", "sub/a.txt" }, names);
            using var r = new StreamReader(archive.GetEntry("data/entry.xml").Open());
            Assert.Contains("<Text>hi</Text>", r.ReadToEnd());
        }
    }

    [Fact]
    public void CreateDsFile_WithDecryptor_AddsDecryptedDeployment_AndRemovesPlainCopy()
    {
        using var dir = new TempDir();
        var src = Path.Combine(dir.Path, "deploy");
        dir.File("deploy/Deployment.bin", "secret"); dir.File("deploy/sub/Deployment.bin");
        var zip = Path.Combine(dir.Path, "Channel.ds");
        using (var exporter = new ChannelExporter())
            exporter.CreateDsFile(zip, src, new CopyEncryptor());
        var names = Entries(zip, out var archive);
        using (archive)
        {
            // Only the top level is decrypted; the nested .bin is skipped.
            Assert.Equal(new[] { "Deployment.xml" }, names);
            using var r = new StreamReader(archive.GetEntry("Deployment.xml").Open());
            Assert.Equal("plain:secret", r.ReadToEnd());
        }
        Assert.False(File.Exists(Path.Combine(src, "Deployment.xml")));
    }

    [Fact]
    public void Exporter_RejectsMisuse()
    {
        using var dir = new TempDir();
        var exporter = new ChannelExporter();
        Assert.Throws<InvalidOperationException>(() => exporter.WriteData(new Entry(), "e.xml"));
        var src = Path.GetDirectoryName(dir.File("d/x.txt"));
        exporter.CreateDsFile(Path.Combine(dir.Path, "a.ds"), src);
        Assert.Throws<InvalidOperationException>(() => exporter.CreateDsFile(Path.Combine(dir.Path, "b.ds"), src));
        exporter.Dispose();
        Assert.Throws<ObjectDisposedException>(() => exporter.CreateDsFile(Path.Combine(dir.Path, "c.ds"), src));
    }
}

public class ErrorLogTests
{
    [Fact]
    public void LogObject_AppendsEntriesWithoutDeclaration()
    {
        using var dir = new TempDir();
        using (var log = new ErrorLog(dir.Path, "App"))
        {
            log.LogObject(new Entry { Text = "one" }, null);
            log.LogObject(new Entry { Text = "two" }, new XmlSerializer<Entry>());
        }
        var text = File.ReadAllText(ErrorLog.FilePath(DateTime.Now, "App", ".log", dir.Path));
        Assert.Contains("<Text>one</Text>", text);
        Assert.Contains("<Text>two</Text>", text);
        Assert.DoesNotContain("<?xml", text);
    }

    [Fact]
    public void DeleteOldAndEmptyFiles_KeepRecentAndNonEmpty_AndIgnoreOtherNames()
    {
        using var dir = new TempDir();
        string Stamp(int daysAgo) => TimeUtil.DateToStamp(DateTime.Now.AddDays(-daysAgo));
        var oldEmpty = dir.File("App" + Stamp(10) + ".log", "");
        var oldFull = dir.File("App" + Stamp(9) + ".log", "lots of text");
        var recent = dir.File("App" + Stamp(2) + ".log", "");
        var other = dir.File("App" + Stamp(10) + "-x.log", "");
        var log = new ErrorLog { Directory = dir.Path, Prefix = "App" };
        log.DeleteEmptyFiles();
        Assert.False(File.Exists(oldEmpty));
        Assert.True(File.Exists(oldFull));
        log.DeleteOldFiles();
        Assert.False(File.Exists(oldFull));
        Assert.True(File.Exists(recent));
        Assert.True(File.Exists(other));
    }

    [Fact]
    public void Roll_MovesLogsAndReopens()
    {
        using var dir = new TempDir();
        var archive = Path.Combine(dir.Path, "archive");
        using var log = new ErrorLog(dir.Path, "App");
        log.Roll(archive);
        Assert.Single(Directory.GetFiles(archive, "App*.log"));
        Assert.True(File.Exists(ErrorLog.FilePath(DateTime.Now, "App", ".log", dir.Path)));
    }
}

public class KeyEntryTests
{
    [Theory]
    [InlineData("ab-12 cd", "AB12CD", true)]
    [InlineData("ab1", "AB1", false)]
    [InlineData("abcdefg", "ABCDEFG", false)]
    public void InviteCode_IsFilteredAndCompleteAtSixCharacters(string input, string code, bool complete)
    {
        var model = new InviteCodeModel { InviteCode = input };
        Assert.Equal(code, model.InviteCode);
        Assert.Equal(complete, model.IsInviteCodeComplete);
    }

    [Fact]
    public void LegacyKey_SpreadsAcrossPartsAndValidatesLengths()
    {
        var vm = new LegacyLicenseKeyControlViewModel { Key = "abcde-fghij-klmno-pqrst-uvwxy-z" };
        Assert.Equal("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z", vm.Key);
        Assert.True(vm.IsValid);
        vm.SetKey("xyz1234", 0, 3);
        Assert.Equal("ABCXY-Z1234----", vm.Key);
        Assert.False(vm.IsValid);
        vm.KeyPart6 = "   ";
        vm.KeyPart1 = "1234567";
        Assert.Equal("12345", vm.KeyPart1);
    }
}

public class RemoteConnectionTests
{
    [Fact]
    public void ProtocolChange_SetsDefaultPort_AndValidationReportsFirstMissingField()
    {
        var vm = new RemoteConnectionPropertiesViewModel();
        Assert.Equal(Protocol.Http, vm.SelectedProtocol);
        Assert.Equal(80, vm.Port);
        vm.SelectedProtocol = Protocol.Ftp;
        Assert.Equal(21, vm.Port);
        Assert.False(vm.IsValid);
        Assert.Equal("Hostname required.", vm.ErrorMessage);
        vm.Hostname = "127.0.0.1";
        Assert.Equal("Username required.", vm.ErrorMessage);
        vm.Username = "u";
        Assert.True(vm.IsValid);
        Assert.Null(vm.ErrorMessage);
        Assert.True(vm.IsDirty);
    }

    [Fact]
    public void ConnectionProperties_LoadSftp_AddsProtocol_AndAvailableProtocolsRules()
    {
        var vm = new RemoteConnectionPropertiesViewModel();
        vm.ConnectionProperties = new SftpConnectionProperties { Protocol = Protocol.Sftp, Hostname = "h", Username = "u", Path = "/p", Port = 2222 };
        Assert.Equal(Protocol.Sftp, vm.AvailableProtocols[1]);
        Assert.Equal(2222, vm.ConnectionProperties.Port);
        vm.SetAvailableProtocols(Protocol.Unc, Protocol.Sftp);
        Assert.Equal(Protocol.Sftp, vm.SelectedProtocol);
        vm.SetAvailableProtocols(Protocol.Unc);
        Assert.Equal(445, vm.Port);
        Assert.Throws<ArgumentException>(() => vm.SetAvailableProtocols());
    }

    [Theory]
    [InlineData("ab c!1-_%", false, "ABC1-_")]
    [InlineData("a%b", true, "A%B")]
    [InlineData(null, false, "")]
    public void ScrubDeploymentId_KeepsAllowedCharacters(string? input, bool pct, string expected)
        => Assert.Equal(expected, RemoteConnectionPropertiesViewModel.ScrubDeploymentId(input, pct));
}
