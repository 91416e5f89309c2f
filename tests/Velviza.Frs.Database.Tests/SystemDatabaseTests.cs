/*
 * Exercises SystemDatabase against a real SQL Server Compact file. Connecting creates the file
 * with empty tables, map-info records are added, read, renamed and deleted, and master traits and
 * templates are listed, read by id and deleted. Each test connects first, works on that one
 * instance and disconnects last. Records are compared through the Fields helper, which the
 * template assertions show as pipe-joined field text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;
using Xunit;
using static Velviza.Frs.Database.Tests.MapDatabaseTests;

namespace Velviza.Frs.Database.Tests
{
    public class SystemDatabaseTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own fresh folder and
        /// System.sdf path.
        /// </summary>
        private readonly string _path = Path.Combine(TestEnvironment.NewFolder(), "System.sdf");

        [Fact]
        public void ConnectCreatesAMissingDatabaseWithItsTables()
        {
            var db = new SystemDatabase();
            db.Connect(_path);
            Assert.True(File.Exists(_path));
            Assert.Empty(db.GetMasterTraitRecordsAsList());
            Assert.Empty(db.GetMasterTemplateRecordsAsList());
            Assert.Null(db.ReadMapInfoRecord("North"));
            db.Disconnect();
        }

        [Fact]
        public void MapInfoIsAddedReadUpdatedAndDeletedAndANameIsKeptOnce()
        {
            var db = new SystemDatabase();
            db.Connect(_path);
            var north = new MapInfo { Name = "North", CreationDate = new DateTime(2024, 3, 5), Description = "Trial", Path = _path + ".north" };
            db.AddMapInfoRecord(north);
            Assert.Equal(Fields(north), Fields(db.ReadMapInfoRecord("North")));
            Assert.Throws<DuplicateRecordException>(() => db.AddMapInfoRecord(north));

            var south = new MapInfo { Name = "South", CreationDate = new DateTime(2025, 1, 2), Description = "Moved", Path = _path + ".south" };
            // The update is keyed by the old name and may change the name itself, so afterwards
            // the record is found only as South.
            db.UpdateMapInfoRecord("North", south);
            Assert.Null(db.ReadMapInfoRecord("North"));
            Assert.Equal(Fields(south), Fields(db.ReadMapInfoRecord("South")));
            db.DeleteMapInfoRecord("South");
            Assert.Null(db.ReadMapInfoRecord("South"));
            db.Disconnect();
        }

        [Fact]
        public void MasterTraitsAreAddedListedReadAndDeleted()
        {
            var db = new SystemDatabase();
            db.Connect(_path);
            var height = new Trait { Name = "Height", Description = "cm", Type = Trait.TraitType.Double, Length = 5, Precision = 1, Repetitive = true,
                                     DefaultValue = 1.5f };
            // The returned id is stored on height so the later read by id can be compared with the
            // whole object.
            height.TraitId = db.AddTraitRecord(height);
            int colorId = db.AddTraitRecord(new Trait { Name = "Color" });
            // The list comes back as Height then Color, the order the two were added.
            Assert.Equal(new[] { "Height", "Color" }, db.GetMasterTraitRecordsAsList().Select(t => t.Name));
            Assert.Equal(height, db.ReadMasterTraitById(height.TraitId));
            db.DeleteMasterTraitsRecord(height.TraitId);
            Assert.Null(db.ReadMasterTraitById(height.TraitId));
            Assert.Equal(new[] { colorId }, db.GetMasterTraitRecordsAsList().Select(t => t.TraitId));
            db.Disconnect();
        }

        [Fact]
        public void MasterTemplatesAndTheirDetailsAreListedReadInSortOrderAndDeleted()
        {
            var db = new SystemDatabase();
            db.Connect(_path);
            int first = db.AddTraitRecord(new Trait { Name = "Height" });
            int second = db.AddTraitRecord(new Trait { Name = "Color" });
            // Templates and details are written with raw SQL on a second connection while db stays
            // connected. In a fresh file the identity column numbers Spring 1 and Autumn 2, which
            // the detail rows rely on. Template 1 gets second at sort order 1 and first at sort
            // order 2, inserted out of order.
            using (var connection = new SqlCeConnection("Data Source = " + _path))
            {
                connection.Open();
                SqlCeCommand command = connection.CreateCommand();
                string detail = "INSERT INTO TemplateDetails(TemplateId, TraitId, SortOrder) VALUES ";
                foreach (string sql in new[] { "INSERT INTO MasterTemplates(Name, Description) VALUES ('Spring', 'Notes')",
                                               "INSERT INTO MasterTemplates(Name, Description) VALUES ('Autumn', NULL)",
                                               detail + "(1, " + first + ", 2)", detail + "(2, " + second + ", 0)", detail + "(1, " + second + ", 1)" })
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            // Joins every detail row of one template with commas, each shown as
            // SortOrder|TemplateId|TraitId, or an empty string when none remain.
            Func<int, string> details = templateId =>
                {
                    var rows = new List<string>();
                    using (SqlCeResultSet resultSet = db.ReadTemplateDetails(templateId))
                        while (resultSet.Read())
                            rows.Add(Fields(ConvertObject.ToTemplateDetailRecord(resultSet)));
                    return string.Join(",", rows);
                };

            // Autumn's NULL description shows as an empty last field.
            Assert.Equal(new[] { "1|Spring|Notes", "2|Autumn|" }, db.GetMasterTemplateRecordsAsList().Select(Fields));
            Assert.Equal("1|Spring|Notes", Fields(db.ReadMasterTemplateById(1)));
            // The sort-order-1 row comes first although it was inserted later, so details are read
            // in sort order.
            Assert.Equal("1|1|" + second + ",2|1|" + first, details(1));
            db.DeleteMasterTemplatesRecord(1);
            Assert.Null(db.ReadMasterTemplateById(1));
            // Deleting template 1 also removes its detail rows, while template 2's detail
            // survives.
            Assert.Equal("", details(1));
            Assert.Equal("0|2|" + second, details(2));
            db.Disconnect();
        }
    }
}
