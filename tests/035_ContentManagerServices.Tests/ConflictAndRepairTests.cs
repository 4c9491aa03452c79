using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Services.DataAccess;
using ContentManager.Services.DataRepair;
using ContentManager.Services.SaveConflicts;
using Xunit;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.Services.Tests
{
    public class SaveConflictTests
    {
        /// <summary>
        /// The user's copy holds a location at row version 1 that the user renamed; the store's copy
        /// of the same location is at dbRowVersion.
        /// </summary>
        private static SaveConflictData Locate(int dbRowVersion) => Locate(dbRowVersion, out _, out _);
        private static SaveConflictData Locate(int dbRowVersion, out WorkingDataSet data, out Location dbLobby)
        {
            data = new WorkingDataSet();
            data.Company = new Company { Name = "Acme" };
            var lobby = new Location { Name = "Lobby", RowVersion = 1 };
            data.Company.AddChildLevel(lobby, 0);
            data.UpdateReferencesAndClearDirty();
            data.EnableChangeTracking();
            lobby.Name = "Front lobby";

            dbLobby = (Location)lobby.Clone();
            dbLobby.Name = "Lobby";
            dbLobby.RowVersion = dbRowVersion;
            var dbItems = new Dictionary<Guid, ExternallyReferencedLevel> { { lobby.UniqueId, dbLobby } };

            var request = SaveChangesRequest.GetPendingChanges(data);
            var locator = new SaveConflictLocator(request, new ScheduledContentReferences(), dbItems,
                new XmlDataAccess(), new ConnectionInfo(System.IO.Path.GetTempPath()));
            return locator.LocateConflicts();
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(1, false)]
        public void EditIsAConflictOnlyWhenTheStoredCopyIsNewer(int dbRowVersion, bool expected)
        {
            Assert.Equal(expected, Locate(dbRowVersion).HasConflicts);
        }

        [Theory]
        [InlineData(ResolutionType.Replace, "Front lobby")]
        [InlineData(ResolutionType.Ignore, "Lobby")]
        public void MergedConflictKeepsTheChosenCopyAtTheStoredVersion(ResolutionType resolution, string expectedName)
        {
            var conflicts = Locate(2, out var data, out var dbLobby);
            var conflict = conflicts.AllConflicts.Single();
            Assert.Equal("Front lobby", conflict.FriendlyAffectedObject);
            Assert.Contains(resolution, conflict.Resolutions);
            conflict.Resolution = resolution;

            new MergeSaveConflictsProcessor(data, (type, id) => id == dbLobby.UniqueId ? dbLobby.Clone() : null, new IdentityMap())
                .MergeSaveConflicts(conflicts);

            var lobby = data.Company.Nodes.Single();
            Assert.Equal(expectedName, lobby.Name);
            Assert.Equal(2, ((Location)lobby).RowVersion);
        }

        [Fact]
        public void ScheduledConflictStaysUnderItsTemplate_WhenTheTemplateConflictsAgain_AndItsLocationIsDeleted()
        {
            var lobby = new Location { Name = "Lobby" };
            var playlist = new Playlist { Name = "Main" };
            lobby.AddChildLevel(playlist, 0);
            var layout = new FormatTemplate { Name = "Layout" };
            var scheduled = new ScheduledFormatTemplate { Content = layout };
            playlist.AddScheduledItem(scheduled);

            var conflicts = new SaveConflictData();
            conflicts.AddConflict("Layout", new AuditEntry(null, layout, "edited"));
            conflicts.AddConflict("Layout", new AuditEntry(null, scheduled, "edited"));
            // An ignore-only conflict for the template replaces the first one.
            conflicts.AddConflict("Layout", new AuditEntry(null, layout, "edited"), false, true);
            Assert.Equal(scheduled.UniqueId, Assert.Single(conflicts.Conflicts.Single().DependentConflicts).LevelId);

            conflicts.AddConflict("Lobby", new AuditEntry(null, lobby, "deleted"), true, false);
            Assert.Contains(conflicts.Conflicts, c => c.LevelId == lobby.UniqueId && c.LevelIsDeleted);
        }
    }

    public class DataRepairTests
    {
        [Fact]
        public void ScheduledEntryOfMissingContentIsRemoved()
        {
            var data = new WorkingDataSet { Company = new Company { Name = "Acme" } };
            var welcome = new TextContent { Name = "Welcome" };
            data.LoadContents(new Content[] { welcome });
            var playlist = new Playlist { Name = "Main" };
            data.Company.AddChildLevel(playlist, 0);
            var template = new ScheduledFormatTemplate { Name = "Layout" };
            playlist.AddScheduledItem(template);
            var kept = new ScheduledContent { Content = welcome };
            var orphan = new ScheduledContent { ContentUniqueId = Guid.NewGuid() };
            template.AddContent(kept);
            template.AddContent(orphan);

            var repair = Assert.IsType<RemoveInvalidScheduledItem>(RepairExecutor.Execute(data).Single());
            Assert.Same(orphan, repair.DeletedItem);
            Assert.Same(kept, template.ScheduledContents.Single());
        }
    }
}
