using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Deployment;
using ContentManager.UI.ViewModels.Tests;
using Xunit;
using ZalvaTro.Deploy;

public class DeploymentDialogTests
{
    [Fact]
    public void DeploymentDialog_ListsAMissingContentFileWithTheResolutionOnOffer()
    {
        using var store = new SignageStore((player, folder) => SignageStore.ToServer(player, SignageStore.Share(folder)), withVideoFile: false);
        using var dialog = new DeploymentDialog(store.Provider, "lobby1", store.Player, new DeploymentOptions(),
            new[] { store.Player.DeploymentType }, DeploymentMode.Default, new UserSettings());
        var grid = (DataGridView)dialog.Controls.Find("_problemGrid", true).Single();

        // Showing the dialog starts the deployment; its events come back on the dialog's thread.
        dialog.Show();
        var clock = Stopwatch.StartNew();
        while (grid.Rows.Count == 0 && clock.Elapsed < TimeSpan.FromSeconds(60))
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }

        var row = Assert.Single(grid.Rows.Cast<DataGridViewRow>());
        Assert.Equal("Player1", row.Cells[0].Value);
        Assert.Contains("clip.mp4", (string)row.Cells[1].Value);
        // The one way out offered for a file that is not there: leave it out.
        Assert.Equal(new[] { "Ignore" }, ((DataGridViewComboBoxCell)row.Cells[3]).Items.Cast<string>());
    }
}
