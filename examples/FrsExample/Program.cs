/*
 * Runs the library end to end in a fresh output folder. It opens a system database, imports traits
 * from a CSV beside the executable, builds a map database from a field CSV, saves and reads back
 * one plot value, searches plots on a worker thread and exports the traits. The FrsDatabase
 * singleton holds the System and Map connections that each step shares. The log path and backup
 * directory are set before any database work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Velviza.Frs.Database;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.DataImport;
using Velviza.Frs.Database.Search;
using Velviza.FRS.Database;
using Velviza.FRS.Database.Cache;
using Velviza.FRS.Database.Export;

namespace FrsExample
{
    /// <summary>
    /// Uses the FRS database library the way a caller does: imports a trait list and a field map,
    /// enters and reads back a value, searches plots and exports the traits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no argument, each run gets its own folder under the temp path, named with a
            // GUID in "N" form (32 hex digits, no hyphens), so repeated runs never collide.
            string output = args.Length > 0
                ? Path.GetFullPath(args[0])
                : Path.Combine(Path.GetTempPath(), "FrsExample-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(output);
            // Traits.csv and Field.csv are read from the executable's own folder, not from the
            // output folder.
            string input = AppContext.BaseDirectory;
            FrsDatabase frs = FrsDatabase.Instance;
            frs.LogPath = output;
            SystemData.Instance.BackupDirectory = Path.Combine(output, "Backups");

            // The system database must be connected before the trait importer, which writes into
            // frs.System.
            frs.System.Connect(Path.Combine(output, "System.sdf"));
            new TraitImporter(Path.Combine(input, "Traits.csv")).Import(frs.System);
            Console.WriteLine("Master traits: " + string.Join(", ", frs.System.GetMasterTraitRecordsAsList().Select(t => t.Name)));

            var import = new Import
                             {
                                 Type = Import.ImportType.RangeRow,
                                 ImportFile = Path.Combine(input, "Field.csv"),
                                 MapDatabaseFilePath = Path.Combine(output, "Field")
                             };
            import.GetImportFileInfo();
            // GetImportFileInfo must run first, since it fills Headers. Every header except Yield
            // becomes an identifier, and Yield is imported as the one trait.
            var identifiers = import.Headers.Where(h => h != "Yield")
                .Select(h => new Identifier { Name = h, DisplayName = h }).ToList();
            import.ImportRangeRow(new List<Trait> { new Trait { Name = "Yield", Description = "Grain yield" } }, identifiers);
            Console.WriteLine("Imported map: " + import.MapDatabaseFilePath);

            MapDatabase map = frs.Map;
            // Opens the map at the path the range-row import wrote.
            map.Connect(import.MapDatabaseFilePath);
            List<Identifier> mapIdentifiers = map.GetIdentifersAsList(false);
            List<MapTraitTemplateInfo> mapTraits = map.GetAllTraitsAsList(-1);
            Console.WriteLine("Identifiers: " + string.Join(", ", mapIdentifiers.Select(i => i.DisplayName)));
            Console.WriteLine("Traits: " + string.Join(", ", mapTraits.Select(t => t.Name)));

            // Data entry, joined as the data-entry screen joins it.
            var calculator = new PlotPositionCalculator(map.ReadMapRecord(), new SubPlotInfo());
            // The last argument, 10, is passed through to the manager unexplained here.
            var manager = new PlotDataManager(DataControllerFactory.GetTraitDataControllerFromMap(map),
                                              DataControllerFactory.GetIdentiferDataControllerFromMap(map),
                                              DataControllerFactory.GetPlotRecordCreatorFromMap(map), calculator, 10);
            var plot = new PlotPosition(2, 1);
            MapTraitTemplateInfo yield = mapTraits.Single(t => t.Name == "Yield");
            var query = new TraitQuery(plot, null, yield);
            manager.SaveTraitData(query, new TraitSaveData(4.8, yield), mapIdentifiers, mapTraits);
            Console.WriteLine("Plot " + manager.GetPlotPositionString(plot) + " Yield: " + manager.GetTraitText(query));

            // Search plots by an identifier value on a thread, as the search screen does.
            Identifier variety = mapIdentifiers.Single(i => i.Name == "Variety");
            IList<PlotPosition> found = null;
            using (var completed = new ManualResetEvent(false))
            {
                var searcher = new ThreadedSearcher();
                searcher.SearchCompleted += (sender, e) => { found = e.PlotPositions; completed.Set(); };
                searcher.Start(new IdentifierSearch(map.FindPlotsByIdentifier), new SearchParameters(variety.DatabaseId, "beta", typeof(string)));
                completed.WaitOne();
            }
            Console.WriteLine("Plots of variety Beta: " + string.Join(" ", found.Select(p => manager.GetPlotPositionString(p))));

            var exporter = new TraitExporter(frs.System, "ExportedTraits", output);
            exporter.ExportTraits();
            Console.WriteLine("Exported traits: " + exporter.FullOutputPath);

            // Connections close in reverse order of opening: map, then system.
            map.Disconnect();
            frs.System.Disconnect();
            return 0;
        }
    }
}
