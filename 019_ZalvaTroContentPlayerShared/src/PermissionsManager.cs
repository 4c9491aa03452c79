using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Grants the Everyone group either read-only or modify rights on the listed directories.
    /// </summary>
    public class PermissionsManager
    {
        private List<string> _readOnlyPaths = new List<string>();
        public List<string> ReadOnlyPaths
        {
            get { return _readOnlyPaths; }
        }

        private List<string> _modifyPaths = new List<string>();
        public List<string> ModifyPaths
        {
            get { return _modifyPaths; }
        }

        /// <summary>
        /// WriteRights is the same as ModifyRights. The read-only case denies Write and Delete
        /// while separately allowing ReadAndExecute.
        /// </summary>
        protected static readonly FileSystemRights ReadRights = FileSystemRights.ReadAndExecute;
        protected static readonly FileSystemRights WriteRights = FileSystemRights.Modify;
        protected static readonly FileSystemRights ModifyRights = FileSystemRights.Modify;

        /// <summary>
        /// Replaces any allow rule for Everyone with Modify, inherited by subfolders and files.
        /// </summary>
        private void MakeDirectoryModifiable(DirectoryInfo dInfo, SecurityIdentifier si)
        {
            // https://msdn.microsoft.com/en-us/library/system.io.directory.setaccesscontrol(v=vs.110).aspx


            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            // Using this instead and setting InheritanceFlags to ContainerInherit|ObjectInherit 
            // is recommended for avoiding setting ACEs on individual files (see Remarks section of 
            // https://msdn.microsoft.com/en-us/library/System.IO.Directory.SetAccessControl.aspx)
            IdentityReference id = si.Translate(typeof(NTAccount));
            // Inheritance flags let the rule apply to children without writing an ACE on each
            // file.
            InheritanceFlags iFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            PropagationFlags pFlags = PropagationFlags.None;
            FileSystemAccessRule rule =
                new FileSystemAccessRule(id, ModifyRights, iFlags, pFlags, AccessControlType.Allow);
            bool modified;
            // Reset removes Everyone's existing allow rules before adding this one, so repeated
            // runs don't stack rules.
            dSecurity.ModifyAccessRule(AccessControlModification.Reset, rule, out modified);
            dInfo.SetAccessControl(dSecurity);
        }

        // https://msdn.microsoft.com/en-us/library/ms254505(v=vs.110).aspx
        private void MakeDirectoryReadOnly(DirectoryInfo dInfo, SecurityIdentifier si)
        {
            // get the existing DACL
            System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl();
            // Translate throws if the SID cannot be mapped to an account name.
            IdentityReference id = si.Translate(typeof(NTAccount));
            InheritanceFlags iFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            PropagationFlags pFlags = PropagationFlags.None;

            // add the deny write DACL to the directory     
            FileSystemAccessRule dRule = new FileSystemAccessRule(id, FileSystemRights.Write | FileSystemRights.Delete, iFlags, pFlags, AccessControlType.Deny);
            // Deny rules win over allow rules. That removes write and delete for Everyone while Read
            // is allowed below.
            bool result;
            // This Reset replaces only Everyone's deny rules.
            dSecurity.ModifyAccessRule(AccessControlModification.Reset, dRule, out result);

            FileSystemAccessRule aRule = new FileSystemAccessRule(id, ReadRights, iFlags, pFlags, AccessControlType.Allow);
            // This Reset replaces Everyone's allow rules with ReadAndExecute only.
            dSecurity.ModifyAccessRule(AccessControlModification.Reset, aRule, out result);

            // apply the changes to the directory
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Read-only folders are processed first and modify folders second. A missing directory or
        /// failed ACL write throws and stops the remaining folders.
        /// </summary>
        public void Execute()
        {
            // WorldSid is the Everyone group.
            SecurityIdentifier si = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            foreach (string dirPath in ReadOnlyPaths)
            {
                DirectoryInfo d = new DirectoryInfo(dirPath);
                MakeDirectoryReadOnly(d, si);
            }

            foreach (string dirPath in ModifyPaths)
            {
                DirectoryInfo d = new DirectoryInfo(dirPath);
                MakeDirectoryModifiable(d, si);
            }
        }

        /// <summary>
        /// Every folder the player needs. EnsurePlayerDirectoriesExist creates them in this order,
        /// parents before children.
        /// </summary>
        public static string[] PlayerDirectories()
        {
            return new[]
            {
                Paths.ZalvatroCommonDataPath,        
                Paths.LocalContentPlayerRoot,
                Paths.LocalChannelRoot,
                Paths.LocalChannelPath(),
                Paths.LocalContentPath(),
                Paths.LocalContentCachePath(),
                Paths.LocalPushDeploymentPath,
                Paths.LocalPushDeploymentContentPath,
                Paths.LocalDeploymentManagerRoot,
                Paths.LocalDeploymentManagerPath(),
                Paths.LocalDeploymentManagerContentPath(),
                Paths.LocalDeploymentManagerChannelRoot,
                Paths.LocalProfileRoot,
                Paths.LocalProfilePath(),
                Paths.LocalContentPlayerServiceLogPath,
                Paths.LocalContentPlayerServiceLogUploadPath,
                Paths.LocalContentPlayerProfileLogPath(),
                Paths.LocalContentPlayerProfileLogUploadPath(),
                Paths.LocalSettingsPath,
                Paths.LocalCloudPath,
                Paths.LocalLicensesPath,
                Paths.LocalPluginsPath
            };
        }

        /// <summary>
        /// Failures are logged and skipped, so one unwritable folder doesn't stop the others.
        /// </summary>
        public static void EnsurePlayerDirectoriesExist()
        {
            foreach (var path in PlayerDirectories())
            {
                try
                {
                    IO.EnsureDirectoryExists(path);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Unable to create player directory \"" + path + "\".", ex);
                    // If we hit this exception, it's likely a lack of sufficient permissions.
                    // We'll continue on and see how far we get in playing without available directories
                    // and deal with the exception in code later if it's needed.
                }
            }
        }

        /// <summary>
        /// Creates the folders before setting ACLs, because GetAccessControl needs each directory
        /// to exist.
        /// </summary>
        public static void CheckSignageFolderPermissions()
        {
            EnsurePlayerDirectoriesExist();

            PermissionsManager p = new PermissionsManager();

            p.ReadOnlyPaths.AddRange(ReadOnlyDirectories());
            p.ModifyPaths.AddRange(ReadWriteDirectories());

            p.Execute();
        }

        /// <summary>
        /// Parent folders are read-only to Everyone. Through inheritance, subfolders not named in
        /// ReadWriteDirectories also get the deny-write rule.
        /// </summary>
        private static string[] ReadOnlyDirectories()
        {
            return new[]
            {
                Paths.ZalvatroCommonDataPath,
                Paths.LocalContentPlayerRoot,
                Paths.LocalChannelRoot,
                Paths.LocalPluginsPath,
            };
        }

        /// <summary>
        /// Every folder here gets the deny-write rule inherited from a read-only parent if it sits
        /// under one. Deny still takes precedence over the allow set here.
        /// </summary>
        private static string[] ReadWriteDirectories()
        {
            return new[]
            {
                Paths.LocalChannelPath(),
                Paths.LocalContentPath(),
                Paths.LocalContentCachePath(),
                Paths.LocalPushDeploymentPath,
                Paths.LocalPushDeploymentContentPath,
                Paths.LocalDeploymentManagerRoot,
                Paths.LocalDeploymentManagerPath(),
                Paths.LocalDeploymentManagerContentPath(),
                Paths.LocalDeploymentManagerChannelRoot,
                Paths.LocalProfileRoot,
                Paths.LocalProfilePath(),
                Paths.LocalContentPlayerServiceLogPath,
                Paths.LocalContentPlayerServiceLogUploadPath,
                Paths.LocalContentPlayerProfileLogPath(),
                Paths.LocalContentPlayerProfileLogUploadPath(),
                Paths.LocalSettingsPath,
                Paths.LocalCloudPath,
                Paths.LocalLicensesPath,
            };
        }

        private static bool _checkedShare = false;
        public static bool CheckedShare { get { return _checkedShare; } }

        private static Share.NetError _checkShareResult;
        public static Share.NetError CheckShareResult { get { return _checkShareResult; } }

        public static event EventHandler ShareCheckCompleted;

        private static void OnShareCheckCompleted(EventArgs e)
        {
            if (ShareCheckCompleted != null)
            {
                ShareCheckCompleted(null, e);
            }
        }

        /// <summary>
        /// May run on a background thread. Anyone handling ShareCheckCompleted in the UI must
        /// marshal back themselves.
        /// </summary>
        private static void CreateShareAsyncCallback(Share.NetError netResult)
        {
            _checkedShare = true;
            _checkShareResult = netResult;
            switch (netResult)
            {
                // Zero is success. A duplicate name means the share already exists. Both count as
                // done.
                case 0:
                case Share.NetError.ERROR_DUP_NAME:
                    // Everything worked or we already have a "Signage" share
                    break;
                default:
                    // NERR_BASE is not logged, although it is still recorded as the result.
                    if (netResult != Share.NetError.NERR_BASE)
                    {
                        Logger.Error("Error trying to create Signage share. Error code: " + (int) netResult + " (" + netResult + ")");
                    }
                    break;
            }

            OnShareCheckCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// If the share already exists, no callback fires, so CheckedShare stays false and
        /// ShareCheckCompleted is not raised.
        /// </summary>
        public static void EnsureContentPlayerShareExistsAsync()
        {
            try
            {
                var signageShare = new ShareCollection().FindByName("Signage");
                if (signageShare == null)
                {
                    // NOTE If we're currently elevated, this executes synchronously and the response arrives immediately and synchronously;
                    // otherwise, a background thread handles the request and performs the callback.
                    Share.CreateShareAsync(String.Empty, Paths.LocalContentPlayerRoot, "Signage", "Example Vendor " + ContentPlayerConstants.ContentPlayerAppName + " Share", false, CreateShareAsyncCallback);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception checking Signage share.", ex);
            }
        }

        public static void RemoveCurrentSignageShare()
        {
            RemoveSignageShare(Paths.LocalContentPlayerRoot);
        }

        public static void RemoveSignageShare(string sharePath)
        {
            // Deletes the share only if it is a file-system share pointing at sharePath. The path
            // comparison ignores case.
            Share signageShare = new ShareCollection().FindByName("Signage");
            if (signageShare != null && signageShare.IsFileSystem && signageShare.Path.Equals(sharePath, StringComparison.OrdinalIgnoreCase))
            {
                // Under UAC, the delete runs through an elevated net process, which shows a
                // prompt.
                if (WindowsUtils.IsUacRequired)
                {
                    string cmdArgs = "share \"Signage\" /DELETE";

                    Process p = new Process();
                    p.StartInfo = WindowsUtils.NewElevatedProcessInfo("net", cmdArgs);
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    // The wait below is 30 seconds and throws on timeout.
                    p.Start();

                    // Hopefully won't be needed since the net command probably won't exit until it gets a response
                    if (!p.WaitForExit(30 * 1000))
                    {
                        throw new InvalidOperationException("Net controller did not respond in a reasonable amount of time.");
                    }

                    // The proc returns an error code if UAC prompt is canceled or if the net command returns an error;
                    // for the latter, the net output will have text explaining the error.
                    if (p.ExitCode != 0)
                    {
                        // A cancelled UAC prompt also lands here with a nonzero exit code.
                        throw new InvalidOperationException("Net controller could not complete the operation. Exit code: " + p.ExitCode);
                    }
                }
                else
                {
                    Share.DeleteShare("Signage");
                }
            }
        }
    }
}
