using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZALVATRO.Import.Apps;
using static Logging;
using System;
using System.IO;
using System.Xml.Serialization;

namespace ZalvaTro.Download.Cache
{
    /// <summary>
    /// Cache strategy for App files.
    ///
    /// This cache strategy extracts the app contents into the working directory for Apps
    /// which is a location that Windows allows us to write to.
    ///
    /// I also takes in the deployment manifest and updates the paths so applications that require
    /// local paths (like CMS) have access to them.
    /// </summary>
    public class AppStrategy : BaseStrategy
    {
        /// <summary>
        /// Expands the app into the local apps folder and returns its deployment data with paths
        /// pointing there.
        /// </summary>
        public override object LoadFromStream(Stream stream, DynamicUrl dynamicUrl)
        {
            using var import = new AppImport(stream);
            try
            {
                var appsDirectory = Paths.LocalAppsPath;
                // AppManifest is set only after expansion succeeds, so it stays from an earlier
                // load if this throws.
                var outputDirectory = import.CheckOutputDirectoryAndExpandApp(appsDirectory);
                this.AppManifest = import.AppManifest;
                var deploymentPath = Path.Combine(outputDirectory, "Deployment.xml");

                if (!File.Exists(deploymentPath))
                {
                    throw new ArgumentException($"App {AppManifest} does not have a deployment file in the working directory.");
                }

                // We do our best to make sure that absolute paths from the original project don't
                // leak over the network, and would point to a location on the local disk instead,
                // so deserialization would succeed.
                //
                // Unfortunately, some applications (such as CMS) access content using absolute
                // paths rather than relative paths which means they are not able to access content
                // files when received via deployment - we need to ensure the paths resolve to
                // the *new* location.
                var deploymentData = new XmlSerializer<DeploymentData>().FromFile(deploymentPath);

                // We need to update inter-deployment references after loading from XML.
                deploymentData.UpdateReferences();

                import.AdjustPaths(deploymentData, appsDirectory);
                DeploymentData = deploymentData;
            }
            catch (Exception x)
            {
                Logger.Error("Unexpected error while expanding app.", x);
            }

            return DeploymentData;
        }

        /// <summary>
        /// Returns true only when the expanded folder exists, is not empty and holds readable
        /// Manifest.xml and Deployment.xml; paths here are not adjusted again.
        /// </summary>
        public static bool TryGetLocalExpandedApp(SignAppManifest originalManifest, out DeploymentData deploymentData, out SignAppManifest manifest)
        {
            deploymentData = null;
            manifest = null;

            var appsDirectory = Paths.LocalAppsPath;
            var outputDirectory = AppImport.OutputDirectory(originalManifest, appsDirectory);

            try
            {
                if (Directory.Exists(outputDirectory) && !IO.IsDirectoryEmpty(outputDirectory))
                {
                    var manifestPath = Path.Combine(outputDirectory, "Manifest.xml");

                    if (!File.Exists(manifestPath))
                    {
                        throw new ArgumentException($"App {originalManifest} does not have a manifest file in the working directory.");
                    }

                    manifest = new XmlSerializer<SignAppManifest>().FromFile(manifestPath);

                    var deploymentPath = Path.Combine(outputDirectory, "Deployment.xml");

                    if (!File.Exists(deploymentPath))
                    {
                        throw new ArgumentException($"App {originalManifest} does not have a deployment file in the working directory.");
                    }

                    deploymentData = new XmlSerializer<DeploymentData>().FromFile(deploymentPath);

                    // We need to update inter-deployment references after loading from XML.
                    deploymentData.UpdateReferences();

                    return true;
                }
            }
            catch (Exception x)
            {
                Logger.Error($"Error while checking local, expanded app \"{originalManifest.Name}\".", x);
            }

            return false;
        }

        /// <summary>
        /// Kept out of XML so only the strategy's own settings are serialized.
        /// </summary>
        [XmlIgnore]
        public SignAppManifest AppManifest { get; private set; }

        [XmlIgnore]
        public DeploymentData DeploymentData { get; private set; }
    }
}
