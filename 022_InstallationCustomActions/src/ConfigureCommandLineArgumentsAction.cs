/*
 * Decides which installer arguments to add and writes them to one registry value, after whatever
 * that value already held. Execute first computes each argument, either from a shared property or
 * from whether a startup shortcut exists. It then reads the old registry value before overwriting
 * it. The old value is kept in _newArgs so RollbackExecute can restore it, and rollback writes
 * only when Execute found arguments to add.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Kjs.AppLife.Update.Engine.Core;

namespace InstallationCustomActions
{
    [DisplayName("Configure CPWin Installer Command Line Arguments")]
    [Description("Determine command line arguments that need to be supplied to CPWin installer and write them to the Registry.")]
    [Category("Registry")]
    public class ConfigureCommandLineArgumentsAction : UpdateAction
    {
        private const string InstallMonitorKey = "INSTALLMONITORINCOMMONSTARTUP";
        private const string InstallPlayerKey = "INSTALLPLAYERINCOMMONSTARTUP";
        private const string KeyInstallerCommandLineArguments = "InstallerCommandLineArguments";

        /// <summary>
        /// Holds both the computed pairs and the original registry value, so rollback depends on
        /// this same instance having run Execute.
        /// </summary>
        private readonly CommandLineArguments _newArgs = new CommandLineArguments();

        private void Log(string message, UpdateContext context)
        {
            StringBuilder logBuilder = new StringBuilder($"{nameof(ConfigureCommandLineArgumentsAction)}");
            logBuilder.Append(": ");
            logBuilder.Append(message);
            context.Log.WriteLine(logBuilder.ToString());
        }

        public override void Execute(UpdateContext context)
        {
            ComputeNewArgs(context);

            if (_newArgs.HasValues)
            {
                // The original must be read before WriteRegValue overwrites it; otherwise Value
                // would omit it and rollback would restore the new value instead.
                StoreOriginalValue();
                Log($"Stored original value \"{_newArgs.OriginalValue ?? string.Empty}\".", context);
                WriteRegValue(_newArgs.Value);
                Log($"New value: \"{_newArgs.Value}\".", context);
            }
            else
            {
                Log("No new args to write.", context);
            }
        }

        private void ComputeNewArgs(UpdateContext context)
        {
            // This call order puts the monitor pair before the player pair in the joined value.
            CheckForInstallMonitorArg(context);
            CheckForInstallPlayerArg(context);
        }

        private void CheckForInstallMonitorArg(UpdateContext context)
        {
            if (TryGetInstallMonitorArg(context, out object newArg))
            {
                _newArgs.Add(InstallMonitorKey, newArg);
            }
        }

        private bool TryGetInstallMonitorArg(UpdateContext context, out object value)
        {
            // A shared property wins whenever its key is present, even if its value is null.
            // Failing that, a monitor shortcut in the common startup folder implies "1".
            if (TryGetSharedProperty(context, InstallMonitorKey, out value))
            {
                return true;
            }
            else if (File.Exists(ContentPlayerMonitorShortcutPath))
            {
                value = "1";
                return true;
            }
            else
            {
                return false;
            }
        }

        private void CheckForInstallPlayerArg(UpdateContext context)
        {
            if (TryGetInstallPlayerArg(context, out object newArg))
            {
                _newArgs.Add(InstallPlayerKey, newArg);
            }
        }

        /// <summary>
        /// Uses the same lookup order as the monitor argument, but checks for the player shortcut.
        /// </summary>
        private bool TryGetInstallPlayerArg(UpdateContext context, out object value)
        {
            if (TryGetSharedProperty(context, InstallPlayerKey, out value))
            {
                return true;
            }
            else if (File.Exists(ContentPlayerShortcutPath))
            {
                value = "1";
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool TryGetSharedProperty(UpdateContext context, string key, out object value)
        {
            if (context.SharedProperties.Contains(key))
            {
                value = context.SharedProperties[key];
                return true;
            }
            
            value = null;
            return false;
        }

        private void StoreOriginalValue()
        {
            _newArgs.OriginalValue = new ZalvatroRegistryKey().ReadValue(KeyInstallerCommandLineArguments);
        }

        private void WriteRegValue(string value)
        {
            new ZalvatroRegistryKey().WriteValue(KeyInstallerCommandLineArguments, value);
        }

        /// <summary>
        /// Resolved on each access, so both shortcut paths follow the machine's common startup
        /// folder.
        /// </summary>
        private string CommonStartupFolder => Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);

        private string ContentPlayerMonitorShortcutPath =>
            Path.Combine(CommonStartupFolder, "Content Player Monitor.lnk");

        private string ContentPlayerShortcutPath => Path.Combine(CommonStartupFolder, "Content Player.lnk");

        public override void RollbackExecute(UpdateContext context)
        {
            if (_newArgs.HasValues)
            {
                Log("Rolling back args.", context);
                // A null original becomes an empty string, so rollback leaves an empty value
                // rather than removing it.
                WriteRegValue(_newArgs.OriginalValue ?? string.Empty);
            }
        }
    }
}
