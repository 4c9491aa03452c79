using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Services;
using Xunit;
using ZALVATRO.CmCpWebShared;

// The data-access classes keep process-wide state (open stores, locks): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentManager.Loader.Tests
{
    /// <summary>
    /// The loader's window (WPF) has no runtime under Mono: the tests drive its view model and answer its dialog
    /// requests as the window's handlers would.
    /// </summary>
    public sealed class ImportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "loader-" + Guid.NewGuid().ToString("N"));
        private string Db => Path.Combine(_dir, "db");
        /// <summary>The answer to the warning that a new XML database replaces the folder's company.</summary>
        private bool _confirm = true;

        public ImportTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>A view model on a new XML database in Db, the CSV chosen and its columns mapped.</summary>
        private MainWindowViewModel Loader(string csv, params (string column, PlayerMappedProperty property)[] mappings)
        {
            var csvPath = Path.Combine(_dir, "players.csv");
            File.WriteAllText(csvPath, csv);
            var vm = new MainWindowViewModel { UseSqlDatabase = false, UseXmlDatabase = true, UpdateExistingDatabase = false };
            vm.ShowFileBrowseDialogRequested += (s, e) => e.Path = csvPath;
            vm.ShowFolderBrowseDialogRequested += (s, e) => e.Path = Db;
            vm.ShowMessageBoxDialogRequested += (s, e) => e.Result = _confirm;
            vm.SelectFileCommand.Execute(null);
            vm.SelectDatabaseCommand.Execute(null);
            foreach (var (column, property) in mappings)
                vm.PropertyMappings.Single(m => m.CsvColumnName == column).SelectedProperty = property;
            return vm;
        }

        private Company ReadBack()
        {
            var ci = new ConnectionInfo(Db);
            using (var dp = new DataProvider(ci, null, null))
            {
                dp.Open(null, ci, null);
                return dp.Company;
            }
        }

        [Fact]
        public async Task CsvRowsBecomeLocationsAndPlayersInTheXmlDatabase()
        {
            var vm = Loader("Name,Where,Screen\n" +
                            "Lobby 1,\"Acme,North\",big\n" +
                            "Bar 1,\"Acme,South\",\n",
                ("Name", PlayerMappedProperty.Name), ("Where", PlayerMappedProperty.ParentLocation),
                ("Screen", PlayerMappedProperty.DisplayType));
            var screen = vm.PropertyMappings.Single(m => m.CsvColumnName == "Screen");
            var target = screen.ValueMappingCollection.First(v => v.EnumValue == nameof(MachineDisplayType.Samsung));
            target.SourceDataValue = "big";

            Assert.True(vm.ApplyChangesCommand.CanExecute(null));
            await vm.ApplyChangesCommand.ExecuteAsync(null);

            Assert.Equal("Database saved successfully.", vm.StatusText);
            var company = ReadBack();
            Assert.Equal("Acme", company.Name);
            var north = company.Locations.Single(l => l.Name == "North");
            var lobby = Assert.Single(north.Machines);
            Assert.Equal("Lobby 1", lobby.Name);
            Assert.Equal(target.EnumValue, lobby.DisplayType.ToString());
            Assert.Equal("Bar 1", Assert.Single(company.Locations.Single(l => l.Name == "South").Machines).Name);
        }

        [Fact]
        public async Task RowWithoutARequiredValueIsSkippedAndAnUnmappedNameSavesNothing()
        {
            var csv = "Name,Where\n" +
                      "Lobby 1,\"Acme,North\"\n" +
                      ",\"Acme,South\"\n";
            var vm = Loader(csv, ("Where", PlayerMappedProperty.ParentLocation));
            await vm.ApplyChangesCommand.ExecuteAsync(null);
            Assert.Equal("Need to map Name and ParentLocation in order to save.", vm.StatusText);
            Assert.False(Directory.Exists(Db));

            vm.PropertyMappings.Single(m => m.CsvColumnName == "Name").SelectedProperty = PlayerMappedProperty.Name;
            await vm.ApplyChangesCommand.ExecuteAsync(null);

            var company = ReadBack();
            Assert.Equal("Lobby 1", Assert.Single(Assert.Single(company.Locations).Machines).Name);
        }

        [Fact]
        public async Task AddingToAnExistingDatabaseKeepsItsPlayersAndSkipsSameNamedOnes()
        {
            await Loader("Name,Where\nLobby 1,\"Acme,North\"\n", ("Name", PlayerMappedProperty.Name), ("Where", PlayerMappedProperty.ParentLocation))
                .ApplyChangesCommand.ExecuteAsync(null);

            var vm = Loader("Name,Where\nlobby 1,\"Acme,North\"\nLobby 2,\"Acme,North\"\n",
                ("Name", PlayerMappedProperty.Name), ("Where", PlayerMappedProperty.ParentLocation));
            vm.UpdateExistingDatabase = true;
            await vm.ApplyChangesCommand.ExecuteAsync(null);

            Assert.Equal("Database saved successfully.", vm.StatusText);
            var north = Assert.Single(ReadBack().Locations);
            Assert.Equal(new[] { "Lobby 1", "Lobby 2" }, north.Machines.Select(m => m.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task OnASecuredDatabaseOnlyAnAdministratorsCredentialsAdd()
        {
            await Loader("Name,Where\nLobby 1,\"Acme,North\"\n", ("Name", PlayerMappedProperty.Name), ("Where", PlayerMappedProperty.ParentLocation))
                .ApplyChangesCommand.ExecuteAsync(null);
            var ci = new ConnectionInfo(Db);
            using (var dp = new DataProvider(ci, null, null))
            {
                dp.Open(null, ci, null);
                foreach (var (name, admin) in new[] { ("admin", true), ("bob", false) })
                {
                    var user = new User { Name = name, IsAdministrator = admin };
                    user.SetPassword("pw");
                    Assert.True(dp.AddUser(user));
                }
                Assert.Equal(Result.Succeeded, dp.Save());
            }

            var vm = Loader("Name,Where\nLobby 2,\"Acme,North\"\n", ("Name", PlayerMappedProperty.Name), ("Where", PlayerMappedProperty.ParentLocation));
            vm.UpdateExistingDatabase = true;
            string login = null;
            vm.ShowCredentialsDialogRequested += (s, e) => { e.Username = login; e.Password = login is null ? null : "pw"; };
            // The dialog cancelled: nothing is entered.
            await vm.ApplyChangesCommand.ExecuteAsync(null);
            Assert.Equal("You must login as an administrator to add to an existing database.", vm.StatusText);

            login = "bob";
            await vm.ApplyChangesCommand.ExecuteAsync(null);
            Assert.Equal("You must be an administrator to add to an existing database.", vm.StatusText);
            Assert.Single(Assert.Single(ReadBack().Locations).Machines);

            login = "admin";
            await vm.ApplyChangesCommand.ExecuteAsync(null);
            Assert.Equal("Database saved successfully.", vm.StatusText);
            Assert.Equal(2, Assert.Single(ReadBack().Locations).Machines.Count());
        }

        /// <summary>The window keeps the CSV and its mappings between runs in the ApplicationData setting, as this XML.</summary>
        [Fact]
        public void SavedViewStateRestoresTheCsvAndItsMappings()
        {
            var vm = Loader("Name,Where,Screen\nLobby 1,\"Acme,North\",big\n",
                ("Name", PlayerMappedProperty.Name), ("Screen", PlayerMappedProperty.DisplayType));
            vm.PropertyMappings.Single(m => m.CsvColumnName == "Screen").ValueMappingCollection
                .Single(v => v.EnumValue == nameof(MachineDisplayType.Samsung)).SourceDataValue = "big";
            var saved = new StringWriter();
            using (var writer = System.Xml.XmlWriter.Create(saved))
                vm.WriteXml(writer);

            var restored = new MainWindowViewModel();
            using (var reader = System.Xml.XmlReader.Create(new StringReader(saved.ToString())))
                restored.ReadXml(reader);

            Assert.Equal(vm.CsvPath, restored.CsvPath);
            Assert.Equal("Name=Name Where=None Screen=DisplayType",
                string.Join(" ", restored.PropertyMappings.Select(m => m.CsvColumnName + "=" + m.SelectedProperty)));
            var screen = restored.PropertyMappings.Single(m => m.CsvColumnName == "Screen");
            Assert.Equal(Enum.GetNames(typeof(MachineDisplayType)).Length, screen.ValueMappingCollection.Count);
            Assert.True(screen.TryGetEnumValueFromValueMapping("big", out var value));
            Assert.Equal(nameof(MachineDisplayType.Samsung), value);
        }

        [Fact]
        public async Task ANewXmlDatabaseReplacesTheFoldersCompanyOnlyWhenConfirmed()
        {
            await Loader("Name,Where\nLobby 1,\"Acme,North\"\n", ("Name", PlayerMappedProperty.Name), ("Where", PlayerMappedProperty.ParentLocation))
                .ApplyChangesCommand.ExecuteAsync(null);
            var vm = Loader("Name,Where\nBar 1,\"Bistro,Hall\"\n", ("Name", PlayerMappedProperty.Name), ("Where", PlayerMappedProperty.ParentLocation));

            _confirm = false;
            await vm.ApplyChangesCommand.ExecuteAsync(null);
            Assert.Equal("Acme", ReadBack().Name);

            _confirm = true;
            await vm.ApplyChangesCommand.ExecuteAsync(null);
            var company = ReadBack();
            Assert.Equal("Bistro", company.Name);
            Assert.Equal("Bar 1", Assert.Single(Assert.Single(company.Locations).Machines).Name);
        }
    }
}
