using ContentManager.DataModel;
using ContentManager.Util;
using static ContentManager.Util.IO;
using ZalvaTro.PlayerManagerLink;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalvaTro.ContentPlayerShared.DeploymentManagement
{
    public static class DeploymentUtil
    {
        /// <summary>
        /// Loads every channel directory into a configuration. A channel whose deployment data
        /// cannot be read is skipped. Unreadable attributes or activation data leave that part null
        /// instead of dropping the channel.
        /// </summary>
        public static IEnumerable<DeploymentConfiguration> LoadAllConfigurationsFromFile()
        {
            var attribSer = new XmlSerializer<DeploymentAttributes>();
            var dataSer = new XmlSerializer<DeploymentData>();
            var settingsSer = new XmlSerializer<DeploymentSettings>();
            var statusSer = new XmlSerializer<DeploymentStatus>();
            var confs = new List<DeploymentConfiguration>();

            foreach (string id in AllChannelIds)
            {
                // A missing or unreadable settings file, once the backup path has also been tried,
                // falls back to default settings rather than failing the channel.
                DeploymentSettings set = settingsSer.FromFile(Paths.DeploymentSettingsPath(id), Paths.DeploymentSettingsBackupPath(id)) ?? new DeploymentSettings();
                DeploymentStatus status = statusSer.FromFile(Paths.DeploymentStatusPath(id), null) ?? new DeploymentStatus();

                Logging.Logger.Debug("Calling DeploymentDataLiteFromFile from LoadAllConfigurationsFromFile");
                DeploymentData data = DeploymentDataLiteFromFile(Paths.DeploymentPath(id), Paths.DeploymentLitePath(id), dataSer);

                if (data == null)
                {
                    Logging.Logger.Warn("DeploymentManager: deployment file could not be loaded for " + ForWhat(id) + ". Ignoring.");
                    continue;
                }

                string attribsFile = Paths.AttributesPath(id);
                DeploymentAttributes attribs = null;
                if (File.Exists(attribsFile))
                {
                    try
                    {
                        attribs = DeploymentAttributesFromFile(attribsFile, attribSer);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Error deserializing deployment attributes.", ex);
                    }
                }

                string dynActFile = Paths.DynamicActivationPath(id);
                DynamicActivationData dynamActData = null;
                if (File.Exists(dynActFile))
                {
                    try
                    {
                        dynamActData = DynamicActivationDataFromFile(dynActFile);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Error deserializing dynamic activation data.", ex);
                    }
                }

                var conf = new DeploymentConfiguration(id, data, attribs, dynamActData);
                // Values are copied into the configuration's own instances, which its setters also
                // guarantee.
                conf.Settings.Assign(set);
                conf.Status.Assign(status);
                confs.Add(conf);
            }

            return confs;
        }

        /// <summary>
        /// Returns an enumeration of the id of every deployment located on this machine.
        /// </summary>
        public static IEnumerable<string> AllChannelIds => Directory.GetDirectories(Paths.LocalChannelRoot).Select(x => Path.GetFileName(x));

        public static string ForWhat(string channelId)
        {
            return "channel \"" + Paths.MassageChannelId(channelId) + "\"";
        }

        /// <summary>
        /// Returns the lite deployment data and rebuilds the lite file first if it is missing or
        /// out of date. When only the encrypted .bin exists, both files are read from their .bin
        /// forms and the decrypted lite .xml is removed after reading. Any failure is logged and
        /// gives null.
        /// </summary>
        public static DeploymentData DeploymentDataLiteFromFile(string deploymentPath, string deploymentLitePath, XmlSerializer<DeploymentData> ser)
        {
            try
            {
                bool useBinFile = false;
                bool decryptBin = false;
                string binPath = Path.ChangeExtension(deploymentPath, ".bin");
                string binLitePath = Path.ChangeExtension(deploymentLitePath, ".bin");

                // Set the paths for the main deployment XML file (could be .bin after decrypt), and the decrypted file deleted after use.
                string depPath = deploymentPath;
                string depLitePath = deploymentLitePath;

                if (!File.Exists(deploymentPath) && File.Exists(binPath))
                {
                    // For encrypted path, set files to .bin extensions
                    depPath = binPath;
                    depLitePath = binLitePath;
                    useBinFile = true;
                }

                FileInfo fiDep = new FileInfo(depPath);
                if (!fiDep.Exists)
                {
                    return null;
                }

                FileInfo fiDepLite = new FileInfo(depLitePath);

                // Staleness is detected by write time alone. WriteDeploymentDataLite copies the
                // full file's time onto the lite file, so equal times mean the lite file is
                // current.
                if (!fiDepLite.Exists || IO.CompareLastWriteTime(fiDep, fiDepLite) != 0)
                {
                    // lite deployment does not exist, or deployment has been updated since last lite write. write it now.
                    DeploymentData dep = DeploymentDataFromFile(deploymentPath, ser);
                    if (dep != null)
                    {
                        Logging.Logger.Debug("DeploymentDataLiteFromFile: writing deployment data lite");
                        // based on full data file written by other process on player machine
                        // always writes as .xml, then encrypts and deletes ie. producing the same result as PlayerManager on PMS.
                        WriteDeploymentDataLite(depLitePath, dep, fiDep.FullName, ser);
                    }
                }

                if (useBinFile)
                {
                    //decrypt .bin to .xml file
                    DecryptFile(binLitePath, deploymentLitePath);
                    fiDepLite = new FileInfo(deploymentLitePath);
                    decryptBin = true;
                }

                DeploymentData dd;
                // The stream must be closed before the decrypted file is deleted below.
                try
                {
                    using (Stream stream = fiDepLite.OpenRead())
                    {
                        dd = ser.FromStream(stream);
                    }
                }
                finally
                {
                    if (decryptBin)
                    {
                        // delete decrypted .xml file
                        fiDepLite.Delete();
                    }
                }
                return dd;
            }
            catch (Exception e)
            {
                Logging.Logger.Error("DeploymentDataLiteFromFile error.", e);
                return null;
            }
        }

        /// <summary>
        /// Write player-specific deployment file
        /// </summary>
        /// <param name="fullDeploymentPath">used to copy last write time</param>
        public static void WriteDeploymentDataLite(string deploymentLitePath, DeploymentData newData, string fullDeploymentPath, XmlSerializer<DeploymentData> dataSer)
        {
            bool encrypt = fullDeploymentPath.EndsWith(".bin");
            // lite data file is always written as .xml and then encrypted if needed
            // ie. output is identical to PlayerManager which writes and encrypts full ContentUpdates deployment data locally on PMS
            string xmlDeploymentLitePath = Path.ChangeExtension(deploymentLitePath, ".xml");
            string binDeploymentLitePath = Path.ChangeExtension(deploymentLitePath, ".bin");

            var depFileInfo = new FileInfo(xmlDeploymentLitePath);
            using (Stream stream = depFileInfo.Create())
            {
                // IsLite changes how the data serializes. It is reset in finally so the caller's
                // object is not left marked lite if serialization throws.
                newData.IsLite = true;
                try
                {
                    dataSer.ToStream(newData, stream);
                }
                finally
                {
                    newData.IsLite = false;
                }
            }
            if (encrypt)
            {
                // .xml written locally, convert to .bin and delete (same as PMS step)
                EncryptFile(xmlDeploymentLitePath, binDeploymentLitePath);
                // The plaintext is removed once the encrypted copy exists, so only the .bin
                // remains beside an encrypted deployment.
                depFileInfo.Delete();

                // update fileinfo to use binary output
                depFileInfo = new FileInfo(binDeploymentLitePath);
            }

            // copy the last write time to enable IO.CompareLastWriteTime elsewhere
            // PMS 6.2 and earlier would create a new file on disk each time, so copy original here.
            // if last write timestamps differ the lite version will be considered out of date and recreated by player.
            depFileInfo.CreationTimeUtc = depFileInfo.LastWriteTimeUtc = File.GetLastWriteTimeUtc(fullDeploymentPath);
        }

        public static DynamicActivationData DynamicActivationDataFromFile(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return DynamicActivationDataFromStream(stream);
            }
        }

        public static DynamicActivationData DynamicActivationDataFromStream(Stream stream)
        {
            var ser = new XmlSerializer<DynamicActivationData>();
            return ser.FromStream(stream);
        }

        public static DeploymentAttributes DeploymentAttributesFromFile(string path, XmlSerializer<DeploymentAttributes> ser)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return DeploymentAttributesFromStream(stream, ser);
            }
        }

        internal static DeploymentAttributes DeploymentAttributesFromStream(Stream stream, XmlSerializer<DeploymentAttributes> ser)
        {
            ser = ser ?? new XmlSerializer<DeploymentAttributes>();
            return ser.FromStream(stream);
        }

        /// <summary>
        /// Reads from .xml, or, when only the .bin exists, decrypts it to the .xml path first. That
        /// temporary plaintext is deleted after reading, also if reading throws.
        /// </summary>
        public static DeploymentData DeploymentDataFromFile(string path, XmlSerializer<DeploymentData> ser)
        {
            string deployPath = path;
            bool origFileIsBin = false;
            string binPath = Path.ChangeExtension(deployPath, ".bin");
            if (!File.Exists(deployPath) && File.Exists(binPath))
            {
                DecryptFile(binPath, deployPath);
                origFileIsBin = true;
            }

            DeploymentData dd;

            try
            {
                using (Stream stream = File.OpenRead(deployPath))
                {
                    dd = DeploymentDataFromStream(stream, ser);
                }
            }
            finally
            {
                if (origFileIsBin)
                {
                    // if original file was encrypted and we decrypted for a read, delete it..
                    File.Delete(deployPath);
                }
            }
            return dd;
        }

        /// <summary>
        /// Encrypts sourcePath into destPath and then deletes any .xml beside destPath, so no
        /// plaintext copy remains next to the encrypted deployment.
        /// </summary>
        public static void WriteDeploymentDataEncrypted(string sourcePath, string destPath)
        {
            //encrypt deployment
            EncryptFile(sourcePath, destPath);
            //remove the plain .xml file next to the encrypted deployment
            string pathFile = Path.ChangeExtension(destPath, ".xml");
            if (File.Exists(pathFile))
            {
                File.Delete(pathFile);
            }
        }

        public static DeploymentData DeploymentDataFromStream(
            Stream stream
            , XmlSerializer<DeploymentData> ser)
        {
            if (ser == null)
            {
                ser = new XmlSerializer<DeploymentData>();
            }
            DeploymentData dep = ser.FromStream(stream);
            // Data read here has its references rebuilt before it is returned. A null result from
            // the serializer would throw at this call.
            dep.UpdateReferences();
            return dep;
        }

        private static void EncryptFile(string inputFilePath, string outputFilePath)
        {
            IFileEncryptor encryptor = new FileEncryptor();
            encryptor.EncryptFile(inputFilePath, outputFilePath);
        }

        private static void DecryptFile(string inputFilePath, string outputFilePath)
        {
            IFileEncryptor encryptor = new FileEncryptor();
            encryptor.DecryptFile(inputFilePath, outputFilePath);
        }
    }
}
