/*
 * Tests FrsDatabase's map operations against real database files. xUnit creates a new class
 * instance for each test, so each test gets its own folder and reconnects the shared
 * FrsDatabase.Instance to a System.sdf inside it. The SqlCe types used here route to SQLite. Tests
 * open their own SqlCeConnection to the system file to set up templates or break it in ways the
 * library offers no call for.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time. That matters here because every test
    /// rewires the System and Map connections of the same FrsDatabase.Instance.
    /// </summary>
    [Collection(TestEnvironment.Singletons)]
    public class FrsDatabaseTests
    {
        private readonly string _folder = TestEnvironment.NewFolder();
        private readonly FrsDatabase _frs = FrsDatabase.Instance;

        public FrsDatabaseTests()
        {
            // This runs before each test, so every test starts against an empty system database in
            // a new folder.
            _frs.System.Connect(Path.Combine(_folder, "System.sdf"));
        }

        /// <summary>
        /// Only the name and description differ between maps; the size and plot position stay the
        /// same in every test.
        /// </summary>
        private static Map NewMap(string name, string description)
        {
            return new Map(new MapSize(2, 3), new PlotPosition(1, 1)) { Name = name, Description = description };
        }

        [Fact]
        public void CreateNewMapCreatesRegistersAndReconnects()
        {
            string path = Path.Combine(_folder, "Maps", "Field.sdf");
            // Passing true is expected to register the map in the system database and make
            // _frs.Map point at the new file.
            _frs.CreateNewMap(path, NewMap("Field", "first"), true);

            Assert.True(File.Exists(path));
            Assert.Equal(path, _frs.System.ReadMapInfoRecord("Field").Path);
            Assert.Equal("first", _frs.Map.ReadMapRecord().Description);

            string otherPath = Path.Combine(_folder, "Other", "Field.sdf");
            _frs.CreateNewMap(otherPath, NewMap("Field", "second"), true);
            Assert.Equal(otherPath, _frs.System.ReadMapInfoRecord("Field").Path);

            // This reuses an existing path. The system record takes the new description, but the
            // map file's own record keeps "second", so the existing file is expected not to be
            // rewritten.
            _frs.CreateNewMap(otherPath, NewMap("Field", "changed"), true);
            Assert.Equal("changed", _frs.System.ReadMapInfoRecord("Field").Description);
            Assert.Equal("second", _frs.Map.ReadMapRecord().Description);
            Assert.Equal(otherPath, _frs.Map.DatabasePath);
        }

        [Fact]
        public void CreateNewMapRefusesBadArguments()
        {
            // A relative path is refused with the library's own exception; a null map is refused
            // with ArgumentNullException.
            Assert.Throws<InvalidDatabasePathException>(() => _frs.CreateNewMap("Maps/Field.sdf", NewMap("Field", ""), false));
            Assert.Throws<ArgumentNullException>(() => _frs.CreateNewMap(Path.Combine(_folder, "Field.sdf"), null, false));
        }

        [Fact]
        public void CopyMasterTemplateToMapDatabaseThrowsWhenTheSystemTemplateCannotBeRead()
        {
            _frs.CreateNewMap(Path.Combine(_folder, "Copy.sdf"), NewMap("Copy", "c"), false);
            using (var connection = new SqlCeConnection("Data Source = " + _frs.System.DatabasePath))
            {
                connection.Open();
                using (SqlCeCommand command = connection.CreateCommand())
                {
                    // Without this table, the template cannot be read. ThrowsAny below accepts
                    // DatabaseException or any subclass of it.
                    command.CommandText = "DROP TABLE MasterTemplates";
                    command.ExecuteNonQuery();
                }
            }

            Assert.ThrowsAny<DatabaseException>(() => _frs.CopyMasterTemplateToMapDatabase(1));
        }

        [Fact]
        public void CopyMasterTemplateToMapDatabaseCopiesTraitsInSortOrder()
        {
            int count = _frs.System.AddTraitRecord(new Trait { Name = "Count", Description = "c", Type = Trait.TraitType.Int, Length = 3 });
            int height = _frs.System.AddTraitRecord(new Trait { Name = "Height", Description = "h", Type = Trait.TraitType.Double, Length = 5, Precision = 1, Repetitive = true });
            using (var connection = new SqlCeConnection("Data Source = " + _frs.System.DatabasePath))
            {
                connection.Open();
                using (SqlCeCommand command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO MasterTemplates (Name, Description) VALUES ('Growth', 'g')";
                    command.ExecuteNonQuery();
                    // Count gets SortOrder 2 and Height gets 1, so the copy is expected to list
                    // Height first. Template id 1 is the row inserted just above.
                    command.CommandText = string.Format("INSERT INTO TemplateDetails (TemplateId, TraitId, SortOrder) VALUES (1, {0}, 2), (1, {1}, 1)", count, height);
                    command.ExecuteNonQuery();
                }
            }
            _frs.CreateNewMap(Path.Combine(_folder, "Copy.sdf"), NewMap("Copy", "c"), false);
            // The map already holds a Count trait. The copy is expected to reuse it rather than
            // add a second one, which the checks on "already there" and the count of 2 confirm.
            _frs.Map.AddTraitRecord(new Trait { Name = "Count", Description = "already there", Type = Trait.TraitType.Int, Length = 3 });

            Assert.False(_frs.CopyMasterTemplateToMapDatabase(1));
            Assert.True(_frs.CopyMasterTemplateToMapDatabase(1));

            Template template = _frs.Map.ReadTemplateRecord("Growth");
            Assert.NotNull(_frs.Map.ReadNavigationDataRecord(template.CurrentNavigationId));
            var traits = _frs.Map.GetAllTraitsInTemplateAsList(template.TemplateId);
            // Height is repetitive, so its name is expected to carry today's short date, formatted
            // by the current culture, and its RepId to hold today's date.
            Assert.Equal(new[] { "Height:" + DateTime.Now.Date.ToShortDateString(), "Count" }, traits.Select(t => t.Name));
            Assert.Equal(DateTime.Now.Date, (DateTime)traits[0].RepId);
            Assert.Equal("already there", traits[1].MapTrait.Description);
            Assert.Equal(2, _frs.Map.GetAllTraitsAsList(template.TemplateId).Count);
        }

        [Fact]
        public void DeleteMapDeletesTheFileAndItsRecord()
        {
            string path = Path.Combine(_folder, "Gone.sdf");
            _frs.CreateNewMap(path, NewMap("Gone", "g"), true);
            // The log file shares the map's base name, and DeleteMap is expected to remove it
            // along with the .sdf file.
            File.WriteAllText(Path.Combine(_folder, "Gone.log"), "log");

            Assert.True(_frs.DeleteMap("Gone"));

            Assert.False(File.Exists(path));
            Assert.False(File.Exists(Path.Combine(_folder, "Gone.log")));
            Assert.Null(_frs.System.ReadMapInfoRecord("Gone"));
            // Deleting a map that was never registered still reports success.
            Assert.True(_frs.DeleteMap("Unknown"));
        }

        [Fact]
        public void DatabaseErrorsAreLoggedWhereLogPathPoints()
        {
            _frs.CreateNewMap(Path.Combine(_folder, "Log.sdf"), NewMap("Log", "l"), false);
            // Trait data of a plot that does not exist breaks a reference: an error the library does not handle.
            var traitData = new TraitData { PlotId = 99, TraitId = 99, StringDataId = 0 };

            Assert.Throws<DatabaseException>(() => _frs.Map.AddTraitDataRecord(traitData));

            // The error is expected to be written to FrsErrors.log in TestEnvironment.LogFolder,
            // naming the SqlCeException type.
            string log = File.ReadAllText(Path.Combine(TestEnvironment.LogFolder, "FrsErrors.log"));
            Assert.Contains("SqlCeException", log);
        }
    }
}
