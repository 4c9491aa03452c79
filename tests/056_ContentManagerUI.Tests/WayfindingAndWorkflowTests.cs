using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Wayfinding;
using Xunit;
using ZalvaTro.Base;

namespace ContentManager.UI.Tests
{
    public class WayfindingAndWorkflowTests
    {
        [Fact]
        public void ChannelPlaylistAndSubscriptionLevels_AreColouredWhite()
        {
            Assert.Equal(Color.White, LevelManager.ColorByLevel(new Channel()));
            Assert.Equal(Color.White, LevelManager.ColorByLevel(new Playlist()));
            Assert.Equal(Color.White, LevelManager.ColorByLevel(new Subscription()));
        }

        [Fact]
        public void ContentCategoryAndTemplateCategory_SortTheSameWayFromEitherSide()
        {
            // The grids' name cell (internal to the program).
            IComparable NameCell(ILevel level) => (IComparable)Activator.CreateInstance(
                typeof(LevelManager).Assembly.GetType("ContentManager.UI.NameLevelValue"), level);
            var content = NameCell(new ContentCategory { Name = "B" });
            var templates = NameCell(new FormatTemplateCategory { Name = "A" });

            Assert.True(content.CompareTo(templates) < 0);
            Assert.True(templates.CompareTo(content) > 0);
        }

        [Fact]
        public void ZoomButtonsOfAMapPanelPlacedInsideItsParent_AreHitInThePanelsOwnCoordinates()
        {
            using var parent = new Form();
            var panel = new Panel { Location = new System.Drawing.Point(300, 200), Size = new Size(400, 300) };
            parent.Controls.Add(panel);
            using var viewer = new FloorPlanViewer(panel);
            var zoom = new ZoomControl(viewer);
            var zoomedIn = 0;
            zoom.ZoomInClick += (s, e) => zoomedIn++;

            // The zoom-in button sits at the panel's top-left corner.
            Assert.True(zoom.HandleMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
            Assert.Equal(1, zoomedIn);
        }

        [Fact]
        public void SlowDragWhileZoomedIn_PansTheMapWithTheCursor()
        {
            using var panel = new Panel { Size = new Size(400, 400) };
            using var map = new Bitmap(1000, 1000);
            using var viewer = new FloorPlanViewer(panel) { Bounds = new Rectangle(0, 0, 400, 400), MapImage = map };
            // 160 image pixels over 400 device pixels: zoomed in 2.5 times at (100, 100).
            viewer.CoordinateSystem.ViewportBounds = new RectangleI(0, 0, 400, 400);
            viewer.CoordinateSystem.WindowBounds = new RectangleI(100, 100, 160, 160);

            viewer.HandleMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 200, 200, 0), out _);
            for (var x = 201; x <= 220; x++)
            {
                viewer.HandleMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, 200, 0), out _);
            }

            // 20 device pixels to the right move the window 8 image pixels to the left.
            Assert.Equal(92, viewer.CoordinateSystem.WindowBounds.X);
            Assert.Equal(100, viewer.CoordinateSystem.WindowBounds.Y);
        }

        [Fact]
        public void YouAreHereViewTurnedOnWithMarkerPropertiesUnset_DrawsTheMarker()
        {
            var floor = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N") + ".png");
            using (var image = new Bitmap(400, 300))
                image.Save(floor, System.Drawing.Imaging.ImageFormat.Png);
            try
            {
                // As the map's wayfinding editor opens from the main window: one floor, the you-are-here spot on it, marker properties unset.
                using var window = new MainWindow();
                var ui = typeof(FloorPlanViewer).Assembly;
                var viewModel = Activator.CreateInstance(ui.GetType("ContentManager.UI.Wayfinding.WayfindingDialogViewModel"), new FloorData(), null);
                void Set(string property, object value) => viewModel.GetType().GetProperty(property).SetValue(viewModel, value);
                Set("FloorUrls", new[] { new DynamicUrl(floor) });
                Set("SelectedFloorIndex", 0);
                Set("YouAreHereLocation", new ContentManager.DataModel.MapLocation(200, 150, 0));
                using var dialog = (Form)Activator.CreateInstance(ui.GetType("ContentManager.UI.Wayfinding.WayfindingDialog"), viewModel);
                dialog.Show();
                var panel = (Control)dialog.GetType().GetField("_mapPanel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog);
                Bitmap Paint()
                {
                    var bitmap = new Bitmap(panel.Width, panel.Height);
                    panel.DrawToBitmap(bitmap, new Rectangle(Point.Empty, panel.Size));
                    return bitmap;
                }
                Set("WantViewYouAreHere", false);
                using var without = Paint();

                Set("WantViewYouAreHere", true);
                using var with = Paint();
                dialog.Close();

                var changed = 0;
                for (var x = 0; x < with.Width; x++)
                    for (var y = 0; y < with.Height; y++)
                        if (with.GetPixel(x, y) != without.GetPixel(x, y))
                            changed++;
                Assert.True(changed > 0);
            }
            finally
            {
                System.IO.File.Delete(floor);
            }
        }
    }
}
