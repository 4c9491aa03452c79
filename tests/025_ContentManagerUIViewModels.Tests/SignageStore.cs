using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Services;
using Xunit;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.UI.ViewModels.Tests;

/// <summary>
/// A repository on the XML folder back end holding a company with a player in the lobby, whose
/// playlist schedules a template showing two library contents (an image and a video).
/// </summary>
public sealed class SignageStore : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));
    public DataProvider Provider { get; }
    public Machine Player { get; }

    static SignageStore()
    {
        // As the authoring program's main form registers it: the real layers behind the download service.
        Signage.Settings.RegisterDownloadService(10, Path.Combine(Path.GetTempPath(), "deploy-cache"),
            new ContentManager.Util.DefaultFilePermissionsHandler(), new ZalvaTro.Download.Layers.LayerFactory(), null, null);
    }

    public SignageStore(Action<Machine, string> deployTo, bool withVideoFile = true, string? contentBaseUrl = null)
    {
        var store = Path.Combine(Folder, "store");
        Directory.CreateDirectory(store);
        File.WriteAllText(Path.Combine(Folder, "logo.png"), "png bytes");
        if (withVideoFile)
            File.WriteAllText(Path.Combine(Folder, "clip.mp4"), "mp4 bytes");

        var ci = new ConnectionInfo(store);
        new ContentManager.Services.DataAccess.XmlDataAccess().CreateRepository(ci);
        var admin = new User { Name = "admin", IsAdministrator = true };
        using (var dp = new DataProvider(ci, null, null))
        {
            dp.Open(admin, ci, null);
            dp.Company.Name = "Acme";
            var lobby = new Location { Name = "Lobby", Parent = dp.Company };
            dp.AddLevel(lobby);
            // The contents are these files, or the same names on a web server.
            DynamicUrl At(string name) => new DynamicUrl(contentBaseUrl == null ? Path.Combine(Folder, name) : contentBaseUrl + name);
            var logo = dp.AddContent(new ImageContent { Name = "logo", DynamicUrl = At("logo.png") });
            var clip = dp.AddContent(new VideoContent { Name = "clip", DynamicUrl = At("clip.mp4") });
            var template = new FormatTemplate { Name = "Full screen", Size = new Size(1920, 1080) };
            var region = new FormatTemplateRegion { Name = "Main", Size = template.Size };
            template.AddRegion(region);
            template.SequenceRegionId = region.UniqueId;
            dp.AddTemplate(template);

            var player = new Machine { Name = "Player1", Parent = lobby };
            deployTo(player, Folder);
            var scheduledTemplate = new ScheduledFormatTemplate { Content = template };
            scheduledTemplate.AddRecurrence(Recurrence.CreatePlayAlways());
            var scheduledRegion = (ScheduledFormatTemplateRegion)scheduledTemplate.ScheduledContents.Single();
            foreach (var content in new[] { logo, clip })
            {
                var scheduled = new ScheduledContent { Content = content };
                scheduled.AddRecurrence(Recurrence.CreatePlayAlways());
                scheduledRegion.AddContent(scheduled);
            }
            player.Playlist.AddScheduledTemplate(scheduledTemplate);
            dp.AddLevel(player);
            Assert.Equal(Result.Succeeded, dp.Save());
        }

        // The authoring program opens the saved store as it does on start.
        Provider = new DataProvider(ci, null, null);
        Provider.Open(admin, ci, null);
        Player = Provider.Company.Locations.Single().Machines.Single();
    }

    public void Dispose()
    {
        Provider.Dispose();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }

    /// <summary>Points the player at a deployment server (a share folder or an FTP server).</summary>
    public static void ToServer(Machine player, SftpConnectionProperties server)
    {
        player.DeploymentType = MachineDeploymentType.Sftp;
        player.DeploymentId = "lobby1";
        player.SftpConnectionProperties = server;
    }

    public static SftpConnectionProperties Share(string folder) =>
        new SftpConnectionProperties { Protocol = Protocol.Lan, Path = Directory.CreateDirectory(Path.Combine(folder, "share")).FullName };
}
