using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Opening;
using Xunit;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.UI.Tests
{
    public class OpeningAndDeploymentTests
    {
        [Fact]
        public void WizardPageWithoutContent_IsShownAndLeavesNextAndFinishEnabled()
        {
            using var wizard = new WizardForm();
            var summary = new WizardPage { Caption = "Summary" };

            wizard.CurrentPage = summary;

            Assert.Same(summary, wizard.CurrentPage);
            Assert.True(wizard.Controls.Find("_nextButton", true).Single().Enabled);
            Assert.True(wizard.Controls.Find("_finishButton", true).Single().Enabled);
            // and it can be left again.
            wizard.CurrentPage = new WizardPage { Caption = "Done" };
            Assert.True(wizard.Controls.Find("_previousButton", true).Single().Enabled);
        }

        /// <summary>The drop handler of the main window, dropping synchronously (the window posts itself a message).</summary>
        class FileDrop : FormDragDropHandler
        {
            public List<string> Dropped { get; } = new List<string>();

            public FileDrop() : base(new Control())
            {
                IsAsynchronous = false;
                DragDrop += (s, e) => Dropped.Add(e.DroppedFile.Path);
            }

            public void Drop(params string[] paths) =>
                OnDragDrop(this, new DragEventArgs(new DataObject(System.Windows.Forms.DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        [Fact]
        public void FolderDroppedOnTheWindow_GivesTheFilesOfItsSubfoldersToo()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "drop-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                File.WriteAllText(Path.Combine(folder, "logo.png"), "png");
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "Lobby")).FullName, "menu.pdf"), "pdf");
                var drop = new FileDrop();

                drop.Drop(folder);

                Assert.Equal(new[] { "logo.png", "menu.pdf" }, drop.Dropped.Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NewConnectionMadeDefaultWithAProject_RemembersTheProject()
        {
            var ci = new ConnectionInfo(Path.Combine(Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N")));
            var project = Guid.NewGuid();
            try
            {
                ConnectionManager.SetDefaultConnection(ci, project);

                Assert.Same(ci, ConnectionManager.RecentConnections[0]);
                Assert.Equal(new[] { project }, ConnectionManager.RecentConnections[0].RecentCompanyIds);
            }
            finally
            {
                ConnectionManager.DeleteConnection(ci);
            }
        }

        [Fact]
        public void OleDbConnectionEdited_StartsFromTheGivenString()
        {
            const string connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=/tmp/feed.xlsx";
            DataConnectionProperties properties;

            // As the user does: the dialog shows the string, and OK.
            using (MainWindow.Answer<Microsoft.Data.ConnectionUI.DataConnectionDialog>(d => ((Button)d.AcceptButton).PerformClick()))
                Assert.True(new DataConnectionConfiguration().EditOleDbConnectionProperties(null, connectionString, out properties));

            Assert.Equal(connectionString, properties.ConnectionString);
        }

        /// <summary>
        /// The window's provider saving as to a store that holds many companies (a database, which isn't here): its
        /// SaveTo finds the project there, raises ConflictsDetected, and is cancelled when the handler cancels.
        /// </summary>
        class ConflictingTarget : RealProxy
        {
            readonly IDataProviderService _provider;
            EventHandler<ConflictsDetectedEventArgs> _conflictsDetected;

            ConflictingTarget(IDataProviderService provider) : base(typeof(IDataProviderService)) { _provider = provider; }

            public static IDataProviderService Over(IDataProviderService provider) => (IDataProviderService)new ConflictingTarget(provider).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var args = call.Args;
                object result = null;
                if (call.MethodName == "add_ConflictsDetected")
                    _conflictsDetected += (EventHandler<ConflictsDetectedEventArgs>)args[0];
                else if (call.MethodName == "remove_ConflictsDetected")
                    _conflictsDetected -= (EventHandler<ConflictsDetectedEventArgs>)args[0];
                else if (call.MethodName == "SaveTo")
                {
                    var e = new ConflictsDetectedEventArgs(new[] { new Conflict(_provider.Company, _provider.Company.Name, ConflictType.ItemExists, ResolutionType.Replace, new[] { ResolutionType.Ignore, ResolutionType.Replace }) }, new ILevel[0]);
                    _conflictsDetected(GetTransparentProxy(), e);
                    result = e.Cancel ? Result.Canceled : Result.Succeeded;
                }
                else
                    result = call.MethodBase.Invoke(_provider, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void SaveAsWhoseConflictsAreCancelled_KeepsTheDialogOpenAndTheTargetsCompanies()
        {
            using var window = new MainWindow();
            // A target holding a company (a store of the XML folder back end).
            var target = new ConnectionInfo(Directory.CreateDirectory(Path.Combine(window.Folder, "target")).FullName);
            var other = new DataProvider(null, window.Controller, window.Controller.ClientFactory);
            Assert.True(other.CreateRepository(target) && other.NewCompany(null, target));
            Assert.Equal(Result.Succeeded, other.Save());
            var companyId = other.Company.UniqueId;
            other.Dispose();
            using var dialog = new OpenDialog(new ImageList(), ConflictingTarget.Over(window.Data), true, null, null, window.Controller.CloudSubjectContainer, window.Controller.ClientFactory);
            dialog.Show();

            // As Save does once the user agreed to delete the target's companies; then the conflicts shown are cancelled.
            using (MainWindow.Answer<ContentManager.UI.Saving.ConflictForm>(d => ((Button)d.Controls.Find("_btCancel", true).Single()).PerformClick()))
            {
                var saving = (System.Threading.Tasks.Task)typeof(OpenDialog).GetMethod("SaveToAsync", BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new[] { typeof(User), typeof(ConnectionInfo), typeof(CompanyInfo), typeof(bool), typeof(IEnumerable<Guid>) }, null)
                    .Invoke(dialog, new object[] { null, target, new CompanyInfo(window.Data.Company), false, new[] { companyId } });
                while (!saving.IsCompleted)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
            }

            Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
            Assert.Equal(companyId, new ContentManager.Services.DataAccess.XmlDataAccess().Open(target, Guid.Empty).Company.UniqueId);
        }

        [Fact]
        public void SqlChosenAndItsDialogCancelled_PutsBackTheMethodChosenBefore()
        {
            using var form = new Form();
            var editor = new ContentManager.UI.Forms.DynamicUrls.DynamicUrlEditor();
            form.Controls.Add(editor);
            form.Show();
            var methods = (ComboBox)editor.Controls.Find("methodComboBox", true).Single();
            object Item(ContentManager.DataModel.DynamicUrl.RequestMethod m) =>
                methods.Items.Cast<object>().Single(i => m.Equals(i.GetType().GetProperty("Method").GetValue(i)));

            // As the user does: POST, then SQL, whose properties dialog is cancelled.
            methods.SelectedItem = Item(ContentManager.DataModel.DynamicUrl.RequestMethod.Post);
            using (MainWindow.Answer<ContentManager.UI.Forms.DataFormats.SqlDataFormatPropertiesDialog>(d => d.Close()))
                methods.SelectedItem = Item(ContentManager.DataModel.DynamicUrl.RequestMethod.Sql);

            Assert.Equal(ContentManager.DataModel.DynamicUrl.RequestMethod.Post, editor.DynamicUrl.Method);
        }
    }
}
