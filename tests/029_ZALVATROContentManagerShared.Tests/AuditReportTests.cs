using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using Xunit;
using ZALVATRO.ContentManagerShared.Audit;
using ZALVATRO.ContentManagerShared.Audit.Report;

namespace ZALVATRO.ContentManagerShared.Tests
{
    public class AuditReportTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public AuditReportTests() { Directory.CreateDirectory(_folder); }

        public void Dispose() { Directory.Delete(_folder, true); }

        private static string Play(long id, Guid content, string when, bool ended) =>
            $"<PlayLogItem><TransactionId>{id}</TransactionId><ContentId>{content}</ContentId><When>{when}</When><SignStatus>On</SignStatus></PlayLogItem>"
            + (ended ? $"<PlayLogItemEnd><TransactionId>{id}</TransactionId></PlayLogItemEnd>" : "");

        [Fact]
        public void BuildReport_SummarisesAnAdvertisersCampaignFromThePlayLogs()
        {
            var advertiser = new ContentManager.DataModel.Advertiser {
                Name = "Acme", Campaign = "Spring", PricingUnit = "Play", CostPerUnit = 2m, Discount = 10m,
                QuotedPlays = 10, StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 1, 31)
            };
            var content = new ContentManager.DataModel.Content { Name = "Ad", Advertiser = advertiser.UniqueId };
            var machine = new Machine();
            string deviceFolder = Path.Combine(_folder, machine.UniqueId.ToString());
            Directory.CreateDirectory(deviceFolder);
            // Three completed plays and one start that never ended; a play dated outside the window is left out.
            File.WriteAllText(Path.Combine(deviceFolder, "play20260105.log"),
                Play(1, content.UniqueId, "2026-01-05T10:00:00", true) + Play(2, content.UniqueId, "2026-01-05T11:00:00", true)
                + Play(3, content.UniqueId, "2026-01-05T12:00:00", true) + Play(4, content.UniqueId, "2026-01-05T13:00:00", false));
            File.WriteAllText(Path.Combine(deviceFolder, "play20260201.log"), Play(5, content.UniqueId, "2026-02-01T10:00:00", true));

            var state = new AuditSummaryState {
                DocumentType = DocumentType.Xml, Company = new ContentManager.DataModel.Company { Name = "Co" },
                Advertisers = new List<ContentManager.DataModel.Advertiser> { advertiser },
                Items = new List<ContentManager.DataModel.Content> { content },
                Machines = new List<Machine> { machine },
                StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 1, 31)
            };

            string file = new ReportGenerator().BuildReport(state, _folder);

            AuditSummaryReport report = new XmlSerializer<AuditSummaryReport>().FromFile(file);
            Campaign campaign = report.Company.Advertisers.Single(a => a.AdvertiserName == "Acme").Campaigns.Single();
            Assert.Equal("Spring", campaign.CampaignName);
            Assert.Equal(10, campaign.ScheduledPlays);
            Assert.Equal(3, campaign.GoodPlays);
            Assert.Equal(1, campaign.BadPlays);
            Assert.Equal(7, campaign.NoPlays);
            Assert.Equal(6.00m, campaign.GrossAmount);
            Assert.Equal(0.60m, campaign.DiscountAmount);
            Assert.Equal(5.40m, campaign.BillableAmount);
        }
    }
}
