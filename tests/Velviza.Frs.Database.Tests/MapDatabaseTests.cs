/*
 * Round-trip checks for MapDatabase. Each test creates a new map file through NewMap, adds
 * records, reads them back by every key the database offers, then updates and deletes them before
 * disconnecting. Fields flattens a record's public properties into one string, so a single
 * Assert.Equal compares every stored value. ReadFirst and ReadNext pairs keep their position
 * inside the MapDatabase between calls, so the tests loop until ReadNext returns null. The tests
 * also check that deletes reach dependent rows: removing a plot or a trait removes its trait data,
 * and removing string data removes its whole chain.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using Velviza.FRS.Database;
using Velviza.FRS.Database.Cache;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    public class MapDatabaseTests
    {
        /// <summary>
        /// Each call uses a new folder, so no two tests share a map file. The database is returned
        /// still connected to a 9 by 9 map starting at (1,1), and the caller must Disconnect it.
        /// </summary>
        internal static MapDatabase NewMap()
        {
            var db = new MapDatabase();
            db.CreateMap(Path.Combine(TestEnvironment.NewFolder(), "map.sdf"), new Map(new MapSize(9, 9), At(1, 1)) { Name = "Field" });
            return db;
        }

        /// <summary>
        /// Physical and display positions are the same here, and the method returns the id assigned
        /// to the new plot.
        /// </summary>
        internal static int AddPlot(MapDatabase db, int range, int row)
        {
            return db.AddPlotRecord(new Plot(At(range, row), At(range, row)));
        }

        internal static PlotPosition At(int range, int row)
        {
            return new PlotPosition(range, row);
        }

        /// <summary>Every property of a record, to compare what was written with what is read back.</summary>
        internal static string Fields(object record)
        {
            // A missing record gives null, which never equals a written record's string.
            // PlotPosition and MapSize are spelled out by their numbers, for example "2,3" and
            // "4x6", so separate instances with equal values compare equal. Both sides have the
            // same type, so GetProperties lists the properties in the same order on both.
            return record == null ? null : string.Join("|", record.GetType().GetProperties().Select(p => p.GetValue(record)).Select(
                v => v is PlotPosition p ? p.Range + "," + p.Row : v is MapSize s ? s.RangesDeep + "x" + s.RowsWide : Convert.ToString(v)));
        }

        /// <summary>
        /// The map type decides the default identifiers: a RangeRow map gets Range and Row, and a
        /// PlotId map also gets StdPlotId.
        /// </summary>
        [Theory]
        [InlineData(Map.MapType.RangeRow, "Range,Row")]
        [InlineData(Map.MapType.PlotId, "Range,Row,StdPlotId")]
        public void NewMapKeepsItsSettingsAndDefaultIdentifiers(Map.MapType type, string identifiers)
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), "north.sdf");
            var db = new MapDatabase();
            var map = new Map(new MapSize(4, 6), At(1, 1)) { Name = "North", Type = type };
            db.CreateMap(path, map);
            Assert.Equal(Fields(map), Fields(db.ReadMapRecord()));
            // A newly created database reports version "3.1" and is not flagged as an older
            // database.
            Assert.Equal("3.1", db.GetVersion());
            Assert.False(db.IsOlderDatabase);
            Assert.Equal(identifiers, string.Join(",", db.GetIdentifersAsList(false).Select(i => i.Name)));
            // The second map sets every property to a non-default value, so after reopening the
            // file the Fields comparison shows that UpdateMap persisted each one.
            map = new Map(new MapSize(5, 7), At(2, 3))
                  { Name = "South", Description = "Moved", Type = Map.MapType.FourRow, RowIncrement = 2, RangeIncrement = 3, PlotsPerRep = 4,
                    StartingPlotIdentifier = 5, RepIncrement = 6, PlotIncrement = 8, MapLayoutPattern = Map.LayoutPattern.Sequential,
                    MapPatternDirection = Map.PatternDirection.Vertical, BaseLeftLatitude = 1.5, BaseLeftLongitude = 2.5, BaseRightLatitude = 3.5,
                    BaseRightLongitude = 4.5, PlotWidth = 5.5, PlotDepth = 6.5, AlleyDepth = 7.5, ActivationCode = "A", RegistrationNumber = "R" };
            db.UpdateMap(map);
            db.Disconnect();

            // A fresh MapDatabase instance reads the values back from the file, not from anything
            // kept in memory by the first instance.
            var again = new MapDatabase();
            again.Connect(path);
            Assert.Equal(Fields(map), Fields(again.ReadMapRecord()));
            again.Disconnect();
            // Connecting to a path that does not exist throws DatabaseFileNotFoundException rather
            // than creating a new file.
            Assert.Throws<DatabaseFileNotFoundException>(() => new MapDatabase().Connect(path + ".missing"));
        }

        [Fact]
        public void PlotsAndSubPlotsAreAddedReadUpdatedAndDeleted()
        {
            MapDatabase db = NewMap();
            // Physical (2,3) and display (4,5) positions differ, so the reads by position below
            // show that lookup uses the physical position.
            var plot = new Plot(At(2, 3), At(4, 5)) { StandardPlotId = 17 };
            plot.PlotId = db.AddPlotRecord(plot);
            Assert.Equal(Fields(plot), Fields(db.ReadPlotRecord(plot.PlotId)));
            Assert.Equal(Fields(plot), Fields(db.ReadPlotRecord(2, 3)));
            Assert.Equal(Fields(plot), Fields(db.ReadPlotRecordByStdPlotId(17)));
            // A second plot at the same physical position (2,3) is refused with
            // DuplicateRecordException.
            Assert.Throws<DuplicateRecordException>(() => AddPlot(db, 2, 3));
            // The update keeps the plot id and physical position and changes the display position,
            // standard plot id, status and sub-plot info id.
            plot = new Plot(At(2, 3), At(6, 7)) { PlotId = plot.PlotId, StandardPlotId = 18, PlotStatus = Plot.Status.Filler, SubPlotInfoId = 9 };
            db.UpdatePlot(plot);
            Assert.Equal(Fields(plot), Fields(db.ReadPlotRecord(plot.PlotId)));
            AddPlot(db, 1, 1);
            // Only the plot whose status is Filler is listed here.
            Assert.Equal(new[] { At(2, 3) }, db.GetFillerPlotPositions());
            // The result is sorted first because its order is not part of what is checked.
            Assert.Equal(new[] { At(1, 1), At(2, 3) }, db.GetPositionsOfPlotRecords().OrderBy(p => p.Range));

            // SubPlot(At(1, 2)) is the sub-plot's position inside its plot, and the display
            // position is stored separately.
            var subPlot = new SubPlot(At(1, 2)) { PlotId = plot.PlotId, DisplayPlotPosition = At(3, 4) };
            subPlot.SubPlotId = db.AddSubPlotRecord(subPlot);
            Assert.Equal(Fields(subPlot), Fields(db.ReadSubPlotRecord(subPlot.SubPlotId)));
            Assert.Equal(Fields(subPlot), Fields(db.ReadSubPlotRecord(plot.PlotId, 1, 2)));
            // This overload finds the same sub-plot through its parent's physical position (2,3)
            // plus the sub-plot position (1,2).
            Assert.Equal(Fields(subPlot), Fields(db.ReadSubPlotRecord(2, 3, 1, 2)));
            subPlot.PlotStatus = Plot.Status.NonActive;
            subPlot.DisplayPlotPosition = At(5, 6);
            db.UpdateSubPlot(subPlot);
            Assert.Equal(Fields(subPlot), Fields(db.ReadSubPlotRecord(subPlot.SubPlotId)));
            // A new SubPlot object with no SubPlotId set is enough for the delete: it locates the
            // row by plot id and sub-plot position.
            db.DeleteSubPlot(new SubPlot(At(1, 2)) { PlotId = plot.PlotId });
            Assert.Null(db.ReadSubPlotRecord(subPlot.SubPlotId));

            db.AddTraitDataRecord(new TraitData { PlotId = plot.PlotId, TraitId = db.AddTraitRecord(new Trait { Name = "Height" }) });
            // The trait data added just above belongs to this plot, and the count of 0 shows
            // DeletePlot removed it together with the plot.
            db.DeletePlot(plot);
            Assert.Null(db.ReadPlotRecord(plot.PlotId));
            Assert.Equal(0, db.GetRecordCountForTraitData());
            // This Plot has no PlotId set, yet the plot at (1,1) is deleted, so the delete works
            // from the position.
            db.DeletePlot(new Plot(At(1, 1), At(1, 1)));
            Assert.Empty(db.GetPositionsOfPlotRecords());
            db.Disconnect();
        }

        [Fact]
        public void SubPlotWalkReadsEverySubPlotOfAPlotToItsEnd()
        {
            MapDatabase db = NewMap();
            int plotId = AddPlot(db, 2, 3);
            // The sub-plots are added out of order, with rows 3, 1 and 2.
            foreach (int row in new[] { 3, 1, 2 })
                db.AddSubPlotRecord(new SubPlot(At(1, row)) { PlotId = plotId, DisplayPlotPosition = At(1, row) });
            // The walk starts from the record it is given and then calls ReadNextSubPlotInPlot
            // until null, relying on the cursor kept in db.
            Func<SubPlot, List<int>> walk = first =>
                {
                    var rows = new List<int>();
                    for (SubPlot subPlot = first; subPlot != null; subPlot = db.ReadNextSubPlotInPlot())
                        rows.Add(subPlot.SubPlotPosition.Row);
                    return rows;
                };

            // Rows come back as 1, 2, 3, in position order rather than insertion order, and both
            // ReadFirst overloads start the same walk.
            Assert.Equal(new[] { 1, 2, 3 }, walk(db.ReadFirstSubPlotInPlot(plotId)));
            Assert.Equal(new[] { 1, 2, 3 }, walk(db.ReadFirstSubPlotInPlot(2, 3)));
            db.Disconnect();
        }

        [Fact]
        public void PlotAndSubPlotIdsAreFoundOrCreated()
        {
            MapDatabase db = NewMap();
            var plot = new Plot(At(3, 1), At(3, 1)) { PlotStatus = Plot.Status.Filler };
            var subPlot = new SubPlot(At(1, 2)) { DisplayPlotPosition = At(1, 2) };
            // With create set to false, the lookup returns 0 and, as the next line shows, does not
            // create the missing parent plot either.
            Assert.Equal(0, db.GetSubPlotRecordId(plot, subPlot, false));
            Assert.Null(db.ReadPlotRecord(3, 1));
            // With create set to true, both the plot at (3,1) and its sub-plot are created, and
            // the sub-plot is linked to the new plot's id.
            int subPlotId = db.GetSubPlotRecordId(plot, subPlot, true);
            int plotId = db.ReadPlotRecord(3, 1).PlotId;
            Assert.Equal(plotId, db.ReadSubPlotRecord(subPlotId).PlotId);

            var found = new Plot(At(3, 1), At(3, 1));
            Assert.Equal(plotId, db.GetPlotRecordId(found, false));
            // GetPlotRecordId copies the stored status into the Plot passed to it, so the new
            // object now reads Filler.
            Assert.Equal(Plot.Status.Filler, found.PlotStatus);
            Assert.Equal(subPlotId, db.GetSubPlotRecordId(found, new SubPlot(At(1, 2)), false));
            db.Disconnect();
        }

        [Fact]
        public void IdentifiersAreAddedReadUpdatedListedAndDeleted()
        {
            MapDatabase db = NewMap();
            var line = new Identifier { Name = "Line", DisplayName = "Pedigree", Type = Identifier.IdentifierType.String, SortOrder = 3 };
            line.DatabaseId = db.AddIdentifierRecord(line);
            Assert.Equal(line, db.ReadIdentifierRecord(line.DatabaseId));
            line = new Identifier { DatabaseId = line.DatabaseId, Name = "Entry", DisplayName = "No", Type = Identifier.IdentifierType.Int, SortOrder = 4 };
            db.UpdateIdentifier(line);
            Assert.Equal(line, db.ReadIdentifierRecord(line.DatabaseId));

            // The SubRow identifier is given no SortOrder.
            db.AddIdentifierRecord(new Identifier { Name = "SubRow", DisplayName = "SubRow", Type = Identifier.IdentifierType.SubRow });
            db.AddIdentifierRecord(new Identifier { Name = "SubRange", DisplayName = "SubRange", Type = Identifier.IdentifierType.SubRange, SortOrder = 9 });
            Assert.Equal("Range,Row,Entry", string.Join(",", db.GetIdentifersAsList(false).Select(i => i.Name)));
            // The list without sub-identifiers omits the SubRow and SubRange types. The full list
            // is ordered by SortOrder, so SubRow comes first and SubRange, with 9, comes last.
            Assert.Equal("SubRow,Range,Row,Entry,SubRange", string.Join(",", db.GetIdentifersAsList(true).Select(i => i.Name)));
            db.DeleteIdentifier(line);
            // After deletion, the read returns an Identifier whose DatabaseId is 0 rather than
            // null.
            Assert.Equal(0, db.ReadIdentifierRecord(line.DatabaseId).DatabaseId);
            db.Disconnect();
        }

        [Fact]
        public void IdentifierDataIsAddedReadWalkedUpdatedSavedAndDeleted()
        {
            MapDatabase db = NewMap();
            int plotId = AddPlot(db, 1, 1);
            int otherPlotId = AddPlot(db, 1, 2);
            int entryId = db.AddIdentifierRecord(new Identifier { Name = "Entry", DisplayName = "Entry", SortOrder = 3 });
            var entry = new IdentifierData { PlotId = plotId, IdentifierId = entryId, NumericData = 5 };
            db.AddIdentifierDataRecord(entry);
            // Identifier id 1 is used without being added here, relying on the default identifiers
            // that CreateMap writes.
            db.AddIdentifierDataRecord(new IdentifierData { PlotId = plotId, IdentifierId = 1, NumericData = 1 });
            db.AddIdentifierDataRecord(new IdentifierData { PlotId = otherPlotId, IdentifierId = 1, NumericData = 7 });
            Assert.Equal(Fields(entry), Fields(db.ReadIdentifierDataRecord(plotId, 0, entryId)));
            entry = new IdentifierData { PlotId = plotId, IdentifierId = entryId, NumericData = 6, DateData = new DateTime(2024, 3, 5), StringDataId = 2 };
            db.UpdateIdentifierData(entry);
            Assert.Equal(Fields(entry), Fields(db.ReadIdentifierDataRecord(plotId, 0, entryId)));
            var walked = new List<SqlDouble>();
            for (IdentifierData data = db.ReadFirstIdentifierDataInPlot(plotId, 0); data != null; data = db.ReadNextIdentifierDataInPlot())
                walked.Add(data.NumericData);
            // Entry was added first but is walked second, so the walk is ordered by identifier id
            // (1 before entryId) and yields 1 then 6.
            Assert.Equal(new SqlDouble[] { 1, 6 }, walked);

            int subPlotId = db.AddSubPlotRecord(new SubPlot { PlotId = otherPlotId, DisplayPlotPosition = At(1, 1) });
            var key = new PlotKey(otherPlotId, subPlotId);
            db.SavePlotIdentifierData(key, new IdentifierData { IdentifierId = entryId, NumericData = 8 });
            // The second save for the same key and identifier overwrites the first, and the walk
            // below finds only one record.
            db.SavePlotIdentifierData(key, new IdentifierData { IdentifierId = entryId, NumericData = 9 });
            Assert.Equal(9, db.ReadIdentifierDataRecord(otherPlotId, subPlotId, entryId).NumericData.Value);
            Assert.Equal(9, db.ReadFirstIdentifierDataInPlot(otherPlotId, subPlotId).NumericData.Value);
            Assert.Null(db.ReadNextIdentifierDataInPlot());
            int secondSubPlotId = db.AddSubPlotRecord(new SubPlot(At(1, 2)) { PlotId = otherPlotId, DisplayPlotPosition = At(1, 2) });
            // A different sub-plot of the same plot gets its own record, leaving the value 9 on
            // the first sub-plot intact.
            db.SavePlotIdentifierData(new PlotKey(otherPlotId, secondSubPlotId), new IdentifierData { IdentifierId = entryId, NumericData = 4 });
            Assert.Equal(4, db.ReadIdentifierDataRecord(otherPlotId, secondSubPlotId, entryId).NumericData.Value);

            db.DeleteIdentifierData(entry);
            // The delete needs only the plot id, sub-plot id and identifier id.
            db.DeleteIdentifierData(new IdentifierData { PlotId = otherPlotId, SubPlotId = subPlotId, IdentifierId = entryId });
            Assert.Null(db.ReadIdentifierDataRecord(plotId, 0, entryId));
            Assert.Null(db.ReadIdentifierDataRecord(otherPlotId, subPlotId, entryId));
            // The record for identifier 1 on the same plot survives the deletes of the entry
            // records.
            Assert.NotNull(db.ReadIdentifierDataRecord(plotId, 0, 1));
            db.Disconnect();
        }

        [Theory]
        [InlineData(450, 3)]
        [InlineData(150, 1)]
        public void LongTextIsChainedReadWholeAndDeleted(int length, int records)
        {
            MapDatabase db = NewMap();
            // Each block of 200 characters uses its own letter, because i / 200 is 0 for 0..199, 1
            // for 200..399 and so on. A length of 450 therefore gives 200 'a', 200 'b' and 50 'c'.
            string text = string.Concat(Enumerable.Range(0, length).Select(i => (char)('a' + i / 200)));
            int firstId = db.AddStringData(text);
            var ids = new List<int>();
            // Stored text is split into 200-character records linked by NextStringDataId, and the
            // chain ends when that id is not positive. So 450 characters use 3 records and 150 use
            // 1.
            for (int id = firstId; id > 0; id = db.ReadStringDataRecord(id).NextStringDataId)
                ids.Add(id);
            Assert.Equal(records, ids.Count);
            Assert.Equal(new string('a', Math.Min(200, length)), db.ReadStringDataRecord(firstId).Data);
            Assert.Equal(text, db.GetStringData(firstId));
            StringData first = db.ReadStringDataRecord(firstId);
            first.Data = "z";
            db.UpdateStringData(first);
            // UpdateStringData rewrites only the first record and keeps the rest of the chain. A
            // length of 450 gives "z" plus the last 250 characters, and a length of 150 gives "z"
            // alone.
            Assert.Equal("z" + text.Substring(Math.Min(200, length)), db.GetStringData(firstId));
            db.DeleteStringData(firstId);
            // Deleting from the first id removes every record in the chain.
            Assert.All(ids, id => Assert.Null(db.ReadStringDataRecord(id)));
            db.Disconnect();
        }

        [Fact]
        public void NavigationDataAndSubMapsAreAddedReadUpdatedListedAndDeleted()
        {
            MapDatabase db = NewMap();
            var nav = new NavigationData { NumberOfObservors = 1, CurrentPlotId = 3 };
            nav.NavigationId = db.AddNavigationDataRecord(nav);
            Assert.Equal(Fields(nav), Fields(db.ReadNavigationDataRecord(nav.NavigationId)));
            nav = new NavigationData { NavigationId = nav.NavigationId, Type = NavigationPattern.Circular, NumberOfObservors = 2,
                                       CurrentPrimaryDirection = Direction.Down, CurrentSecondaryDirection = Direction.Left, CurrentPlotId = 4,
                                       StartingPlotId = 5, CurrentPrimaryObserverPlotId = 6, StartingPrimaryDirection = Direction.Left,
                                       StartingSecondaryDirection = Direction.Down };
            db.UpdateNavigationData(nav);
            Assert.Equal(Fields(nav), Fields(db.ReadNavigationDataRecord(nav.NavigationId)));

            var west = new SubMap(At(1, 2), At(3, 4)) { Name = "West", Type = SubMap.MapType.Trait, CurrentNavigationId = nav.NavigationId };
            west.DatabaseId = db.AddSubMapRecord(west);
            // SubMaps are compared with their own equality instead of Fields.
            Assert.Equal(west, db.ReadSubMapRecord(west.DatabaseId));
            west = new SubMap(At(5, 6), At(7, 8)) { DatabaseId = west.DatabaseId, Name = "East", CurrentNavigationId = nav.NavigationId };
            db.UpdateSubMap(west);
            Assert.Equal(west, db.ReadSubMapRecord(west.DatabaseId));
            var north = new SubMap { Name = "North", CurrentNavigationId = nav.NavigationId };
            north.DatabaseId = db.AddSubMapRecord(north);
            // Sub-maps are listed in the order they were added, and the East update has replaced
            // the West values in the first entry.
            Assert.Equal(new[] { west, north }, db.GetListOfSubMaps());
            db.DeleteSubMap(west);
            Assert.Equal(new[] { north }, db.GetListOfSubMaps());
            db.DeleteSubMap(north);
            db.DeleteNavigationData(nav);
            Assert.Null(db.ReadNavigationDataRecord(nav.NavigationId));
            db.Disconnect();
        }
    }
}
