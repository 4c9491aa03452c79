using System;
using System.Drawing;
using System.Reflection;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Saving;
using ContentManager.UI.Subjects;
using ContentManager.UI.Timelines;
using ContentManager.UI.ViewModels.Cloud.Admin;
using Xunit;
using ZALVATRO.CloudClient.Admin;

namespace ContentManager.UI.Tests
{
    public class TimelinesAndTemplatesTests
    {
        [Fact]
        public void SaveWithNothingToSave_LeavesAutosaveRunning()
        {
            using var window = new MainWindow();
            var autosave = typeof(PendingChangeManager).Assembly.GetType("ContentManager.UI.Saving.Autosave");
            autosave.GetMethod("Start").Invoke(null, new object[] { window.Data, 5 });
            try
            {
                window.Save();
                window.Save();

                Assert.False((bool)autosave.GetProperty("IsPaused", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            }
            finally
            {
                autosave.GetMethod("Start").Invoke(null, new object[] { null, 0 });
            }
        }

        [Fact]
        public void CloudMembershipsApplied_RemoveLocalGroupsAndMembersWithoutACloudId()
        {
            using var window = new MainWindow();
            var ann = new User { Name = "ann", SsoId = "u1" };
            var bob = new User { Name = "bob" };
            var staff = new Group { Name = "Staff" };
            window.Data.AddUser(ann);
            window.Data.AddUser(bob);
            staff.AddUser(ann);
            window.Data.AddGroup(staff);

            // The cloud lists ann in no group, and the group with no members.
            Assert.True(UserGroupUtils.ApplyGroupsFromViewModel(ann, new UserViewModel(new AdminCenterUser { Id = "u1" }), window.Data));
            Assert.Empty(staff.UserIds);
            staff.AddUser(bob);
            Assert.True(UserGroupUtils.ApplyUsersFromViewModel(staff, new GroupViewModel(new AdminCenterGroup { Id = "g1" }), window.Data));
            Assert.Empty(staff.UserIds);
        }

        [Fact]
        public void TimelineItemsWhollyBeforeOrAfterTheShownRange_HaveNoWidth()
        {
            using var timeline = new Timeline { Size = new Size(700, 200) };
            var start = new DateTime(2026, 3, 2);
            timeline.TimelineScaleControl.SetStartAndEndDate(start, start.AddDays(7));
            var before = new TimelineItem { Timeline = timeline };
            before.SetStartAndEndDate(start.AddDays(-3), start.AddDays(-2));
            var after = new TimelineItem { Timeline = timeline };
            after.SetStartAndEndDate(start.AddDays(8), start.AddDays(9));
            var inside = new TimelineItem { Timeline = timeline };
            inside.SetStartAndEndDate(start.AddDays(-1), start.AddDays(1));

            Assert.Equal(0, before.Width);
            Assert.Equal(0, after.Width);
            Assert.Equal((0, 100), (inside.Left, inside.Width));
        }

        [Fact]
        public void ScaleRowsAddedWhileZoomedOutToTheCoarsestScales_StillPaint()
        {
            using var scale = new TimelineScaleControl { Size = new Size(700, 60) };
            var start = new DateTime(2026, 1, 1);
            scale.SetStartAndEndDate(start, start.AddYears(150));
            Assert.Equal(scale.Scales.Count - 2, scale.ScaleIndex);

            scale.VisibleScaleCount = 3;

            using var bitmap = new Bitmap(700, 60);
            scale.DrawToBitmap(bitmap, new Rectangle(0, 0, 700, 60));
            Assert.Equal(scale.Scales.Count - 3, scale.ScaleIndex);
        }
    }
}
