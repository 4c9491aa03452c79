using System;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Services.DataAccess;
using Xunit;
using ZALVATRO.CmCpWebShared;

// The data-access classes keep process-wide state (open stores, locks): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentManager.Services.Tests
{
    /// <summary>An empty XML store (a folder) under the temp folder, removed afterwards.</summary>
    public sealed class TempStore : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cms-" + Guid.NewGuid().ToString("N"));
        public ConnectionInfo Ci { get; }
        public TempStore() { Directory.CreateDirectory(Path); Ci = new ConnectionInfo(Path); new XmlDataAccess().CreateRepository(Ci); }
        public void Dispose() { Directory.Delete(Path, true); }

        /// <summary>A provider that opened this store as the given user.</summary>
        public DataProvider Open(User user)
        {
            var dp = new DataProvider(Ci, null, null);
            dp.Open(user, Ci, null);
            return dp;
        }
    }

    public class XmlStoreTests
    {
        private static readonly User Admin = new User { Name = "admin", IsAdministrator = true };

        [Fact]
        public void SavedCompanyIsReadBackByANewProvider()
        {
            using (var store = new TempStore())
            {
                Assert.True(new DataProvider(store.Ci, null, null).CreateRepository(store.Ci));
                using (var dp = store.Open(Admin))
                {
                    dp.Company.Name = "Acme";
                    Assert.True(dp.IsDirty);
                    Assert.Equal(Result.Succeeded, dp.Save());
                    Assert.False(dp.IsDirty);
                }
                using (var dp = new DataProvider(store.Ci, null, null))
                    Assert.Equal("Acme", Assert.Single(dp.ConnectionCompanies(store.Ci)).Name);
            }
        }

        [Fact]
        public void SecondWriterOfAChangedStoreGetsASaveConflict()
        {
            using (var store = new TempStore())
            using (var first = store.Open(Admin))
            using (var second = store.Open(Admin))
            {
                first.Company.Name = "First";
                Assert.Equal(Result.Succeeded, first.Save());
                // Company.xml's write time is the store's version: move it clearly past the time
                // the second provider opened the store.
                var companyFile = Path.Combine(store.Path, "Company.xml");
                File.SetLastWriteTimeUtc(companyFile, File.GetLastWriteTimeUtc(companyFile).AddSeconds(5));

                Assert.True(second.StorageHasUpdates());
                second.Company.Name = "Second";
                var ex = Assert.Throws<SaveConflicts.SaveConflictException>(() => second.Save());
                Assert.True(ex.Conflicts.HasConflicts);
                Assert.Equal("First", new XmlDataAccess().ConnectionCompanies(store.Ci).Single().Name);
            }
        }

        [Fact]
        public void AnotherUsersLockStopsOpeningUnlessOverridden()
        {
            var bob = new User { Name = "bob" };
            using (var store = new TempStore())
            {
                using (store.Open(Admin))
                {
                    Assert.Throws<DatabaseLockedException>(() => store.Open(bob));

                    using (var second = new DataProvider(store.Ci, null, null))
                    {
                        LockInfo seen = null;
                        second.DatabaseLocked += (s, e) => { seen = e.LockInfo; e.Override = true; };
                        second.Open(bob, store.Ci, null);
                        Assert.Equal(Admin.UniqueId, seen.UserId);
                    }
                }
                // Closing the holder releases the lock.
                Assert.Null(new XmlDataAccess().GetLockInfo(store.Ci, bob.UniqueId, "bob", Environment.MachineName));
            }
        }

        [Fact]
        public void PublishedSignOfAPlayerNoLongerInTheCompanyIsRemovedOnSave()
        {
            using (var store = new TempStore())
            using (var dp = store.Open(Admin))
            {
                var gone = new Channel { Name = "Gone" };
                dp.SetPublishedSign(gone, "<Deployment/>", default(StorageVersionInfo));
                Assert.Equal("<Deployment/>", dp.GetPublishedSignData(gone.UniqueId));

                dp.Company.Name = "Acme";
                Assert.Equal(Result.Succeeded, dp.Save());
                Assert.Null(dp.GetPublishedSignData(gone.UniqueId));
                Assert.Empty(Directory.GetFiles(store.Path, gone.UniqueId + "*"));
            }
        }

        [Fact]
        public void SaveToCopiesTheCompanyIntoAnotherStore()
        {
            using (var source = new TempStore())
            using (var target = new TempStore())
            using (var dp = source.Open(Admin))
            {
                dp.Company.Name = "Acme";
                var lobby = new Location { Name = "Lobby" };
                dp.Company.AddChildLevel(lobby, 0);
                var welcome = dp.AddContent(new TextContent { Name = "Welcome", Text = "Hello" });
                Assert.Equal(Result.Succeeded, dp.Save());

                // independent: the company's levels get new ids in the target; content items
                // keep theirs.
                Assert.Equal(Result.Succeeded, dp.SaveTo(Admin, target.Ci, true, true));

                var copy = new XmlDataAccess().Open(target.Ci, Guid.Empty);
                Assert.Equal("Acme", copy.Company.Name);
                var copied = Assert.IsType<TextContent>(copy.Contents.Single(c => c.Name == "Welcome"));
                Assert.Equal("Hello", copied.Text);
                Assert.Equal(welcome.UniqueId, copied.UniqueId);
                Assert.NotEqual(lobby.UniqueId, copy.Company.Nodes.Single(n => n.Name == "Lobby").UniqueId);
            }
        }

        [Fact]
        public void AfterSaveToWithoutClosing_EachSavePhaseIsReportedOnce()
        {
            using (var source = new TempStore())
            using (var target = new TempStore())
            using (var dp = source.Open(Admin))
            {
                dp.Company.Name = "Acme";
                Assert.Equal(Result.Succeeded, dp.Save());
                Assert.Equal(Result.Succeeded, dp.SaveTo(Admin, target.Ci, false, false));

                var phases = new System.Collections.Generic.List<string>();
                dp.ProgressMade += (s, e) => phases.Add(e.PhaseName);
                dp.Company.Name = "Acme 2";
                Assert.Equal(Result.Succeeded, dp.Save());
                Assert.Single(phases, p => p.StartsWith("Saving company to "));
            }
        }

        [Fact]
        public void ContentGoesThroughApproval()
        {
            using (var store = new TempStore())
            using (var dp = store.Open(Admin))
            {
                dp.Settings.WorkflowEnabled = true;
                dp.Settings.WorkflowSettingsConfig.Configurations = new[] { new WorkflowConfiguration { Name = "Default" } };
                var promo = dp.AddContent(new TextContent { Name = "Promo", Text = "Sale" });
                // Only a pending item can be rejected.
                Assert.Throws<InvalidOperationException>(() => dp.RejectItem(promo, "no"));

                dp.RequestApproval(promo, "please");
                Assert.Equal(ApprovalStatus.ApprovalPending, promo.WorkflowStatus);
                Assert.True(dp.ApproveItem(promo, "ok"));
                Assert.Equal(ApprovalStatus.Approved, dp.FindContent(promo.UniqueId).WorkflowStatus);
                Assert.Equal(Result.Succeeded, dp.Save());
            }
        }

        [Fact]
        public void MissingStoreFolderIsReported()
        {
            var ci = new ConnectionInfo(Path.Combine(Path.GetTempPath(), "cms-missing-" + Guid.NewGuid().ToString("N")));
            var dal = new XmlDataAccess();
            Assert.Throws<DirectoryNotFoundException>(() => dal.Open(ci, Guid.Empty));
            Assert.Throws<DirectoryNotFoundException>(() => dal.CheckDatabaseSchema(ci));
            Assert.Throws<ArgumentNullException>(() => dal.Open(null, Guid.Empty));
        }
    }
}
