using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Contents;
using ContentManager.UI.DataFormats;
using Xunit;

namespace ContentManager.UI.Tests
{
    public class ContentsAndAppsTests
    {
        [Fact]
        public void ContentsOfTwoCategoriesRemovedFromTheirCategories_LeaveBothCategories()
        {
            using var window = new MainWindow();
            // (Copied to the player: a behaviour the grid shows.)
            Content Image(string name) => window.Data.AddContent(new ImageContent { Name = name, DynamicUrl = new DynamicUrl(Path.Combine(window.Folder, name + ".png")) { DeploymentBehavior = DeploymentBehavior.PushContent } });
            var logo = Image("logo");
            var banner = Image("banner");
            var news = (ContentCategory)window.Data.AddContent(new ContentCategory { Name = "News" });
            var ads = (ContentCategory)window.Data.AddContent(new ContentCategory { Name = "Ads" });
            news.AddContent(logo);
            ads.AddContent(banner);
            // Shown, so that the grid's rows are filled.
            window.Owner.Show();
            window.AddGrids();

            // As the content grid's "Remove from Category" on both selected rows.
            window.Owner.Controls.OfType<ContentGridControl>().Single().Controller.RemoveFromCategory(new Content[] { logo, banner });

            Assert.Empty(news.Contents);
            Assert.Empty(ads.Contents);
        }

        [Fact]
        public void ImportDialog_OkFollowsTheCheckedItems()
        {
            using var window = new MainWindow();
            var (_, _, logo) = window.AddPlayerAndLibrary();
            using var dialog = new SelectContentsImportDialog(window.Data, Guid.Empty) { Contents = new Content[] { logo } };
            var list = (CheckedListBox)dialog.Controls.Find("contentsListBox", true).Single();
            var ok = dialog.Controls.Find("okButton", true).Single();

            list.SetItemChecked(0, true);
            Assert.True(ok.Enabled);
            list.SetItemChecked(0, false);
            Assert.False(ok.Enabled);
        }

        [Fact]
        public void CsvFormatWithAQualifierAndEscapeNotInTheLists_IsWrittenBackUnchanged()
        {
            using var dialog = new CsvDataFormatPropertiesDialog();
            var format = new CsvDataFormat { Separator = ',', Qualifier = '|', UseQualifier = true, Escape = '~', UseEscape = true };
            dialog.Read(format);

            // As OK does, with nothing chosen.
            dialog.Write(format);

            Assert.Equal(('|', true, '~', true), (format.Qualifier, format.UseQualifier, format.Escape, format.UseEscape));
        }
    }
}
