using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Saving;
using ContentManager.UI.TreeGrid;
using NineRays.Windows.Forms;
using Xunit;
using ZALVATRO.CmCpWebShared;

// The controller registers process-wide services and the data layer keeps open stores: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentManager.UI.Tests
{
    /// <summary>
    /// The main window's controller over a new repository on the XML folder back end, wired as MainForm wires it
    /// (a dialog dispatcher owned by the window, the structure tree grid), with the company the new-install wizard makes.
    /// </summary>
    public sealed class MainWindow : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N"));
        public ConnectionInfo Ci { get; }
        public Form Owner { get; } = new Form();
        public FlyGrid Grid { get; } = new FlyGrid();
        public MainFormController Controller { get; }
        public Dispatcher Dialogs { get; }

        static readonly MainFormController Shared = new MainFormController();

        public MainWindow()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "store"));
            Ci = new ConnectionInfo(Path.Combine(Folder, "store"));
            // One controller a process, as the program's start makes it (the host hands it to the property dialogs).
            Controller = Shared;
            MainFormControllerHost.Create(Controller);
            // The structure tree as the window's designer lays it out: one tree column, the level images.
            var images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new System.Drawing.Size(16, 16) };
            ImageListFromResources.LoadImageListFromResources(images);
            Grid.Images = images;
            Grid.Columns.Items.Add(new NineRays.Windows.Forms.Grids.TreeViewColumn { Caption = "  Projects", FieldName = "Projects", ImageList = images, ShowImages = true, ShowOutline = true });
            Owner.Controls.Add(Grid);
            Controller.SetViewIntegration(Dialogs = new Dispatcher(Owner), new FlyGridWrapper(Grid));

            // The new-install wizard: the storage the "Storage Missing" question creates, then the company with one
            // location, on a fresh provider that replaces the controller's on Finish.
            var primer = new DataProvider(null, Controller, Controller.ClientFactory);
            Assert.True(primer.CreateRepository(Ci));
            Assert.True(primer.NewCompany(null, Ci));
            primer.Company.Name = "Acme";
            primer.Company.AddChildLevel(new Location());
            // MainForm sets it (the setter is the assembly's own).
            typeof(MainFormController).GetProperty(nameof(MainFormController.DataProviderService)).SetValue(Controller, primer);
            Controller.LoadTreeGrid();
        }

        public IDataProviderService Data => Controller.DataProviderService;

        /// <summary>
        /// A player in a lobby, a full-screen template and an image content in the library (the image a file in the
        /// folder), saved and shown in the tree; when scheduled, the player plays the image in the template.
        /// </summary>
        public (Machine Player, FormatTemplate Template, Content Image) AddPlayerAndLibrary(bool scheduled = false)
        {
            File.WriteAllText(Path.Combine(Folder, "logo.png"), "png bytes");
            var lobby = new Location { Name = "Lobby", Parent = Data.Company };
            Data.AddLevel(lobby);
            var player = new Machine { Name = "Player1", DeploymentId = "LOBBY1", Parent = lobby };
            Data.AddLevel(player);
            var image = Data.AddContent(new ImageContent { Name = "logo", DynamicUrl = new DynamicUrl(Path.Combine(Folder, "logo.png")) });
            var template = new FormatTemplate { Name = "Full screen", Size = new System.Drawing.Size(1920, 1080) };
            var region = new FormatTemplateRegion { Name = "Main", Size = template.Size };
            template.AddRegion(region);
            template.SequenceRegionId = region.UniqueId;
            Data.AddTemplate(template);
            if (scheduled)
            {
                var scheduledTemplate = new ScheduledFormatTemplate { Content = template };
                scheduledTemplate.AddRecurrence(Recurrence.CreatePlayAlways());
                var scheduledImage = new ScheduledContent { Content = image };
                scheduledImage.AddRecurrence(Recurrence.CreatePlayAlways());
                ((ScheduledFormatTemplateRegion)scheduledTemplate.ScheduledContents.Single()).AddContent(scheduledImage);
                player.Playlist.AddScheduledTemplate(scheduledTemplate);
            }
            Assert.Equal(Result.Succeeded, Data.Save());
            Controller.LoadTreeGrid();
            return (player, template, image);
        }

        /// <summary>
        /// The window's content, template and app grids, joined to the controller through the mediator as the window
        /// joins them (the mediator's window is not built here: the shims to it are not used), and loaded.
        /// </summary>
        public void AddGrids()
        {
            var contents = new ContentManager.UI.Contents.ContentGridControl();
            var templates = new ContentManager.UI.Templates.TemplateGridControl();
            var apps = new ContentManager.UI.Apps.AppGridControl();
            var mediator = new MainFormMediator(null, Controller, new ContentManager.UI.Controls.ControlDragDropHandler(Owner),
                new ContentManager.UI.Controls.FormDragDropHandler(Owner), Dialogs, templates.Controller, apps.Controller, contents.Controller);
            Controller.SetMediator(mediator);
            var stylist = new FlyGridStylist();
            contents.Initialize(mediator, stylist, Grid.Images, null);
            templates.Initialize(mediator, stylist, Grid.Images);
            apps.Initialize(mediator, stylist, Grid.Images);
            Owner.Controls.AddRange(new Control[] { contents, templates, apps });
            // As the window does once a store is open: the saved column order (the controller's own), then the grids.
            typeof(MainFormController).GetMethod("RestoreColumnOrder", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Controller, null);
            mediator.RefreshGrids();
        }

        /// <summary>Sets the player's connection properties to a LAN share (a folder path under Mono), and saves.</summary>
        public string ToShare(Machine player)
        {
            var share = Directory.CreateDirectory(Path.Combine(Folder, "share")).FullName;
            player.DeploymentType = MachineDeploymentType.Sftp;
            player.SftpConnectionProperties = new SftpConnectionProperties { Protocol = Protocol.Lan, Path = share };
            Save();
            return share;
        }

        /// <summary>Pumps messages until the dialog's cancel button turns into Close (its work ended).</summary>
        public static void WaitForClose(Form dialog)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (dialog.Controls.Find("_cancelButton", true).Single().Text != "Close" && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>Opens the saved store in a fresh provider, as the open dialog does, and shows it in the tree.</summary>
        public void Reopen()
        {
            var old = Data;
            var provider = new DataProvider(null, Controller, Controller.ClientFactory);
            provider.Open(null, Ci, null);
            typeof(MainFormController).GetProperty(nameof(MainFormController.DataProviderService)).SetValue(Controller, provider);
            old.Dispose();
            Controller.LoadTreeGrid();
        }

        /// <summary>The tree's captions, depth first.</summary>
        public string[] TreeCaptions()
        {
            System.Collections.Generic.IEnumerable<string> Walk(NineRays.Windows.Forms.Data.NodeCollection nodes) =>
                nodes.Cast<NineRays.Windows.Forms.Data.NodeBase>().SelectMany(n => new[] { n.Value?.ToString() }.Concat(Walk(n.Items)));
            return Walk(Grid.Rows.Items).ToArray();
        }

        /// <summary>Saves as the main window does, through a pending change manager, pumping messages until it ends.</summary>
        public void Save()
        {
            var pcm = new PendingChangeManager(Data, null, Owner, () => Task.CompletedTask, _ => { });
            Pump(pcm.SerializeDataAsync(null));
        }

        static void Pump(Task task)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!task.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            task.GetAwaiter().GetResult();
        }

        /// <summary>Answers the first modal dialog of type T that opens with the given action.</summary>
        public static Timer Answer<T>(Action<T> answer) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (dialog != null && dialog.Visible)
                {
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
            return timer;
        }

        public void Dispose()
        {
            Data.Dispose();
            Owner.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The main window's dialog dispatcher, but for the entity properties dialog, which Mono cannot lay out (it sizes
    /// itself with Control.LogicalToDeviceUnits, which Mono lacks): here the dialog's own property page reads the
    /// entity, the name is typed in, and OK (enabled only while the page is valid) writes it back.
    /// </summary>
    public class Dispatcher : MainFormDialogDispatcher, IMainFormDialogDispatcher
    {
        public Dispatcher(Form owner) : base(owner) { }

        /// <summary>What is typed into the next properties dialogs, in turn: the name, and a player's deployment ID.</summary>
        public System.Collections.Generic.Queue<(string Name, string DeploymentId)> Typed { get; } = new System.Collections.Generic.Queue<(string, string)>();

        public new bool EditEntity(ILevel entity, IDataProviderHelper dataHelper, ContentManager.DataModel.Security.AccessControlList acl)
        {
            var context = ZalvaTro.Download.Context.PlayerContext.FromEntity(entity, dataHelper);
            using var page = EntityPropertiesControlFactory.New(entity, context, MainFormControllerHost.HostedController?.ClientFactory);
            page.Read(entity, dataHelper);
            var typed = Typed.Dequeue();
            page.Controls.Find("nameTextBox", true).Concat(page.Controls.Find("_nameTextBox", true)).First().Text = typed.Name;
            foreach (var box in page.Controls.Find("_deploymentIdTextBox", true))
                box.Text = typed.DeploymentId;
            if (!page.IsValid)
                return false;
            page.Write(entity);
            return true;
        }
    }

    /// <summary>
    /// The deployment dialog dispatcher of the main window, which takes the window itself as owner (a window Mono
    /// cannot build: it hosts WPF views): it opens the same deployment dialog, modeless, and tells the controller
    /// when it closes; error messages are kept to be read.
    /// </summary>
    public class DeploymentDialogs : ContentManager.UI.Deployment.IDeploymentDialogDispatcher
    {
        public System.Collections.Generic.List<string> Errors { get; } = new System.Collections.Generic.List<string>();
        public ContentManager.UI.Forms.Deployment.DeploymentDialog Dialog { get; private set; }

        public void ShowErrorMessage(string message, string caption) => Errors.Add(message);

        public void ShowDeploymentDialog(IDataProviderHelper dataHelper, ILevel levelToDeploy, ZalvaTro.Deploy.DeploymentOptions options, string deploymentId, MachineDeploymentType[] originalDeploymentTypes, ContentManager.UI.Deployment.DeploymentController controller)
        {
            Dialog = new ContentManager.UI.Forms.Deployment.DeploymentDialog(dataHelper, deploymentId, levelToDeploy, options, originalDeploymentTypes, ZalvaTro.Deploy.DeploymentMode.Default, new Settings.UserSettings());
            Dialog.FormClosed += (s, e) => controller.NotifyDeploymentCompleted();
            Dialog.Show();
        }

        public bool SaveFile(string filter, string defaultExt, string title, string fileName, out string saveFilepath) => throw new NotSupportedException();
        public ZalvaTro.Deploy.DeploymentOptions ShowDeploymentAdvancedDialog() => throw new NotSupportedException();
        public void ShowSingleDeploymentDialog(IDataProviderHelper dataHelper, Channel channel, ZalvaTro.Deploy.DeploymentOptions options, string deploymentId, MachineDeploymentType originalDeploymentType, ContentManager.UI.Deployment.DeploymentController controller) => throw new NotSupportedException();
        public bool ShowFolderBrowserDialog(string description, bool showNewFolderButton, string selectedPath, out string path) => throw new NotSupportedException();
        public bool ShowPublishAppDialog(ZalvaTro.Download.Context.IPlayerContext context, out ContentManager.UI.ViewModels.Apps.PublishAppViewModel viewModel) => throw new NotSupportedException();
        public bool ShowPublishCloudAppDialog(ZalvaTro.Download.Context.IPlayerContext context, IDataProviderHelper dataHelper, ZalvaTro.Base.IAccessTokenContainer tokenContainer, Machine defaultMachine, out ContentManager.UI.ViewModels.Cloud.Apps.PublishCloudAppViewModel viewModel) => throw new NotSupportedException();
        public bool ShowPublishConfigurableCloudAppDialog(ZalvaTro.Download.Context.IPlayerContext context, IDataProviderHelper dataHelper, ZalvaTro.Base.IAccessTokenContainer tokenContainer, CloudApp cloudApp, out ContentManager.UI.ViewModels.Cloud.Apps.ConfigurableCloudAppViewModel viewModel) => throw new NotSupportedException();
        public void Invoke(Func<Task> action) => throw new NotSupportedException();
    }

    /// <summary>A store whose history holds 30 entries and is read a page at a time, as the database back ends read it.</summary>
    public class PagedHistory : IDataProviderHelperFactory
    {
        class Helper : DataProviderHelper
        {
            public override System.Collections.Generic.IList<AuditEntry> FindHistory(int startIndex, int pageSize) =>
                Enumerable.Range(1, 30).Select(i => new AuditEntry { LevelType = typeof(Channel), LevelName = "Channel " + i, Text = "Edited" })
                    .Skip(startIndex).Take(pageSize).ToList();
        }

        public IDataProviderHelper GetHelperForConnectionInfo(ConnectionInfo connectionInfo, ContentManager.Services.DataAccess.IDataAccessFactory dataAccessFactory, INotificationService notificationService,
            IDirectoryLookupHelper directoryLookupHelper, ZalvaTro.Base.IAccessTokenContainer accessTokenContainer, ZALVATRO.UtilWebApiClient.IHttpClientFactory httpClientFactory) => new Helper();
    }

    public class MainWindowJobsTests
    {
        [Fact]
        public void NewRepository_LocationMachineAndChannelAddedInTheTree_AreThereWhenOpenedAgain()
        {
            using var window = new MainWindow();
            var company = window.Data.Company;
            var controller = window.Controller;

            var lobby = new Location { Parent = company };
            window.Dialogs.Typed.Enqueue(("Lobby", null));
            Assert.True(controller.AddTreeItem(new TreeItemCreationData(company, lobby)));
            window.Dialogs.Typed.Enqueue(("Player1", "LOBBY1"));
            Assert.True(controller.AddTreeItem(new TreeItemCreationData(lobby, new Machine { Parent = lobby })));
            window.Dialogs.Typed.Enqueue(("Takeover", "TAKEOVER1"));
            Assert.True(controller.AddTreeItem(new TreeItemCreationData(lobby, new Channel { Parent = lobby })));
            window.Save();

            // Opened again, as the open dialog does, into the window's tree.
            window.Reopen();
            // (The wizard's unnamed first location shows as "Folder".)
            Assert.Equal(new[] { "Acme", "Lobby", "Player1", "Takeover", "Folder" }, window.TreeCaptions());
            var location = window.Data.Company.Locations.Single(l => l.Name == "Lobby");
            Assert.Equal("LOBBY1", location.Machines.Single().DeploymentId);
        }

        [Fact]
        public void ContentDroppedOnTheRegionOfATemplateScheduledOnAChannel_IsScheduledThere()
        {
            using var window = new MainWindow();
            var (player, template, image) = window.AddPlayerAndLibrary();
            var controller = window.Controller;

            // As the window's drops do: the template onto the player, then the content onto the template's region.
            controller.CreateScheduledTemplate(template, player, 0);
            var region = player.Playlist.ScheduledFormatTemplates.Single().ScheduledContents.Single();
            Assert.True(controller.CreateScheduledContent(image, region, 0));
            window.Save();

            window.Reopen();
            Assert.Equal(new[] { "Acme", "Folder", "Lobby", "Player1", "Full screen", "Main", "logo" }, window.TreeCaptions());
            var scheduled = window.Data.Company.Locations.Single(l => l.Name == "Lobby").Machines.Single()
                .Playlist.ScheduledFormatTemplates.Single().ScheduledContents.Single().ScheduledContents.Single();
            Assert.Equal(image.UniqueId, scheduled.Content.UniqueId);
        }

        [Fact]
        public void ChannelDeployedToAShareFolder_LeavesTheSignAndItsContentThere()
        {
            using var window = new MainWindow();
            var (player, _, _) = window.AddPlayerAndLibrary(scheduled: true);
            var share = window.ToShare(player);

            var dialogs = new DeploymentDialogs();
            window.Controller.CreateDeploymentController(dialogs, true).Deploy(player, false);

            Assert.Empty(dialogs.Errors);
            using var dialog = dialogs.Dialog;
            // One deployment at a time, whichever controller starts the next.
            var second = new DeploymentDialogs();
            window.Controller.CreateDeploymentController(second, true).Deploy(player, false);
            Assert.Equal(new[] { "You can only run one deployment at a time." }, second.Errors);
            MainWindow.WaitForClose(dialog);
            Assert.Equal("All deployments were successful.", dialog.Controls.Find("_statusLabel", true).Single().Text);
            dialog.Close();
            Assert.True(File.Exists(Path.Combine(share, "deployment", "DeploymentLOBBY1.xml")), string.Join(", ", Directory.GetFiles(share, "*", SearchOption.AllDirectories)));
            Assert.Contains(Directory.GetFiles(Path.Combine(share, "content")), f => File.ReadAllText(f) == "png bytes");
        }

        [Fact]
        public void DeployingAPlayerWithNothingScheduled_IsRefusedWithAMessage()
        {
            using var window = new MainWindow();
            var (player, _, _) = window.AddPlayerAndLibrary();
            var share = window.ToShare(player);

            var dialogs = new DeploymentDialogs();
            window.Controller.CreateDeploymentController(dialogs, true).Deploy(player, false);

            Assert.Equal(new[] { "This Channel has no scheduled content to deploy." }, dialogs.Errors);
            Assert.Null(dialogs.Dialog);
            Assert.Empty(Directory.GetFileSystemEntries(share));
        }

        [Fact]
        public void CommandChosenInTheCommandDialog_IsSentToThePlayersShare()
        {
            using var window = new MainWindow();
            var (player, _, _) = window.AddPlayerAndLibrary();
            var share = window.ToShare(player);

            // As the window's Send Command: the dialog offers what the player's platform supports; one is added, OK.
            var supported = new System.Collections.Generic.HashSet<string>(PlayerCommand.GetSupportedCommands(player.GetEffectivePlayerPlatform().Item1));
            using var select = new ContentManager.UI.Commands.SelectCommandDialog(supported);
            using (MainWindow.Answer<ContentManager.UI.Commands.SelectCommandDialog>(d =>
            {
                ((Button)d.Controls.Find("_addButton", true).Single()).PerformClick();
                var names = (ComboBox)d.Controls.Find("_commandNameComboBox", true).Single();
                names.SelectedItem = names.Items.Cast<object>().Single(i => i.ToString() == "Upload status");
                ((Button)d.Controls.Find("_okButton", true).Single()).PerformClick();
            }))
                Assert.Equal(DialogResult.OK, select.ShowDialog());
            using var sending = ContentManager.UI.Commands.DeployCommandDialog.SendAsync(select.Commands, player, window.Owner, window.Controller.LayerFactory);

            MainWindow.WaitForClose(sending);
            var row = ((DataGridView)sending.Controls.Find("_statusGrid", true).Single()).Rows[0];
            Assert.Equal("Player1", row.Cells[0].Value);
            Assert.StartsWith("Command sent successfully.", (string)row.Cells[1].Value);
            Assert.Contains(Directory.GetFiles(share, "*", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains(PlayerCommand.CommandNameUploadStatus));
        }

        [Fact]
        public void FindDialog_ListsTheContentAndWhereItIsScheduled()
        {
            using var window = new MainWindow();
            window.AddPlayerAndLibrary(scheduled: true);
            window.AddGrids();

            // As the window's Find: the dialog, shown modeless.
            using var find = new ContentManager.UI.Search.FindDialog(window.Controller);
            find.Show();
            find.SearchText = "LOG";
            ((Button)find.Controls.Find("_findButton", true).Single()).PerformClick();

            var rows = ((DataGridView)find.Controls.Find("_resultsGridView", true).Single()).Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Skip(1).Select(c => c.Value))).ToArray();
            // Found whatever the case: where it is scheduled, then the library item.
            Assert.Equal(new[] { "logo | Scheduled Content | Player1 LOBBY1", "logo | Content | Repository" }, rows);
        }

        [Fact]
        public void HistoryPagedOnWithGetNext_IsAllExported()
        {
            using var store = new DataProvider(new PagedHistory(), null, null, null, null, null);
            store.ResetToDefaultConnection();
            var shown = 0;
            System.Collections.IList exported = null;

            // As the window's History: the first 25 entries, then Get Next 25 for the rest.
            using (MainWindow.Answer<HistoryDialog>(d =>
            {
                ((Button)d.Controls.Find("_buttonNextPage", true).Single()).PerformClick();
                shown = ((ListView)d.Controls.Find("_itemsList", true).Single()).Items.Count;
                // What Export to CSV writes (its save dialog is WPF's, which Mono lacks).
                exported = (System.Collections.IList)typeof(HistoryDialog).GetField("_loadedAuditEntries", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(d);
                d.Close();
            }))
                HistoryDialog.ShowAllHistory(new ImageList(), store);

            Assert.Equal(30, shown);
            Assert.Equal(30, exported.Count);
        }
    }
}
