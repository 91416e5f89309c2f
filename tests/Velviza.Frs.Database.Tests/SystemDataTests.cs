/*
 * Tests SystemData, the process-wide settings object kept in an XML file. Save writes the values
 * set on SystemData.Instance, and after DisposeInstance the next Instance reads them back from
 * FilePath. The constructor saves once and keeps the file's bytes; Dispose writes them back and
 * drops the instance, so the next test reloads from the restored file. Joining the Singletons
 * collection keeps these tests from running alongside other tests that use the shared instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    // Each test puts the settings file back as the other tests left it.
    [Collection(TestEnvironment.Singletons)]
    public class SystemDataTests : IDisposable
    {
        private readonly string _path;
        private readonly byte[] _saved;

        public SystemDataTests()
        {
            // Saving first makes sure the file exists before its bytes are read.
            SystemData.Instance.Save();
            _path = SystemData.Instance.FilePath;
            _saved = File.ReadAllBytes(_path);
        }

        public void Dispose()
        {
            File.WriteAllBytes(_path, _saved);
            SystemData.DisposeInstance();
        }

        [Fact]
        public void DefaultsAreWrittenOnFirstUse()
        {
            File.Delete(_path);
            // Dropping the instance after deleting its file makes the next Instance start without
            // a file, so it uses and writes the defaults.
            SystemData.DisposeInstance();

            Assert.Equal("Test", SystemData.Instance.CurrentMapName);
            Assert.Equal(SystemData.DateFormat.MonthDayYear, SystemData.Instance.CurrentDateFormat);
            Assert.True(File.Exists(_path));
        }

        [Fact]
        public void ADirectoryMissingFromTheFileFallsBackToItsDefault()
        {
            File.Delete(_path);
            SystemData.DisposeInstance();
            // This first load writes a file of defaults, which is then edited to leave out
            // MapDirectory.
            string defaultFolder = SystemData.Instance.MapDirectory;
            XDocument saved = XDocument.Load(_path);
            saved.Root.Elements().Where(e => e.Name.LocalName == "MapDirectory").Remove();
            saved.Save(_path);
            // The instance is dropped so the next access reads the edited file.
            SystemData.DisposeInstance();

            Assert.Equal(defaultFolder, SystemData.Instance.MapDirectory);
        }

        [Fact]
        public void SavedValuesComeBackOnLoad()
        {
            var settings = SystemData.Instance;
            settings.CurrentMapName = "North Field";
            settings.CurrentSubPlotTemplateName = "Height";
            settings.CurrentDateFormat = SystemData.DateFormat.DayMonthYear;
            settings.CurrentLanguage = SystemData.Language.German;
            settings.BackupDirectory = TestEnvironment.Root;
            settings.Save();
            // Dropping the instance makes the reads below come from the saved file, not from the
            // object in memory.
            SystemData.DisposeInstance();

            var loaded = SystemData.Instance;
            Assert.Equal("North Field", loaded.CurrentMapName);
            Assert.Equal("Height", loaded.CurrentSubPlotTemplateName);
            Assert.Equal(SystemData.DateFormat.DayMonthYear, loaded.CurrentDateFormat);
            Assert.Equal(SystemData.Language.German, loaded.CurrentLanguage);
            Assert.Equal(TestEnvironment.Root, loaded.BackupDirectory);
        }

        [Theory]
        [InlineData(SystemData.DateFormat.DayMonthYear, "05/03/2024")]
        [InlineData(SystemData.DateFormat.MonthDayYear, "03/05/2024")]
        public void DateIsWrittenInTheChosenFormat(SystemData.DateFormat format, string expected)
        {
            SystemData.Instance.CurrentDateFormat = format;
            // 5 March 2024 is written day first as 05/03/2024 or month first as 03/05/2024, and
            // the time of day is left out.
            Assert.Equal(expected, SystemData.Instance.GetDateTimeString(new DateTime(2024, 3, 5, 14, 30, 0)));
        }

        [Theory]
        [InlineData(SystemData.Language.English, "en-US")]
        [InlineData(SystemData.Language.French, "fr-FR")]
        [InlineData(SystemData.Language.German, "de-DE")]
        [InlineData(SystemData.Language.Italian, "it-IT")]
        [InlineData(SystemData.Language.Spanish, "es-ES")]
        public void LanguageGivesItsCulture(SystemData.Language language, string culture)
        {
            SystemData.Instance.CurrentLanguage = language;
            // Each Language gives one culture name, with the language and region codes joined by a
            // hyphen.
            Assert.Equal(culture, SystemData.Instance.CurrentLanguageCulture.Name);
        }

        [Fact]
        public void NamesAreLimitedToFiftyCharacters()
        {
            var settings = SystemData.Instance;
            string name = new string('m', 50);
            settings.CurrentMapName = name;
            // 50 characters were accepted; 51 are rejected by each of the three name settings.
            name += "x";
            Assert.Throws<SystemDataException>(() => settings.CurrentMapName = name);
            Assert.Throws<SystemDataException>(() => settings.CurrentPlotLevelTemplateName = name);
            Assert.Throws<SystemDataException>(() => settings.CurrentSubPlotTemplateName = name);
        }
    }
}
