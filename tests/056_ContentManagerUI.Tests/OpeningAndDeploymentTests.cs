using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
