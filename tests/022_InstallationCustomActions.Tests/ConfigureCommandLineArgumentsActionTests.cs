using System;
using System.IO;
using Kjs.AppLife.Update.Engine.Core;
using Microsoft.Win32;
using Xunit;

namespace InstallationCustomActions.Tests
{
    // Mono keeps HKLM in files under MONO_REGISTRY_PATH (read once, on first registry use), and gives an
    // empty CommonStartup folder, so the action looks for its shortcuts in the current directory.
    public class ConfigureCommandLineArgumentsActionTests : IDisposable
    {
        private const string KeyPath = @"SOFTWARE\Four Winds Interactive";
        private const string ValueName = "InstallerCommandLineArguments";
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "022tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldCurrentDirectory = Environment.CurrentDirectory;
        private readonly string _startup;

        static ConfigureCommandLineArgumentsActionTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        public ConfigureCommandLineArgumentsActionTests()
        {
            _startup = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_startup);
            Environment.CurrentDirectory = _startup;
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldCurrentDirectory;
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
            Directory.Delete(_startup, true);
        }

        private static object StoredValue()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                return key?.GetValue(ValueName);
            }
        }

        private static void Store(object value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                key.SetValue(ValueName, value, kind);
            }
        }

        private void Shortcut(string name) =>
            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), name), "");

        [Fact]
        public void Execute_WritesArgsAfterOriginal_AndRollbackRestoresOriginal()
        {
            Store("A=1", RegistryValueKind.String);
            Shortcut("Content Player.lnk");
            var log = new StringWriter();
            var context = new UpdateContext(log);
            context.SharedProperties["INSTALLMONITORINCOMMONSTARTUP"] = "0";
            var action = new ConfigureCommandLineArgumentsAction();

            action.Execute(context);
            Assert.Equal("A=1,INSTALLMONITORINCOMMONSTARTUP=0,INSTALLPLAYERINCOMMONSTARTUP=1", StoredValue());
            Assert.Contains("Stored original value \"A=1\".", log.ToString());

            action.RollbackExecute(context);
            Assert.Equal("A=1", StoredValue());
            Assert.Contains("Rolling back args.", log.ToString());
        }

        [Theory]
        // A shared property wins over the shortcut and is passed on as given, a null one as "KEY=".
        [InlineData(true, "0", "INSTALLMONITORINCOMMONSTARTUP=0")]
        [InlineData(false, null, "INSTALLMONITORINCOMMONSTARTUP=")]
        // Without the property, the monitor shortcut alone gives "=1".
        [InlineData(true, "<absent>", "INSTALLMONITORINCOMMONSTARTUP=1")]
        public void Execute_WithoutOriginal_WritesNoLeadingComma_AndRollbackWritesEmpty(bool shortcut, string? property, string expected)
        {
            if (shortcut)
            {
                Shortcut("Content Player Monitor.lnk");
            }
            var context = new UpdateContext(new StringWriter());
            if (property != "<absent>")
            {
                context.SharedProperties["INSTALLMONITORINCOMMONSTARTUP"] = property;
            }
            var action = new ConfigureCommandLineArgumentsAction();

            action.Execute(context);
            Assert.Equal(expected, StoredValue());

            action.RollbackExecute(context);
            Assert.Equal("", StoredValue());
        }

        [Fact]
        public void Execute_WithNothingFound_LeavesRegistryUntouched_AndRollbackDoesNothing()
        {
            var log = new StringWriter();
            var context = new UpdateContext(log);
            var action = new ConfigureCommandLineArgumentsAction();

            action.Execute(context);
            action.RollbackExecute(context);

            Assert.Null(Registry.LocalMachine.OpenSubKey(KeyPath));
            Assert.Contains("No new args to write.", log.ToString());
        }

        [Fact]
        public void Execute_WhenOriginalIsNotAString_ThrowsAndKeepsIt()
        {
            Store(7, RegistryValueKind.DWord);
            var context = new UpdateContext(new StringWriter());
            context.SharedProperties["INSTALLPLAYERINCOMMONSTARTUP"] = "1";

            Assert.Throws<InvalidCastException>(() => new ConfigureCommandLineArgumentsAction().Execute(context));
            Assert.Equal(7, StoredValue());
        }
    }
}
