using System;
using System.Linq;
using ContentManager.DataModel;
using Xunit;
using ZALVATRO.CmCpWebShared;

// The data-access classes keep process-wide state (session factories, locks): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentManager.Services.DbTests
{
    /// <summary>
    /// The servers the tests run on: each a connection string in an environment variable
    /// (.ci/db-servers start writes them). A missing variable fails the test with why.
    /// </summary>
    public static class Servers
    {
        public const string MySqlVariable = "CM_TEST_MYSQL";
        public const string PostgreSqlVariable = "CM_TEST_POSTGRESQL";

        public static ConnectionInfo Connect(string vendor)
        {
            var variable = vendor == "MySql" ? MySqlVariable : PostgreSqlVariable;
            var cs = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(cs))
                throw new InvalidOperationException($"No {vendor} server: set {variable} to its connection string (.ci/db-servers start writes it).");
            // The Provider clause is how the program's connections name their vendor.
            var ci = new ConnectionInfo(StorageType.Database, $"Provider={(vendor == "MySql" ? "MySql" : "PostgreSQL")};{cs}", null);
            Assert.Equal(vendor == "MySql" ? Vendor.MySql : Vendor.PostgreSql, ci.Vendor);
            return ci;
        }
    }

    public class DbTests
    {
        private static readonly User Admin = new User { Name = "admin", IsAdministrator = true };

        [Theory]
        [InlineData("MySql")]
        [InlineData("PostgreSql")]
        public void CompanyTreeIsSavedAndFoundByANewProvider(string vendor)
        {
            var ci = Servers.Connect(vendor);
            using (var dp = new DataProvider(ci, null, null))
            {
                Assert.True(dp.CreateRepository(ci));
                Assert.True(dp.NewCompany(Admin, ci));
                dp.Company.Name = "Acme";
                Assert.Equal(Result.Succeeded, dp.Save());
            }
            using (var dp = new DataProvider(ci, null, null))
            {
                var company = Assert.Single(dp.ConnectionCompanies(ci));
                Assert.Equal("Acme", company.Name);
                dp.Open(Admin, ci, company);
                Assert.Equal("Acme", dp.Company.Name);
            }
        }
    }
}
