using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using Xunit;

namespace ContentManager.UI.Tests
{
    /// <summary>The window's dialog dispatcher, but the schedule prompts are kept and answered No.</summary>
    public class PromptsAnsweredNo : Dispatcher, IMainFormDialogDispatcher, IMessageBoxDispatcher
    {
        public PromptsAnsweredNo(Form owner) : base(owner) { }

        public List<string> Prompts { get; } = new List<string>();

        public new bool ShowPromptMessage(string message, string caption)
        {
            Prompts.Add(caption);
            return false;
        }
    }

    public class MainFormAndPropertiesTests
    {
        [Fact]
        public void TemplateRecurrenceNarrowedBelowTheContentOfItsFirstRegion_AsksBeforeChanging()
        {
            using var window = new MainWindow();
            var dialogs = new PromptsAnsweredNo(window.Owner);
            window.Controller.SetViewIntegration(dialogs, new ContentManager.UI.TreeGrid.FlyGridWrapper(window.Grid));
            // A template of two regions, scheduled always; an image plays always in the first region, the second is empty.
            var template = new FormatTemplate { Name = "Split", Size = new System.Drawing.Size(1920, 1080) };
            template.AddRegion(new FormatTemplateRegion { Name = "Left", Size = new System.Drawing.Size(960, 1080) });
            template.AddRegion(new FormatTemplateRegion { Name = "Right", Size = new System.Drawing.Size(960, 1080) });
            var always = Recurrence.CreatePlayAlways();
            var scheduled = new ScheduledFormatTemplate { Content = template };
            scheduled.AddRecurrence(always);
            var image = new ScheduledContent { Content = new ImageContent { Name = "logo" } };
            image.AddRecurrence(Recurrence.CreatePlayAlways());
            ((ScheduledFormatTemplateRegion)scheduled.ScheduledContents.First()).AddContent(image);

            // The template is narrowed to a timed window, which no longer covers the image's whole days.
            var timed = Recurrence.CreatePlayAlways();
            timed.IsAllDay = false;
            window.Controller.EditScheduledFormatTemplateRecurrence(scheduled, always, timed);

            Assert.Equal(new[] { "Schedule Conflict" }, dialogs.Prompts);
            Assert.Same(always, scheduled.Recurrences.Single());
        }

        [Fact]
        public void HotSpotsAssignedAsAFilterOfTheCurrentOnes_KeepTheOthers()
        {
            using var control = new HotSpotSequenceControl();
            var first = new PlayerHotSpotRectangle(0, 0, 10, 10);
            var second = new PlayerHotSpotRectangle(20, 20, 10, 10);
            control.Spots = new[] { first, second };

            control.Spots = control.Spots.Where(s => s != first);

            Assert.Equal(new[] { second }, control.Spots);
        }

        [Fact]
        public void TvItemWithAnUnsupportedTuner_ReadAfterAnother_KeepsItsTunerOnWrite()
        {
            using var form = new Form();
            var page = new TvPropertiesControl();
            form.Controls.Add(page);
            form.CreateControl();
            page.Read(new TvContent { TunerType = TvContent.TunerTypeEnum.HauppaugeHvr950Q }, null);
            var colossus = new TvContent { TunerType = TvContent.TunerTypeEnum.Colossus };

            page.Read(colossus, null);
            page.Write(colossus);

            Assert.Equal(TvContent.TunerTypeEnum.Colossus, colossus.TunerType);
        }

        [Fact]
        public void ImageClipTickedWithUnparsableText_TellsListenersAndColoursTheText()
        {
            using var page = new ImagePropertiesControl();
            var text = (TextBox)page.Controls.Find("captureAreaTextBox", true).Single();
            text.Text = "not a rectangle";
            var changes = new List<bool>();
            page.StateChanged += (s, e) => changes.Add(page.IsValid);

            ((CheckBox)page.Controls.Find("captureAreaCheckBox", true).Single()).Checked = true;

            Assert.Equal(new[] { false }, changes);
            Assert.Equal(ContentManager.UI.Utilities.UiUtil.ErrorTextColor, text.ForeColor);
        }

        [Fact]
        public void PlayerControlAnsweredByASecondPlayerOfTheSameDeployment_IsDisabled()
        {
            using var form = new Form();
            var player = new Machine { Name = "Player1", DeploymentId = "LOBBY1" };
            var page = new PlayerControlControl(player);
            form.Controls.Add(page);
            // As the player properties dialog shows it: loading the page asks for the player's status.
            form.Show();
            // As the status retriever reports each physical player that answers for the deployment: two running Android players.
            var reply = typeof(PlayerControlControl).GetMethod("statusRetriever_StatusReceived", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            foreach (var host in new[] { "TV1", "TV2" })
            {
                var status = new ZALVATRO.ContentManagerShared.NetworkMonitor.MachineStatusData(new ZALVATRO.ContentManagerShared.NetworkMonitor.MachineStatusDataRequest(player))
                {
                    StatusElement = new System.Xml.Linq.XElement("Status", new System.Xml.Linq.XElement("HostName", host), new System.Xml.Linq.XElement("PlayerPlatform", "Android"),
                        new System.Xml.Linq.XElement("IsRunning", true))
                };
                reply.Invoke(page, new object[] { null, new ContentManager.UI.PlayerStatus.PlayerStatusEventArgs(status) });
            }

            Assert.False(page.Controls.Find("controlPanel", true).Single().Enabled);
            Assert.False(page.Controls.Find("buttonRenew", true).Single().Enabled);
            Assert.Equal("More than one physical player is using this deployment.", page.Controls.Find("isPlayerRunningLabel", true).Single().Text);
        }
    }
}
