/*
 * Resolves the folders a player machine uses from its deployment type: the signage root, the
 * staging area for a new deployment, the content folder and the log folders. It also carries the
 * outcome of one deployment as data plus an optional error. Local machines map to fixed local
 * paths and Custom machines to subfolders of their own custom path. Other types mostly fall
 * through to network paths built from the computer name. The content and profile-log lookups check
 * the disk and fall back to a folder under the signage root when the preferred folder is missing.
 */
using System.IO;
using System.Xml.Serialization;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class Deployment
    {
        /// <summary>
        /// Reads the three deciding fields off the machine and defers to the overload below, so
        /// both overloads give the same answer.
        /// </summary>
        public static string SignagePath(Machine machine)
        {
            return SignagePath(machine.DeploymentType, machine.CustomDeploymentPath, machine.ComputerName);
        }

        /// <summary>
        /// Sftp is the only type here that yields an empty string; for Custom the stored custom
        /// path is returned unchanged, and it may be null.
        /// </summary>
        public static string SignagePath(MachineDeploymentType deploymentType, string? customDeploymentPath, string? computerName)
        {
            return deploymentType switch
            {
                MachineDeploymentType.Local => Paths.LocalContentPlayerRoot,
                MachineDeploymentType.Custom => customDeploymentPath,
                MachineDeploymentType.Sftp => string.Empty,
                _ => Paths.NetworkedSignagePath(computerName)
            };
        }

        public static string NewDeploymentPath(Machine machine)
        {
            // Unlike SignagePath, Sftp has no branch here and takes the networked path; for
            // Custom, a custom path C gives C/NewDeployment.
            return machine.DeploymentType switch
            {
                MachineDeploymentType.Custom => Path.Combine(machine.CustomDeploymentPath, "NewDeployment"),
                MachineDeploymentType.Local => Paths.LocalPushDeploymentPath,
                _ => Paths.NetworkedPushDeploymentPath(machine.ComputerName),
            };
        }

        public static string NewDeploymentContentPath(Machine machine)
        {
            // For Custom the result nests inside NewDeploymentPath, so a custom path C gives
            // C/NewDeployment/Content.
            return machine.DeploymentType switch
            {
                MachineDeploymentType.Custom => Path.Combine(NewDeploymentPath(machine), "Content"),
                MachineDeploymentType.Local => Paths.LocalPushDeploymentContentPath,
                _ => Paths.NetworkedPushDeploymentContentPath(machine.ComputerName),
            };
        }

        public static string ContentPath(Machine machine)
        {
            return machine.DeploymentType switch
            {
                MachineDeploymentType.Custom => Path.Combine(machine.CustomDeploymentPath, "Content"),
                MachineDeploymentType.Local => LocalContentPath(machine),
                _ => NetworkedContentPath(machine)
            };
        }

        /// <summary>
        /// Probes the disk: if the configured local content folder does not exist, the Content
        /// folder under the local player root is used instead; the machine argument is not read.
        /// </summary>
        private static string LocalContentPath(Machine machine)
        {
            var contentPath = Paths.LocalContentPath(null);
            if (!Directory.Exists(contentPath))
            {
                contentPath = Path.Combine(Paths.LocalContentPlayerRoot, "Content");
            }
            return contentPath;
        }

        /// <summary>
        /// Same probe as the local case, but against the paths built from the machine's computer
        /// name.
        /// </summary>
        private static string NetworkedContentPath(Machine machine)
        {
            var contentPath = Paths.NetworkedContentPath(machine.ComputerName, null);
            if (!Directory.Exists(contentPath))
            {
                contentPath = Path.Combine(Paths.NetworkedSignagePath(machine.ComputerName), "Content");
            }
            return contentPath;
        }


        public static string ContentPlayerServiceLogPath(Machine machine)
        {
            return ContentPlayerServiceLogPath(machine.DeploymentType, machine.CustomDeploymentPath, machine.ComputerName);
        }

        /// <summary>
        /// With signage path D, returns D/Profiles/(default)/Logs when D/Profiles/(default) exists,
        /// and D/Logs otherwise.
        /// </summary>
        public static string ContentPlayerProfileLogPath(Machine machine)
        {
            var deploymentPath = SignagePath(machine.DeploymentType, machine.CustomDeploymentPath, machine.ComputerName);
            var defaultProfileLogPath = Path.Combine(deploymentPath, "Profiles", "(default)");
            return !Directory.Exists(defaultProfileLogPath)
                ? Path.Combine(deploymentPath, "Logs")
                : Path.Combine(defaultProfileLogPath, "Logs");
        }

        /// <summary>
        /// Custom machines keep service logs in C/Logs under their custom path C; Local and the
        /// remaining types use the configured service log locations.
        /// </summary>
        public static string ContentPlayerServiceLogPath(MachineDeploymentType deploymentType, string? customDeploymentPath, string? computerName)
        {
            return deploymentType switch
            {
                MachineDeploymentType.Custom => Path.Combine(customDeploymentPath, "Logs"),
                MachineDeploymentType.Local => Paths.LocalContentPlayerServiceLogPath,
                _ => Paths.NetworkedContentPlayerServiceLogPath(computerName),
            };
        }

        public DeploymentData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public DeploymentError? Error
        {
            get { return _error; }
            set { _error = value; }
        }

        #region Private fields

        private DeploymentData _data;
        private DeploymentError? _error;

        #endregion
    }
}
