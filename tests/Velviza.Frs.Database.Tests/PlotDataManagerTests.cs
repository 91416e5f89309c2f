/*
 * Tests PlotDataManager against a real map database built for each test. Values go in through
 * SaveTraitData and come back through GetTraitText and the identifier and status readers, and each
 * save or removal is appended as a line to FrsBackup.txt in the backup directory. A second manager
 * from NewManager can only answer from stored data, so agreeing answers show that data reached the
 * database and not just one manager's cache. The class joins the Singletons collection because it
 * changes the process-wide FrsDatabase and SystemData instances, and xUnit runs the tests of one
 * collection one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using Velviza.Frs.Database.Data;
using Velviza.FRS.Database;
using Velviza.FRS.Database.Cache;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    [Collection(TestEnvironment.Singletons)]
    public class PlotDataManagerTests : IDisposable
    {
        /// <summary>
        /// The backup directory is a setting on the shared SystemData instance, so its value before
        /// the test is kept here and put back by Dispose.
        /// </summary>
        private readonly string _backupDirectory = SystemData.Instance.BackupDirectory;
        private readonly int _variety;
        private readonly List<Identifier> _identifiers;
        private readonly List<MapTraitTemplateInfo> _traits;

        // Map numbered from 10,5 by rows of 2; plot 1,1 has Variety "Merlot", filler plot 3,1 a non-active sub plot 1,1.
        public PlotDataManagerTests()
        {
            // The checks that expect exactly one or two backup lines rely on this folder starting
            // without a backup file.
            string folder = TestEnvironment.NewFolder();
            FrsDatabase.Instance.System.Connect(Path.Combine(folder, "System.sdf"));
            FrsDatabase.Instance.CreateNewMap(Path.Combine(folder, "Map.sdf"), new Map(new MapSize(3, 4), new PlotPosition(10, 5))
                { Name = "Entry", Type = Map.MapType.RangeRow, RowIncrement = 2 }, true);
            MapDatabase map = FrsDatabase.Instance.Map;
            SystemData.Instance.BackupDirectory = Path.Combine(folder, "Backups");

            _variety = map.AddIdentifierRecord(new Identifier
                { Name = "Variety", DisplayName = "Variety", SortOrder = 3, Type = Identifier.IdentifierType.String });
            int plotId = map.AddPlotRecord(new Plot(new PlotPosition(1, 1), new PlotPosition(10, 5)));
            map.AddIdentifierDataRecord(new IdentifierData { PlotId = plotId, IdentifierId = _variety, StringDataId = map.AddStringData("Merlot") });
            // Ranges step by 1 and rows by 2, so plot 3,1 is displayed at 12,5 and plot 2,3, used
            // below, at 11 and 5 + 2 × 2 = 9.
            int fillerId = map.AddPlotRecord(new Plot(new PlotPosition(3, 1), new PlotPosition(12, 5)) { PlotStatus = Plot.Status.Filler });
            map.AddSubPlotRecord(new SubPlot(new PlotPosition(1, 1))
                { PlotId = fillerId, PlotStatus = Plot.Status.NonActive, DisplayPlotPosition = new PlotPosition(1, 1) });
            _identifiers = map.GetIdentifersAsList(false);

            int templateId = map.AddTemplateRecord(new Template
                { Name = "Harvest", Description = string.Empty, NextSequenceNumber = 1, CurrentNavigationId = map.AddNavigationDataRecord(FrsDatabase.DefaultNavigationData) });
            // Tests index _traits as 0 Int, 1 Double, 2 DateTime and 3 String, and the trait
            // columns of a backup line follow this same order.
            foreach (Trait.TraitType type in new[] { Trait.TraitType.Int, Trait.TraitType.Double, Trait.TraitType.DateTime, Trait.TraitType.String })
            {
                int traitId = map.AddTraitRecord(new Trait { Name = type.ToString(), Description = string.Empty, Type = type, Length = 50, Precision = 2 });
                map.AddTraitTemplateRecord(new TraitTemplates
                    { TemplateId = templateId, TraitId = traitId, RepId = SqlDateTime.Null, SortOrder = (int)type, Visible = true, Editable = true });
            }
            _traits = map.GetAllTraitsInTemplateAsList(templateId);
        }

        public void Dispose()
        {
            SystemData.Instance.BackupDirectory = _backupDirectory;
        }

        /// <summary>
        /// Each call builds its own controllers and cache from the database, so a new manager sees
        /// only stored data. Sub plots are 2 by 2, displayed from 5,1 with rows stepping by 3, and
        /// cacheSize is handed straight to PlotDataManager.
        /// </summary>
        private static PlotDataManager NewManager(int cacheSize = 50)
        {
            MapDatabase map = FrsDatabase.Instance.Map;
            var subPlotInfo = new SubPlotInfo(new MapSize(2, 2), new PlotPosition(5, 1)) { RowIncrement = 3 };
            return new PlotDataManager(DataControllerFactory.GetTraitDataControllerFromMap(map),
                DataControllerFactory.GetIdentiferDataControllerFromMap(map), DataControllerFactory.GetPlotRecordCreatorFromMap(map),
                new PlotPositionCalculator(map.ReadMapRecord(), subPlotInfo), cacheSize);
        }

        private static string[][] BackupLines()
        {
            // Lines are split with the current culture's list separator; the columns are display
            // range, display row, the Variety identifier, then one per trait.
            string separator = SystemData.Instance.CurrentLanguageCulture.TextInfo.ListSeparator;
            return File.ReadAllLines(Path.Combine(SystemData.Instance.BackupDirectory, "FrsBackup.txt")).Select(line => line.Split(separator)).ToArray();
        }

        [Fact]
        public void DataEntryShowsAPlotSavesAndRemovesAValue()
        {
            PlotDataManager manager = NewManager();
            var plot = new PlotPosition(2, 3);
            MapTraitTemplateInfo weight = _traits[1];
            var query = new TraitQuery(plot, PlotPosition.Empty, weight);

            Assert.Equal("11,9", manager.GetPlotPositionString(plot));
            Assert.Equal("Merlot", manager.GetIdentifierText(new IdentifierQuery(new PlotPosition(1, 1), PlotPosition.Empty, _variety, Identifier.IdentifierType.String)));
            // The Double trait has a precision of 2, so 2.456 comes back as 2.46, while the backup
            // line below keeps the value as entered.
            Assert.Equal("2.46", manager.SaveTraitData(query, new TraitSaveData(2.456, weight), _identifiers, _traits));

            Assert.Equal("2.46", NewManager().GetTraitText(query));
            Assert.True(manager.PlotHasData(plot, false));
            Assert.Equal(Plot.Status.Active, manager.GetPlotStatus(plot, PlotPosition.Empty));
            // Plot 2,3 has no Variety, so that column is empty, and the value lands in the second
            // trait column.
            Assert.Equal(new[] { "11", "9", "", "", "2.456", "", "" }, Assert.Single(BackupLines()));

            Assert.True(manager.RemoveTraitData(query, _identifiers, _traits));

            Assert.Equal(string.Empty, NewManager().GetTraitText(query));
            Assert.False(manager.PlotHasData(plot, false));
            // A second removal finds nothing, returns false and appends no backup line, as the
            // count of 2 below shows.
            Assert.False(manager.RemoveTraitData(query, _identifiers, _traits));
            Assert.Equal(new[] { "11", "9", "", "", "deleted", "", "" }, BackupLines().Last());
            Assert.Equal(2, BackupLines().Length);
        }

        [Fact]
        public void RepetitiveTraitKeepsAValueForEachDate()
        {
            MapDatabase map = FrsDatabase.Instance.Map;
            // The repetitive trait joins the template twice, once for each date in RepId, giving
            // two entries with the same TraitId.
            int traitId = map.AddTraitRecord(new Trait { Name = "Count", Description = string.Empty, Type = Trait.TraitType.Int, Repetitive = true });
            foreach (DateTime day in new[] { new DateTime(2026, 5, 31), new DateTime(2026, 6, 30) })
                map.AddTraitTemplateRecord(new TraitTemplates
                    { TemplateId = _traits[0].TemplateId, TraitId = traitId, RepId = day, SortOrder = 9, Visible = true, Editable = true });
            List<MapTraitTemplateInfo> traits = map.GetAllTraitsInTemplateAsList(_traits[0].TemplateId);
            TraitQuery[] queries = traits.Where(t => t.TraitId == traitId).Select(t => new TraitQuery(new PlotPosition(1, 1), PlotPosition.Empty, t)).ToArray();
            PlotDataManager manager = NewManager();

            manager.SaveTraitData(queries[0], new TraitSaveData(40, queries[0].Trait), _identifiers, traits);
            manager.SaveTraitData(queries[1], new TraitSaveData(55, queries[1].Trait), _identifiers, traits);

            // Each date keeps its own value, so the second save does not overwrite the first, in
            // this manager or in a new one.
            Assert.Equal(new[] { "40", "55" }, queries.Select(manager.GetTraitText));
            Assert.Equal(new[] { "40", "55" }, queries.Select(NewManager().GetTraitText));
        }

        [Fact]
        public void SaveTraitDataCreatesPlotsThatWereReadBeforeTheyExisted()
        {
            var plot = new TraitQuery(new PlotPosition(2, 3), PlotPosition.Empty, _traits[0]);
            // Plot 2,3 has no record yet; it is read first and then saved, with a cache size of 1,
            // and the save must still create it.
            PlotDataManager manager = NewManager(1);
            Assert.Equal(string.Empty, manager.GetTraitText(plot));
            Assert.Equal("7", manager.SaveTraitData(plot, new TraitSaveData(7, _traits[0]), _identifiers, _traits));

            var subPlot = new TraitQuery(new PlotPosition(2, 4), new PlotPosition(1, 2), _traits[0]);
            manager = NewManager(2);
            // The parent plot 2,4 is read, then its sub plot 1,2, before either exists, this time
            // with a cache size of 2.
            manager.GetTraitText(new TraitQuery(new PlotPosition(2, 4), PlotPosition.Empty, _traits[0]));
            Assert.Equal(string.Empty, manager.GetTraitText(subPlot));
            Assert.Equal("8", manager.SaveTraitData(subPlot, new TraitSaveData(8, _traits[0]), _identifiers, _traits));

            Assert.True(manager.PlotHasData(new PlotPosition(2, 4), true));
            Assert.Equal("7", NewManager().GetTraitText(plot));
            Assert.Equal("8", NewManager().GetTraitText(subPlot));
        }

        /// <summary>
        /// Each row holds the trait index, a first value, the value that overwrites it, the text
        /// returned on save and read, and the text in the backup file.
        /// </summary>
        public static IEnumerable<object[]> TraitValues()
        {
            yield return new object[] { 0, 7, 42, "42", "42" };
            // The Double is shown with a thousands separator and two decimals but logged as
            // 1234.5; for the DateTime the time of day appears in neither.
            yield return new object[] { 1, 7.0, 1234.5, "1,234.50", "1234.5" };
            yield return new object[] { 2, new DateTime(2000, 1, 1), new DateTime(2021, 7, 4, 15, 30, 0), "07/04/2021", "07/04/2021" };
            yield return new object[] { 3, "Weak", "Good vigour", "Good vigour", "Good vigour" };
        }

        [Theory]
        [MemberData(nameof(TraitValues))]
        public void SaveTraitDataStoresEachTraitTypeOverAnEarlierValue(int trait, object earlier, object value, string shown, string logged)
        {
            var query = new TraitQuery(new PlotPosition(1, 1), PlotPosition.Empty, _traits[trait]);
            PlotDataManager manager = NewManager();
            // The cast to dynamic makes the TraitSaveData constructor be chosen at run time from
            // the value's actual type.
            manager.SaveTraitData(query, new TraitSaveData((dynamic)earlier, _traits[trait]), _identifiers, _traits);

            Assert.Equal(shown, manager.SaveTraitData(query, new TraitSaveData((dynamic)value, _traits[trait]), _identifiers, _traits));

            Assert.Equal(shown, NewManager().GetTraitText(query));
            string[] line = BackupLines()[1];
            Assert.Equal(new[] { "10", "5", "Merlot", logged }, line.Take(3).Concat(new[] { line[3 + trait] }));
        }

        [Theory]
        [InlineData(Identifier.IdentifierType.Range, false, "11")]
        [InlineData(Identifier.IdentifierType.Row, false, "9")]
        [InlineData(Identifier.IdentifierType.SubRange, false, "6")]
        [InlineData(Identifier.IdentifierType.SubRow, false, "4")]
        [InlineData(Identifier.IdentifierType.StdPlotId, false, "6")]
        [InlineData(Identifier.IdentifierType.String, true, "Merlot")]
        [InlineData(Identifier.IdentifierType.String, false, "")]
        public void GetIdentifierTextCalculatesPositionsAndReadsStoredIdentifiers(Identifier.IdentifierType type, bool storedPlot, string expected)
        {
            PlotPosition plot = storedPlot ? new PlotPosition(1, 1) : new PlotPosition(2, 3);
            PlotPosition subPlot = storedPlot ? PlotPosition.Empty : new PlotPosition(2, 2);
            // Plot 2,3 has no stored Variety, so String gives empty text; its sub plot 2,2 is
            // displayed at 5 + 1 = 6 and 1 + 1 × 3 = 4.
            int identifierId = type == Identifier.IdentifierType.String ? _variety : 1;

            Assert.Equal(expected, NewManager().GetIdentifierText(new IdentifierQuery(plot, subPlot, identifierId, type)));
        }

        [Theory]
        [InlineData(3, 1, 0, 0, Plot.Status.Filler)]
        [InlineData(3, 1, 1, 1, Plot.Status.NonActive)]
        [InlineData(3, 1, 2, 2, Plot.Status.Active)]
        [InlineData(2, 3, 0, 0, Plot.Status.Active)]
        public void GetPlotStatusReadsThePlotOrSubPlotAndCallsMissingOnesActive(int range, int row, int subRange, int subRow, Plot.Status expected)
        {
            // Plot 3,1 is the filler with the non-active sub plot 1,1; sub plot 2,2 and plot 2,3
            // have no record and read as Active.
            PlotPosition subPlot = subRange == 0 ? PlotPosition.Empty : new PlotPosition(subRange, subRow);

            Assert.Equal(expected, NewManager().GetPlotStatus(new PlotPosition(range, row), subPlot));
        }

        [Fact]
        public void PlotHasDataTellsPlotDataFromSubPlotData()
        {
            PlotDataManager manager = NewManager();
            var plot = new PlotPosition(2, 3);
            var query = new TraitQuery(plot, new PlotPosition(1, 2), _traits[0]);
            // The second argument chooses whether data on sub plots counts.
            Assert.False(manager.PlotHasData(plot, true));

            Assert.Equal("5", manager.SaveTraitData(query, new TraitSaveData(5, _traits[0]), _identifiers, _traits));

            Assert.True(manager.PlotHasData(plot, true));
            // Data on sub plot 1,2 counts only when sub plots are included, and the plot's own
            // trait text stays empty.
            Assert.False(manager.PlotHasData(plot, false));
            Assert.True(NewManager().PlotHasData(plot, true));
            Assert.False(NewManager().PlotHasData(plot, false));
            Assert.Equal(string.Empty, NewManager().GetTraitText(new TraitQuery(plot, PlotPosition.Empty, _traits[0])));

            Assert.True(manager.RemoveTraitData(query, _identifiers, _traits));
            // Removing the only sub plot value leaves the plot without data of either kind.
            Assert.False(manager.PlotHasData(plot, true));
        }
    }
}
