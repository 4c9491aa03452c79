using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ContentManager.Util;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace ContentManager.Util.Tests
{
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = IO.CreateTempDirectory(null);

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose() => Directory.Delete(Path, true);
    }

    public class Holder
    {
        public string Name;
        public SerializableDictionary<string, string> Map = new SerializableDictionary<string, string>();
        public SerializableDictionary<Guid, SerializableDictionary<string, string>> Nested =
            new SerializableDictionary<Guid, SerializableDictionary<string, string>>();
    }

    public class CryptNewTests
    {
        private const string ConnectionString = "Server=db01;Database=Signage;User Id=sa;Password=p@ss;word&<>";

        [Fact]
        public void StoredConnectionStringDecryptsWithItsPassword()
        {
            var stored = CryptNew.Encrypt(ConnectionString, "secret");

            Assert.NotEqual(ConnectionString, stored);
            Assert.Equal(stored, CryptNew.Encrypt(ConnectionString, "secret")); // fixed salt: stable text
            Assert.Equal(ConnectionString, CryptNew.Decrypt(stored, "secret"));
        }

        [Fact]
        public void WrongPasswordNeverYieldsTheClearText()
        {
            var stored = CryptNew.Encrypt(ConnectionString, "secret");
            try
            {
                Assert.NotEqual(ConnectionString, CryptNew.Decrypt(stored, "Secret"));
            }
            catch (CryptographicException)
            {
            }
        }
    }

    public class JsonUtilTests
    {
        [Fact]
        public void MessageFractionsKeepTheirDotUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var values = JsonUtil.DeserializeMessage(System.Text.Encoding.UTF8.GetBytes("{\"volume\":0.75}"));

                Assert.Equal("0.75", values["volume"]);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DictionaryOfGuidsLongsAndDatesComesBackAsItWasWritten()
        {
            var id = Guid.NewGuid();
            var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var longs = new System.Collections.Generic.Dictionary<Guid, long>();
            var dates = new System.Collections.Generic.Dictionary<long, DateTime>();

            JsonDictionarySerializer.Deserialize(JsonDictionarySerializer.Serialize(new System.Collections.Generic.Dictionary<Guid, long> { [id] = 5 }), longs);
            JsonDictionarySerializer.Deserialize(JsonDictionarySerializer.Serialize(new System.Collections.Generic.Dictionary<long, DateTime> { [7] = when }), dates);

            Assert.Equal(5, longs[id]);
            Assert.Equal(when, dates[7].ToUniversalTime());
        }
    }

    public class XmlSerializerTests
    {
        [Fact]
        public void FileRoundTripRestoresMainFileFromBackup()
        {
            using var temp = new TempFolder();
            var path = temp.File("Settings.xml");
            var backup = temp.File(System.IO.Path.Combine("Backup", "Settings.xml"));
            var ser = new XmlSerializer<Holder>();

            ser.ToFile(new Holder { Name = "Lobby" }, path, backup);
            Assert.True(File.Exists(backup));
            Assert.Equal("Lobby", ser.FromFile(path, backup).Name);

            File.WriteAllText(path, "<Holder><Name>broken");
            Assert.Equal("Lobby", ser.FromFile(path, backup).Name);
            Assert.Equal("Lobby", ser.FromFile(path).Name); // main file was restored from the backup
        }

        [Fact]
        public void MissingOrUnreadableFilesGiveDefault()
        {
            using var temp = new TempFolder();
            var ser = new XmlSerializer<Holder>();

            Assert.Null(ser.FromFile(temp.File("missing.xml"), temp.File("missing.bak")));
            File.WriteAllText(temp.File("bad.xml"), "not xml");
            Assert.Null(ser.FromFile(temp.File("bad.xml")));
        }
    }

    public class SerializableDictionaryTests
    {
        [Fact]
        public void XmlRoundTripKeepsPairsNestingAndNullValues()
        {
            var id = Guid.NewGuid();
            var holder = new Holder { Name = "n" };
            holder.Map["a & b"] = "<value>";
            holder.Map["empty"] = null;
            holder.Nested[id] = new SerializableDictionary<string, string> { ["x"] = "1" };
            holder.Nested[Guid.Empty] = new SerializableDictionary<string, string>();
            var ser = new XmlSerializer<Holder>();

            var copy = ser.FromString(ser.ToString(holder));

            Assert.Equal("n", copy.Name);
            Assert.Equal(2, copy.Map.Count);
            Assert.Equal("<value>", copy.Map["a & b"]);
            Assert.Null(copy.Map["empty"]);
            Assert.Equal("1", copy.Nested[id]["x"]);
            Assert.Empty(copy.Nested[Guid.Empty]);
        }

        [Fact]
        public void EmptyDictionaryRoundTrips()
        {
            var ser = new XmlSerializer<Holder>();
            var copy = ser.FromString(ser.ToString(new Holder()));
            Assert.Empty(copy.Map);
            Assert.Empty(copy.Nested);
        }
    }

    public class ZipUtilTests
    {
        [Theory]
        [InlineData("folder/image.png", true)]
        [InlineData("a..b/file.txt", true)]
        [InlineData("../evil.txt", false)]
        [InlineData("folder\\..\\..\\evil.txt", false)]
        [InlineData("/etc/evil.txt", false)]
        [InlineData("C:evil.txt", false)]
        public void ArchiveIsValidOnlyWithoutEscapingEntries(string entryName, bool expected)
        {
            using var temp = new TempFolder();
            var zipPath = temp.File("content.zip");
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                archive.CreateEntry("ok.txt");
                archive.CreateEntry(entryName);
            }

            using (var archive = ZipFile.OpenRead(zipPath))
                Assert.Equal(expected, ZipUtil.IsZipArchiveValid(archive));
        }
    }

    public class PathsTests
    {
        [Fact]
        public void PathsFollowTheCommonDataPathAndMassagedNames()
        {
            using var temp = new TempFolder();
            try
            {
                Paths.SetZalvatroCommonDataPath(temp.Path);
                RegistryTweaks.CheckForCustomZalvatroCommonDataPath(); // no registry value: path kept

                var channel = Path.Combine(temp.Path, "Signage", "Channels", "(default)");
                Assert.Equal(Path.Combine(channel, "Deployment.xml"), Paths.DeploymentPath(null));
                Assert.Equal(Path.Combine(channel, "Deployment.bin"), Paths.DeploymentEncryptedPath(" (DEFAULT) "));
                Assert.Equal(Path.Combine(channel, "Content"), Paths.LocalContentPath());
                Assert.Equal(Paths.ProfileSettingsPath("Lobby"), Paths.ProfileSettingsPath(" Lobby "));
                Assert.StartsWith(Paths.LocalProfileRoot, Paths.LocalContentPlayerProfileLogUploadPath("Lobby"));
                Assert.StartsWith(temp.Path, Paths.DeviceSettingsBackupPath);
                Assert.StartsWith(temp.Path, Paths.LocalDeploymentManagerCachePath("abc"));

                Assert.True(Paths.IsDefaultChannel(""));
                Assert.True(Paths.IsDefaultProfile("(Default)"));
                Assert.False(Paths.IsDefaultProfile("Lobby"));
                Assert.True(Paths.AreChannelIdsEqual("ABC", " abc"));
                Assert.False(Paths.AreProfileNamesEqual("Lobby", null));
            }
            finally
            {
                Paths.SetZalvatroCommonDataPath(null);
            }
            Assert.False(Paths.ZalvatroCommonDataPath.StartsWith(temp.Path));
        }
    }

    public class CryptoUtilTests
    {
        [Fact]
        public void PemCertificateAndRsaKeyBecomeLoadablePfx()
        {
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new SecureRandom(), 2048));
            var keyPair = keyGenerator.GenerateKeyPair();
            var certGenerator = new X509V3CertificateGenerator();
            var name = new X509Name("CN=device");
            certGenerator.SetSerialNumber(BigInteger.One);
            certGenerator.SetIssuerDN(name);
            certGenerator.SetSubjectDN(name);
            certGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGenerator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certGenerator.SetPublicKey(keyPair.Public);
            var cert = certGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private));

            var pfx = CryptoUtil.ConvertToPfx(ToPem(cert), ToPem(keyPair), "pw");

            var loaded = new X509Certificate2(pfx, "pw");
            Assert.True(loaded.HasPrivateKey);
            Assert.Contains("CN=device", loaded.Subject);
            Assert.Throws<ArgumentException>(() => CryptoUtil.ConvertToPfx(ToPem(cert), ToPem(cert), "pw"));
        }

        private static string ToPem(object obj)
        {
            using var writer = new StringWriter();
            new PemWriter(writer).WriteObject(obj);
            return writer.ToString();
        }
    }
}
