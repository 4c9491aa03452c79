using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Util;
using Xunit;
using ZalvaTro.Base;
using ZalvaTro.ManagerContracts.Contents;
using ZalvaTro.ManagerContracts.Plugins;

namespace ContentManager.UI.Tests
{
    /// <summary>A network tree plug-in that offers nothing; the plug-ins below are exported from this assembly.</summary>
    public abstract class PluginBase : INetworkTreePlugin
    {
        public virtual void Initialize(ISynchronizeInvoke synchronizingObject, ILog logger) { }
        public string Caption => GetType().Name;
        public virtual IEnumerable<CommandInfo> QueryCompanyCommands(ICompany company) => null;
        public void ExecuteCompanyCommand(ICompany company, CommandInfo command) { }
        public IEnumerable<CommandInfo> QueryScheduledContentCommands(IScheduledContent scheduledContent) => null;
        public void ExecuteScheduledContentCommand(IScheduledContent scheduledContent, CommandInfo command) { }
        public IEnumerable<CommandInfo> QueryScheduledCategoryCommands(IScheduledCategory scheduledCategory) => null;
        public void ExecuteScheduledCategoryCommand(IScheduledCategory scheduledCategory, CommandInfo command) { }
        public IEnumerable<CommandInfo> QueryScheduledRegionCommands(IScheduledRegion scheduledRegion) => null;
        public void ExecuteScheduledRegionCommand(IScheduledRegion scheduledRegion, CommandInfo command) { }
        public IEnumerable<CommandInfo> QueryScheduledTemplateCommands(IScheduledTemplate scheduledTemplate) => null;
        public void ExecuteScheduledTemplateCommand(IScheduledTemplate scheduledTemplate, CommandInfo command) { }
        public IEnumerable<CommandInfo> QueryScheduledPlayerCommands(IScheduledPlayer scheduledPlayer) => null;
        public void ExecuteScheduledPlayerCommand(IScheduledPlayer scheduledPlayer, CommandInfo command) { }
        public IEnumerable<CommandInfo> QueryLocationCommands(ILocation location) => null;
        public void ExecuteLocationCommand(ILocation location, CommandInfo command) { }
        public bool CanShutDown => true;
        public void ShutDown() { }
        public bool HasConfigurationUI => false;
        public void ShowConfigurationUI() { }
    }

    [ExportNetworkTreePlugin(Name = "Broken", Version = "1.0")]
    public class BrokenPlugin : PluginBase
    {
        public override void Initialize(ISynchronizeInvoke synchronizingObject, ILog logger) => throw new InvalidOperationException("broken");
    }

    /// <summary>Offers a report command on companies; what the host does with it is logged.</summary>
    [ExportNetworkTreePlugin(Name = "Reports", Version = "1.0")]
    public class ReportsPlugin : PluginBase, IDisposable
    {
        public static List<object> Calls { get; } = new List<object>();
        public override void Initialize(ISynchronizeInvoke synchronizingObject, ILog logger) => Calls.Add(synchronizingObject);
        public override IEnumerable<CommandInfo> QueryCompanyCommands(ICompany company) => new[] { new CommandInfo("Report") };
        public void Dispose() => Calls.Add("Disposed");
    }

    public class NetworkTreePluginTests
    {
        // The manager and the helper are the UI assembly's own.
        static object New(string type, params object[] args) =>
            Activator.CreateInstance(typeof(MainFormController).Assembly.GetType("ContentManager.UI.Plugins." + type), args);

        static object Call(object target, string method, params object[] args) => target.GetType().GetMethod(method).Invoke(target, args);

        [Fact]
        public void PluginInThePluginFolder_IsInitializedOnceOffersItsCommandsAndIsDisposed_BesideOneWhoseInitializeThrows()
        {
            var root = Path.Combine(Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N"));
            Paths.SetZalvatroCommonDataPath(root);
            try
            {
                // The folder the program's start makes, with a plug-in maker's assembly (this one) dropped in.
                Directory.CreateDirectory(Paths.ContentManagerPluginsPath);
                File.Copy(typeof(ReportsPlugin).Assembly.Location, Path.Combine(Paths.ContentManagerPluginsPath, "Reports.dll"));
                ReportsPlugin.Calls.Clear();
                using var window = new Form();

                // As MainForm's InitializePluginManager (its DLL directory is a Windows call Mono lacks).
                var manager = (IDisposable)New("NetworkTreePluginManager", window);
                manager.GetType().GetProperty("CatalogDirectories").SetValue(manager, new[] { Paths.ContentManagerPluginsPath });
                // BrokenPlugin's Initialize throws; the manager logs it and goes on.
                Call(manager, "Initialize");
                Assert.Equal(new object[] { window }, ReportsPlugin.Calls);

                // As the tree's context menu on a company asks for the plug-in commands.
                var company = New("PluginCompany", new Company { Name = "Acme" });
                var command = (ITuple)Assert.Single((IEnumerable)Call(New("PluginUiHelper", manager), "CompanyCommandInfos", company));
                Assert.Equal("ReportsPlugin", ((INetworkTreePlugin)command[0]).Caption);
                Assert.Same(company, command[1]);
                Assert.Equal("Report", ((CommandInfo)command[2]).Caption);

                // As MainForm's DisposePluginManager (the MEF container, disposed with it, disposes its parts again).
                manager.Dispose();
                Assert.Equal(new object[] { window, "Disposed" }, ReportsPlugin.Calls.Distinct());
            }
            finally
            {
                Paths.SetZalvatroCommonDataPath(null);
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
