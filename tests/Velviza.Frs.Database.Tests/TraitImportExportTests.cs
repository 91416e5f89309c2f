/*
 * Checks trait import and export against the process-wide system database. It covers Import with
 * the master-traits type, TraitImporter with both the headed format and an older headerless one,
 * and TraitExporter output read back by TraitImporter. Each test gets a fresh folder from
 * ImportTests.NewSystem, seeds records through SystemDb, then compares the list rendered by
 * MasterTraits. The class joins the Singletons collection because FrsDatabase.Instance is shared.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.DataImport;
using Velviza.Frs.Database.Exceptions;
using Velviza.FRS.Database.Export;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    [Collection(TestEnvironment.Singletons)]
    public class TraitImportExportTests
    {
        private const string Header30 = "FILECREATED: 01/02/2024\nName,Description,Type,Length,Precision,Repetitive,DataSource,DefaultValue,SystemTrait\n";

        /// <summary>
        /// Expected MasterTraits rows after importing Traits30.csv, in file order.
        /// </summary>
        private static readonly string[] Traits30 =
            {
                "Height|Plant height|Double|5|1|False|Keyboard|12.5|False",
                "Notes|Free text|String|20|0|True|Gps|none|True"
            };

        /// <summary>
        /// Expected rows for Traits21.csv; the DateTime trait has an empty default.
        /// </summary>
        private static readonly string[] Traits21 =
            {
                "Weight|Grain weight|Double|4|1|True|HmWeight|2.5|False",
                "Score|Disease score|Int|2|1|False|Keyboard|3|False",
                "Seen|Date seen|DateTime|8|0|False|Keyboard||False"
            };

        private static SystemDatabase SystemDb
        {
            get { return FrsDatabase.Instance.System; }
        }

        /// <summary>
        /// Joins each trait's fields with pipes in header order, so one sequence comparison checks
        /// both trait order and every field.
        /// </summary>
        private static IEnumerable<string> MasterTraits()
        {
            return SystemDb.GetMasterTraitRecordsAsList().Select(t => string.Join("|", t.Name, t.Description, t.Type, t.Length,
                t.Precision, t.Repetitive, t.DataSource, t.DefaultValue, t.SystemTrait));
        }

        [Fact]
        public void ImportMasterTraitsReplacesTheSystemTraitsWithTheFilesOnes()
        {
            string folder = ImportTests.NewSystem();
            // Old is seeded so the assertion shows that import replaces existing traits rather
            // than adding to them.
            SystemDb.AddTraitRecord(new Trait { Name = "Old", Description = "" });
            var import = new Import { Type = Import.ImportType.MasterTraits, ImportFile = ImportTests.DataFile("Traits30.csv") };
            import.GetImportFileInfo();
            import.ImportMasterTraits();
            Assert.Equal(Traits30, MasterTraits());

            // A file with a bad line leaves the traits as they were.
            string bad = Path.Combine(folder, "Bad.csv");
            // The length field holds five, which is not a number.
            File.WriteAllText(bad, Header30 + "A,a,TEXT,five,0,False,Keyboard,x,False\n");
            import.ImportFile = bad;
            import.GetImportFileInfo();
            Assert.Throws<FormatException>(() => import.ImportMasterTraits());
            // The failed import leaves the earlier traits unchanged, so no part of the bad file is
            // applied.
            Assert.Equal(Traits30, MasterTraits());

            import.ImportFile = ImportTests.DataFile("Traits21.csv");
            // Import with the master-traits type rejects Traits21.csv while reading file info,
            // whereas TraitImporter below accepts it.
            Assert.Throws<BadFileTypeException>(() => import.GetImportFileInfo());
        }

        [Theory]
        [InlineData("Traits30.csv")]
        [InlineData("Traits21.csv")]
        public void TraitImporterReplacesMasterTraitsAndTemplates(string file)
        {
            string folder = ImportTests.NewSystem();
            SystemDb.AddTraitRecord(new Trait { Name = "Old", Description = "" });
            // An Old template is written with raw SQL into the folder's System.sdf so the import
            // can be seen to clear master templates as well as traits.
            using (var connection = new SqlCeConnection("Data Source = " + Path.Combine(folder, "System.sdf")))
            {
                connection.Open();
                SqlCeCommand command = connection.CreateCommand();
                command.CommandText = "INSERT INTO MasterTemplates (Name, Description) VALUES ('Old', '')";
                command.ExecuteNonQuery();
            }

            new TraitImporter(ImportTests.DataFile(file)).Import(SystemDb);

            Assert.Equal(file == "Traits30.csv" ? Traits30 : Traits21, MasterTraits());
            Assert.Empty(SystemDb.GetMasterTemplateRecordsAsList());
        }

        [Theory]
        [InlineData(Header30 + "A,a,TEXT,5,0,False,Keyboard,x,False\nB,b,TEXT,5,0,False,Keyboard,x\n",
                    "Error on line 4: There are not enough fields.")]
        [InlineData(Header30 + "A,a,TEXT,5,0,False,Keyboard,x,False\nA,b,TEXT,5,0,False,Keyboard,x,False\n",
                    "Error on line 4: A trait with the specified name already exists.")]
        [InlineData(Header30 + "A,a,NUMBER,5,1,False,Keyboard,1.25,False\n",
                    "Error on line 3: The default value precision length is longer than the specified trait precision length value.")]
        [InlineData(Header30 + "A,a,TEXT,5,0,False,Keyboard,x,Maybe\n", "Error on line 3: The system trait field value is invalid.")]
        [InlineData("A,a,TEXT,5,,Keyboard,no\nB,b,COLOUR,5,,Keyboard,no\n", "Error on line 2: The type field value is invalid.")]
        [InlineData("A,a,TEXT,2,xyz,Keyboard,no\n",
                    "Error on line 1: The default value length is longer than the specified trait length value.")]
        [InlineData("Name,Description\n", "The selected input file is not an importable trait list.")]
        public void TraitImporterNamesTheBadLineOrRejectsTheFile(string content, string message)
        {
            string file = Path.Combine(ImportTests.NewSystem(), "Traits.csv");
            File.WriteAllText(file, content);
            SystemDb.AddTraitRecord(new Trait { Name = "Old", Description = "" });
            Exception ex = Record.Exception(() => new TraitImporter(file).Import(SystemDb));
            // Messages starting with Error come from TraitImportException; a file that is not a
            // trait list raises BadFileTypeException.
            Assert.IsType(message.StartsWith("Error") ? typeof(TraitImportException) : typeof(BadFileTypeException), ex);
            Assert.Equal(message, ex.Message);
            // Whatever the failure, only the seeded Old trait remains.
            Assert.Equal("Old", Assert.Single(SystemDb.GetMasterTraitRecordsAsList()).Name);
        }

        /// <summary>
        /// Under de-DE the fields are split by semicolons and 2,5 reads as a decimal; a blank line
        /// between the two traits must be skipped.
        /// </summary>
        [Theory]
        [InlineData("FILECREATED: 01.02.2024\nName;Description\nA;a;NUMBER;5;1;False;Keyboard;2,5;False\n\nB;b;TEXT;5;0;False;Keyboard;x;False\n")]
        [InlineData("A;a;NUMBER;5;2,5;Keyboard;no\n\nB;b;TEXT;5;x;Keyboard;no\n")]
        public void TraitImporterReadsPastBlankLinesAndNumbersInItsCulture(string content)
        {
            string file = Path.Combine(ImportTests.NewSystem(), "Traits.csv");
            File.WriteAllText(file, content);

            new TraitImporter(file, new CultureInfo("de-DE")).Import(SystemDb);

            List<Trait> traits = SystemDb.GetMasterTraitRecordsAsList();
            Assert.Equal(new[] { "A", "B" }, traits.Select(t => t.Name));
            // The default 2,5 is stored as the number 2.5.
            Assert.Equal(2.5, Convert.ToDouble(traits[0].DefaultValue));
        }

        [Fact]
        public void ExportedTraitsReadBackToTheSameTraits()
        {
            string folder = ImportTests.NewSystem();
            new TraitImporter(ImportTests.DataFile("Traits21.csv")).Import(SystemDb);
            SystemDb.AddTraitRecord(new Trait { Name = "Notes", Description = "Free text", Type = Trait.TraitType.String, Length = 20,
                                              Repetitive = true, DataSource = Trait.TraitDataSource.Gps, DefaultValue = "none", SystemTrait = true });
            List<string> before = MasterTraits().ToList();

            // FullOutputPath is built from the name Traits and the Export folder.
            var exporter = new TraitExporter(SystemDb, "Traits", Path.Combine(folder, "Export"));
            exporter.ExportTraits();
            string[] lines = File.ReadAllLines(exporter.FullOutputPath);
            Assert.StartsWith("FILECREATED", lines[0]);
            Assert.Equal("Name,Description,Type,Length,Precision,Repetitive,DataSource,DefaultValue,SystemTrait", lines[1]);
            // Two header lines plus one line per master trait.
            Assert.Equal(before.Count + 2, lines.Length);

            new TraitImporter(exporter.FullOutputPath).Import(SystemDb);
            // Reimporting replaces the traits with the file's ones, which must equal the list
            // taken before export.
            Assert.Equal(before, MasterTraits());
        }

        [Fact]
        public void ExportQuotesFieldsThatHoldTheSeparatorOrAQuote()
        {
            // The exporter is made before the trait is added, yet the export contains it.
            var exporter = new TraitExporter(SystemDb, "Traits", ImportTests.NewSystem());
            SystemDb.AddTraitRecord(new Trait { Name = "Notes", Description = "Tall, \"green\"", Type = Trait.TraitType.String, Length = 5, DefaultValue = "a,b" });

            exporter.ExportTraits();

            // Fields holding a comma or quote are wrapped in quotes with inner quotes doubled.
            // Unset precision, data source and system flag export as 0, Keyboard and False, and
            // the String type as TEXT.
            Assert.Equal("Notes,\"Tall, \"\"green\"\"\",TEXT,5,0,False,Keyboard,\"a,b\",False", File.ReadAllLines(exporter.FullOutputPath)[2]);
        }

        [Fact]
        public void ExportRefusesAnExistingFileAndAnEmptyFolder()
        {
            var exporter = new TraitExporter(SystemDb, "Traits", ImportTests.NewSystem());
            File.WriteAllText(exporter.FullOutputPath, "kept");
            // An existing output file makes export throw and keeps its content.
            Assert.Throws<FileExistsException>(() => exporter.ExportTraits());
            Assert.Equal("kept", File.ReadAllText(exporter.FullOutputPath));

            exporter.OutputFileDirectory = "";
            // An empty output folder is refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => exporter.ExportTraits());
        }
    }
}
