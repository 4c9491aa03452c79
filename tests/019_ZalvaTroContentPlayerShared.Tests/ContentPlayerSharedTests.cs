using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.Util;
using Xunit;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;

public class ServiceMessageTests
{
    [Fact]
    public void ServiceRequest_RoundTripsThroughPipeBytes_AsItsConcreteType()
    {
        var ser = new XmlSerializer<ServiceRequest>();
        var sent = new ServiceRequestWritePersistentVariable
        {
            ProfileName = "(default)", DeploymentId = "7", Domain = Guid.NewGuid(), Key = "k", Value = "v"
        };
        var got = Assert.IsType<ServiceRequestWritePersistentVariable>(
            PipeUtil.RequestFromBytes(PipeUtil.RequestToBytes<ServiceRequest>(sent, ser), ser));
        Assert.Equal(sent.Id, got.Id);
        Assert.Equal(sent.Domain, got.Domain);
        Assert.Equal("v", got.Value);
    }

    [Fact]
    public void ServiceResponse_CarriesResultAndMaps()
    {
        var ser = new XmlSerializer<ServiceResponse>();
        var labels = new SerializableDictionary<string, string> { ["site"] = "north" };
        ServiceResponse sent = new ServiceResponseReadCloudLabels { Success = true, FailureMessage = "", CloudLabels = labels };
        var got = Assert.IsType<ServiceResponseReadCloudLabels>(
            PipeUtil.ResponseFromBytes(PipeUtil.ResponseToBytes(sent, ser), ser));
        Assert.True(got.Success);
        Assert.Equal("north", got.CloudLabels["site"]);
    }

    [Fact]
    public void RemovedVariables_ReachThePlayerThroughPipeBytes()
    {
        var ser = new XmlSerializer<PlayerRequest>();
        var removed = new KeyValuePair<Guid, string>(Guid.NewGuid(), "score");
        PlayerRequest sent = new PlayerRequestPersistentVariablesRemoved { RemovedVariables = new HashSet<KeyValuePair<Guid, string>> { removed } };
        var got = Assert.IsType<PlayerRequestPersistentVariablesRemoved>(
            PipeUtil.RequestFromBytes(PipeUtil.RequestToBytes(sent, ser), ser));
        Assert.Equal(removed, Assert.Single(got.RemovedVariables));
    }
}

public class DeploymentFileTests
{
    [Fact]
    public void EncryptedDeploymentThatFailsToLoad_LeavesNoPlaintextBehind()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        try
        {
            string src = Path.Combine(dir, "src.txt"), xml = Path.Combine(dir, "Deployment.xml");
            File.WriteAllText(src, "not a deployment");
            DeploymentUtil.WriteDeploymentDataEncrypted(src, Path.Combine(dir, "Deployment.bin"));

            Assert.ThrowsAny<Exception>(() => DeploymentUtil.DeploymentDataFromFile(xml, null));
            Assert.False(File.Exists(xml));
        }
        finally { Directory.Delete(dir, true); }
    }
}

public class PlayLogFileUtilsTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public PlayLogFileUtilsTests() { Directory.CreateDirectory(_dir); }
    public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

    [Fact]
    public void DeleteEmptyFiles_RemovesOnlyOldNearlyEmptyLogs()
    {
        string oldEmpty = PlayLogFileUtils.FilePath(DateTime.Now.AddDays(-10), "play", ".log", _dir);
        string oldFull = PlayLogFileUtils.FilePath(DateTime.Now.AddDays(-9), "play", ".log", _dir);
        string newEmpty = PlayLogFileUtils.FilePath(DateTime.Now, "play", ".log", _dir);
        File.WriteAllText(oldEmpty, "");
        File.WriteAllText(oldFull, "0123456789");
        File.WriteAllText(newEmpty, "");

        PlayLogFileUtils.DeleteEmptyFiles("play", ".log", _dir, 3);

        Assert.False(File.Exists(oldEmpty));
        Assert.True(File.Exists(oldFull));
        Assert.True(File.Exists(newEmpty));
    }

    [Fact]
    public void MoveFiles_MovesMatchingLogsOnly()
    {
        string log = PlayLogFileUtils.FilePath(DateTime.Now, "play", ".log", _dir);
        File.WriteAllText(log, "x");
        File.WriteAllText(Path.Combine(_dir, "other.txt"), "x");
        string to = Path.Combine(_dir, "upload");
        Directory.CreateDirectory(to);

        PlayLogFileUtils.MoveFiles("play", ".log", _dir, to);

        // The moved copy gets a random suffix so names never clash in the upload folder.
        string moved = Assert.Single(Directory.GetFiles(to));
        Assert.StartsWith(Path.GetFileNameWithoutExtension(log) + "-", Path.GetFileName(moved));
        Assert.False(File.Exists(log));
        Assert.True(File.Exists(Path.Combine(_dir, "other.txt")));
    }
}

public class FileEncryptorTests
{
    [Fact]
    public void EncryptThenDecrypt_RestoresContent_AndCipherDiffers()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        try
        {
            string xml = Path.Combine(dir, "Deployment.xml"), bin = Path.Combine(dir, "Deployment.bin"), back = Path.Combine(dir, "back.xml");
            File.WriteAllText(xml, "<DeploymentData/>");
            var enc = new FileEncryptor();
            enc.EncryptFile(xml, bin);
            Assert.DoesNotContain("DeploymentData", File.ReadAllText(bin));
            enc.DecryptFile(bin, back);
            Assert.Equal("<DeploymentData/>", File.ReadAllText(back));
        }
        finally { Directory.Delete(dir, true); }
    }
}

public class HotSpotTests
{
    [Fact]
    public void Sampler_MatchesASequencePartlyThenExactly_AndStartsOverOnAMiss()
    {
        var sequence = new ContentManager.DataModel.PlayerHotSpotSequence
        {
            Spots = new ContentManager.DataModel.PlayerHotSpotShape[]
            {
                new ContentManager.DataModel.PlayerHotSpotRectangle(0, 0, 50, 50),
                new ContentManager.DataModel.PlayerHotSpotRectangle(0.5, 0.5, 50, 50)
            }
        };
        var size = new ZalvaTro.Base.SizeD(100, 100);
        var sampler = new PlayerHotSpotSampler();

        sampler.Add(10, 10);
        Assert.Same(sequence, sampler.Test(new[] { sequence }, size).PartialMatches.Single());
        sampler.Add(60, 60);
        Assert.Same(sequence, sampler.Test(new[] { sequence }, size).ExactMatches.Single());

        sampler.Add(60, 60); // the exact match cleared the touches: this one starts the sequence and misses
        var miss = sampler.Test(new[] { sequence }, size);
        Assert.Empty(miss.PartialMatches.Concat(miss.ExactMatches));
        sampler.Add(10, 10);
        Assert.Single(sampler.Test(new[] { sequence }, size).PartialMatches);
    }
}
