/*
 * Runs the import path end to end and checks what it writes. An Import is given a CSV or text
 * file, and GetImportFileInfo reads the headers, the column types and the map layout.
 * ImportRangeRow or ImportTwoDimensionalMap then writes a map database. Each test reopens that
 * database through the shared FrsDatabase.Instance.Map to check identifiers, plot positions and
 * stored values. Each import test first connects the system database in its own new folder through
 * NewSystem, and every test that connects the map disconnects it in a finally block so a failed
 * assertion does not leave the shared map connected.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.DataImport;
using Velviza.Frs.Database.Exceptions;
using Velviza.FRS.Database;
using Velviza.FRS.Database.Cache;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    /// <summary>
    /// The Singletons collection makes xUnit run this class's tests one at a time with other
    /// classes in that collection, because these tests change the connections held by
    /// FrsDatabase.Instance.
    /// </summary>
    [Collection(TestEnvironment.Singletons)]
    public class ImportTests
    {
        /// <summary>
        /// Connects the singleton's system database to System.sdf in a new folder and returns that
        /// folder, so the caller can place the map database file beside it before importing.
        /// </summary>
        internal static string NewSystem()
        {
            string folder = TestEnvironment.NewFolder();
            FrsDatabase.Instance.System.Connect(Path.Combine(folder, "System.sdf"));
            return folder;
        }

        /// <summary>
        /// Fixture files sit in a Data folder next to the test assembly, so the path is built from
        /// AppContext.BaseDirectory rather than from the working directory.
        /// </summary>
        internal static string DataFile(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "Data", name);
        }

        /// <summary>
        /// Sub-plot 0 in the key addresses the plot's own data, as for records written with no
        /// sub-plot, and the query picks the value by the identifier's database id and type, with
        /// null for its first two arguments.
        /// </summary>
        private static string Text(MapDatabase map, Plot plot, Identifier identifier)
        {
            return map.GetPlotIdentifierDataString(new PlotKey(plot.PlotId, 0),
                                                   new IdentifierQuery(null, null, identifier.DatabaseId, identifier.Type));
        }

        [Fact]
        public void RangeRowImportPlacesPlotsAtPhysicalPositionsWithTheirData()
        {
            string folder = NewSystem();
            var import = new Import { ImportFile = DataFile("RangeRow.csv"), MapDatabaseFilePath = Path.Combine(folder, "Field") };
            import.GetImportFileInfo();

            // Header order is kept, and each column's type is inferred from its values: Range, Row
            // and Entry as Int, Name as String, Planted as DateTime and Yield as Double.
            Assert.Equal(new[] { "Range", "Row", "Entry", "Name", "Planted", "Yield" }, import.Headers);
            Assert.Equal(new[] { Trait.TraitType.Int, Trait.TraitType.Int, Trait.TraitType.Int, Trait.TraitType.String,
                                 Trait.TraitType.DateTime, Trait.TraitType.Double }, import.TraitList.Select(t => t.Type));
            Assert.Equal(("Range", "Row"), (import.SelectedRange, import.SelectedRow));
            Map info = import.MapInfo;
            // The layout is derived from the file's positions: a 2 by 2 map whose first plot shows
            // as range 10, row 5, with both increments 2. Physical plot (2,2) therefore shows as
            // (10 + 2, 5 + 2) = (12, 7), as asserted below.
            Assert.Equal((2, 2, 10, 5, 2, 2), (info.MapSize.RangesDeep, info.MapSize.RowsWide, info.StartPlotPosition.Range,
                                               info.StartPlotPosition.Row, info.RangeIncrement, info.RowIncrement));

            // Yield is left out because it is imported as a trait. Renaming the first display name
            // to Bed checks that display names come from this list while that column still becomes
            // the Range identifier.
            var identifiers = import.Headers.Take(5).Select(h => new Identifier { Name = h, DisplayName = h }).ToList();
            identifiers[0].DisplayName = "Bed";
            import.ImportRangeRow(new List<Trait> { new Trait { Name = "Yield", Description = "" } }, identifiers);

            MapDatabase map = FrsDatabase.Instance.Map;
            map.Connect(import.MapDatabaseFilePath);
            try
            {
                List<Identifier> ids = map.GetIdentifersAsList(false);
                // The Range and Row columns become the Range and Row identifier types, and the
                // other columns keep the types inferred from their values.
                Assert.Equal(new[] { "Bed", "Row", "Entry", "Name", "Planted" }, ids.Select(i => i.DisplayName));
                Assert.Equal(new[] { Identifier.IdentifierType.Range, Identifier.IdentifierType.Row, Identifier.IdentifierType.Int,
                                     Identifier.IdentifierType.String, Identifier.IdentifierType.DateTime }, ids.Select(i => i.Type));

                // Plots are read by their physical positions 1..2, not by the display positions
                // that appear in the file.
                Plot first = map.ReadPlotRecord(1, 1);
                Plot last = map.ReadPlotRecord(2, 2);
                Assert.Equal((10, 5, 12, 7), (first.DisplayPlotPosition.Range, first.DisplayPlotPosition.Row,
                                              last.DisplayPlotPosition.Range, last.DisplayPlotPosition.Row));
                Assert.Equal(("1", "Alpha", "Delta"), (Text(map, first, ids[2]), Text(map, first, ids[3]), Text(map, last, ids[3])));
                Assert.Equal(new DateTime(2020, 12, 25), map.ReadIdentifierDataRecord(first.PlotId, 0, ids[4].DatabaseId).DateData.Value);
                // Null here means no Planted record exists at all for the last plot, which is a
                // different result from a record holding an empty value.
                Assert.Null(map.ReadIdentifierDataRecord(last.PlotId, 0, ids[4].DatabaseId));

                Trait yield = map.ReadTraitRecord("Yield");
                // The Trait passed to the import set only a name and description, yet the stored
                // trait is Double with precision 2, matching the column analysis.
                Assert.Equal((Trait.TraitType.Double, (short)2), (yield.Type, yield.Precision));
                Assert.Equal(3.5, map.ReadTraitDataRecord(first.PlotId, 0, yield.TraitId, SqlDateTime.Null).NumericData.Value);
                // The plot at (2,1) has no Yield record, so reading it by trait id with a null
                // repetition date yields null.
                Assert.Null(map.ReadTraitDataRecord(map.ReadPlotRecord(2, 1).PlotId, 0, yield.TraitId, SqlDateTime.Null));
            }
            finally
            {
                map.Disconnect();
            }
        }

        [Fact]
        public void RangeRowImportMakesIdentifiersFromTheHeaderAndTakesShortRows()
        {
            string folder = NewSystem();
            string file = Path.Combine(folder, "Short.csv");
            // The second data row has no Yield value, so it is one field shorter than the header.
            File.WriteAllText(file, "Range,Row,Entry,Yield\n1,1,7,2.5\n1,2,8\n");
            var import = new Import { ImportFile = file, MapDatabaseFilePath = Path.Combine(folder, "Short") };
            import.GetImportFileInfo();

            import.ImportRangeRow(new List<Trait> { new Trait { Name = "Yield", Description = "" } }, null);

            MapDatabase map = FrsDatabase.Instance.Map;
            map.Connect(import.MapDatabaseFilePath);
            try
            {
                List<Identifier> ids = map.GetIdentifersAsList(false);
                // Passing null identifiers makes the import build them from the header. Yield is
                // excluded because it is in the trait list.
                Assert.Equal(new[] { "Range", "Row", "Entry" }, ids.Select(i => i.DisplayName));
                Plot second = map.ReadPlotRecord(1, 2);
                Assert.Equal("8", Text(map, second, ids[2]));
                Trait yield = map.ReadTraitRecord("Yield");
                Assert.Equal(2.5, map.ReadTraitDataRecord(map.ReadPlotRecord(1, 1).PlotId, 0, yield.TraitId, SqlDateTime.Null).NumericData.Value);
                // The short row still gets its plot and its Entry value, but no Yield record is
                // written for it.
                Assert.Null(map.ReadTraitDataRecord(second.PlotId, 0, yield.TraitId, SqlDateTime.Null));
            }
            finally
            {
                map.Disconnect();
            }
        }

        [Fact]
        public void ImportRejectsWrongFilesAndRangeRowFilesWithoutTwoNumberColumns()
        {
            string folder = TestEnvironment.NewFolder();
            var import = new Import();
            // Validation happens in the ImportFile setter: with the default Type, a text file is
            // rejected, and a path that does not exist throws FileNotFoundException.
            Assert.Throws<BadFileTypeException>(() => import.ImportFile = DataFile("TwoDimensional.txt"));
            Assert.Throws<FileNotFoundException>(() => import.ImportFile = Path.Combine(folder, "Missing.csv"));
            import.Type = Import.ImportType.TwoDimensional;
            // After Type is switched to TwoDimensional, the CSV fixture that is accepted for
            // range-row import is rejected instead.
            Assert.Throws<BadFileTypeException>(() => import.ImportFile = DataFile("RangeRow.csv"));

            import.Type = Import.ImportType.RangeRow;
            // In the first content the second column is text, and in the second content a data row
            // is wider than its header.
            foreach (string content in new[] { "Range,Name\n1,a\n2,b\n", "Range,Row\n1,1\n2,2,9\n" })
            {
                string file = Path.Combine(folder, "Bad.csv");
                File.WriteAllText(file, content);
                import.ImportFile = file;
                // Both contents pass the setter and fail only when GetImportFileInfo analyses the
                // rows.
                Assert.Throws<InvalidRangeRowException>(() => import.GetImportFileInfo());
            }
        }

        [Fact]
        public void TwoDimensionalImportMakesOnePlotPerCellWithTheBottomLineAsRangeOne()
        {
            string folder = NewSystem();
            var import = new Import
                {
                    Type = Import.ImportType.TwoDimensional,
                    ImportFile = DataFile("TwoDimensional.txt"),
                    MapDatabaseFilePath = Path.Combine(folder, "Grid")
                };
            import.GetImportFileInfo();
            // Range and Row are added ahead of one header per value found in a cell, so two values
            // per cell give Id 1 and Id 2.
            Assert.Equal(new[] { "Range", "Row", "Id 1", "Id 2" }, import.Headers);
            // The grid has 2 lines and 3 cells per line, which gives 2 ranges deep and 3 rows
            // wide.
            Assert.Equal((2, 3), (import.MapInfo.MapSize.RangesDeep, import.MapInfo.MapSize.RowsWide));

            import.ImportTwoDimensionalMap();

            MapDatabase map = FrsDatabase.Instance.Map;
            map.Connect(import.MapDatabaseFilePath);
            try
            {
                // The first two identifiers are Range and Row, so skipping them leaves the
                // per-cell value identifiers, all typed String.
                List<Identifier> ids = map.GetIdentifersAsList(false).Skip(2).ToList();
                Assert.Equal(new[] { "Id 1", "Id 2" }, ids.Select(i => i.Name));
                Assert.All(ids, i => Assert.Equal(Identifier.IdentifierType.String, i.Type));
                Plot bottomLeft = map.ReadPlotRecord(1, 1);
                Plot topMiddle = map.ReadPlotRecord(2, 2);
                Plot topRight = map.ReadPlotRecord(2, 3);
                // The last line of the file becomes range 1, so plot (1,1) holds the first cell of
                // the bottom line, and range 2 holds the top line.
                Assert.Equal(new[] { "d", "4", "b", "2", "c", "3" },
                             new[] { bottomLeft, topMiddle, topRight }.SelectMany(p => ids.Select(i => Text(map, p, i))));
            }
            finally
            {
                map.Disconnect();
            }

            // A cell with fewer values than the first leaves the others empty.
            File.WriteAllText(Path.Combine(folder, "Short.txt"), "a,1 b\nc,3 d,4\n");
            import.ImportFile = Path.Combine(folder, "Short.txt");
            import.MapDatabaseFilePath = Path.Combine(folder, "Short");
            import.GetImportFileInfo();
            import.ImportTwoDimensionalMap();
            map.Connect(import.MapDatabaseFilePath);
            try
            {
                List<Identifier> ids = map.GetIdentifersAsList(false).Skip(2).ToList();
                // In "a,1 b\nc,3 d,4" spaces separate cells and commas separate values. The top
                // line becomes range 2, so plot (2,2) is the cell "b": Id 1 reads "b" and Id 2
                // reads an empty string.
                Assert.Equal(new[] { "b", "" }, ids.Select(i => Text(map, map.ReadPlotRecord(2, 2), i)));
            }
            finally
            {
                map.Disconnect();
            }
        }
    }
}
