/*
 * Writes the master trait list from SystemDatabase to a new CSV file, one row per trait, under a
 * creation stamp and a column header. The output directory, file name and culture are properties
 * that ExportTraits validates before writing. The culture's list separator delimits fields, and
 * text fields are quoted when they contain it. The target file must not already exist, and I/O and
 * access failures are logged and rethrown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Velviza.Frs.Database;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;
using Velviza.FRS.Logger;

namespace Velviza.FRS.Database.Export
{
    public class TraitExporter
    {
        private const string OutputFileExtension = ".csv";
        private readonly SystemDatabase _systemDatabase;

        public TraitExporter(SystemDatabase systemDatabase, string outputFileName, string outputFileDirectory)
        {
            _systemDatabase = systemDatabase;
            OutputFileName = outputFileName;
            OutputFileDirectory = outputFileDirectory;
            // Without an explicit culture, the separator follows the current UI culture, for
            // example a comma under en-US.
            OutputCultureInfo = CultureInfo.CurrentUICulture;
        }
        public TraitExporter(SystemDatabase systemDatabase, string outputFileName, string outputFileDirectory, CultureInfo outputCultureInfo)
        {
            _systemDatabase = systemDatabase;
            OutputFileName = outputFileName;
            OutputFileDirectory = outputFileDirectory;
            OutputCultureInfo = outputCultureInfo;
        }

        /// <summary>
        /// Nine headers, in the same order as the fields each row appends.
        /// </summary>
        private readonly string[] _columnHeaders = new []
            {
                "Name",
                "Description",
                "Type",
                "Length",
                "Precision",
                "Repetitive",
                "DataSource",
                "DefaultValue",
                "SystemTrait"
            };

        /// <summary>
        /// The name is given without extension, so directory exports and name traits combine to
        /// exports/traits.csv using the platform's path separator.
        /// </summary>
        public string FullOutputPath { get { return Path.Combine(OutputFileDirectory, OutputFileName + OutputFileExtension); }}
        public string OutputFileName { get; set; }

        public string OutputFileDirectory { get; set; }

        public CultureInfo OutputCultureInfo { get; set; }

        public void ExportTraits()
        {
            // Settings are checked in the order culture, directory, name, before anything touches
            // the disk.
            if (OutputCultureInfo == null)
                throw new InvalidOperationException("The output culture info cannot be null or empty.");

            if (string.IsNullOrEmpty(OutputFileDirectory))
                throw new InvalidOperationException(ResourceFetcher.GetResourceString("ExportDirectoryCanNotBeEmpty"));

            if (string.IsNullOrEmpty(OutputFileName))
                throw new InvalidOperationException("The output file name cannot be null or empty.");

            // A missing directory is created, but an existing file is never overwritten;
            // FileExistsException is thrown instead.
            if(!Directory.Exists(OutputFileDirectory))
                Directory.CreateDirectory(OutputFileDirectory);

            if (File.Exists(FullOutputPath))
                throw new FileExistsException(ResourceFetcher.GetResourceString("FileExists"));

            try
            {
                using (var outputFile = new StreamWriter(FullOutputPath))
                {
                    var masterTraitList = _systemDatabase.GetMasterTraitRecordsAsList();

                    //Write File header
                    outputFile.WriteLine("FILECREATED: " + DateTime.Now);

                    // The field delimiter, for example ',' under en-US and ';' under many European
                    // cultures.
                    var listSeparator = OutputCultureInfo.TextInfo.ListSeparator;

                    //Write column header
                    var headerRow = new StringBuilder(50);
                    foreach (string columnHeader in _columnHeaders)
                        headerRow.Append(columnHeader + listSeparator);

                    // Each header is followed by the separator, so the trailing one is trimmed;
                    // only the separator's first character is trimmed, and from both ends.
                    outputFile.WriteLine(headerRow.ToString().Trim(listSeparator[0]));

                    //Write data for each row
                    foreach (var trait in masterTraitList)
                    {
                        var traitRow = new StringBuilder(100);
                        traitRow.Append(GetCsvField(trait.Name, listSeparator) + listSeparator);
                        traitRow.Append(GetCsvField(trait.Description, listSeparator) + listSeparator);
                        // Type is written as a fixed code (RATING, NUMBER, TEXT or DATE) rather
                        // than the localized label from TypeAsText, and an unrecognized value
                        // gives an empty field.
                        traitRow.Append(GetTraitTypeText(trait.Type) + listSeparator);
                        traitRow.Append(trait.Length + listSeparator);
                        traitRow.Append(trait.Precision + listSeparator);
                        // Length and Precision are written as plain numbers and the two booleans
                        // as True or False, none of them quoted; the last field gets no trailing
                        // separator.
                        traitRow.Append(trait.Repetitive + listSeparator);
                        // DataSource passes through GetCsvField, which writes the enum name, such
                        // as Keyboard.
                        traitRow.Append(GetCsvField(trait.DataSource, listSeparator) + listSeparator);
                        traitRow.Append(GetCsvField(trait.DefaultValue, listSeparator) + listSeparator);
                        traitRow.Append(trait.SystemTrait);

                        outputFile.WriteLine(traitRow.ToString());
                    }
                }
            }
            catch (IOException ex)
            {
                // The exception is logged and rethrown with throw; so the caller still sees the
                // original exception and stack, while other exception types pass through unlogged.
                WriteExportErrorMessageToLog(ex);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                WriteExportErrorMessageToLog(ex);
                throw;
            }
        }

        private static string GetTraitTypeText(Trait.TraitType type)
        {
            switch (type)
            {
                case Trait.TraitType.Int:
                    return "RATING";

                case Trait.TraitType.Double:
                    return "NUMBER";

                case Trait.TraitType.String:
                    return "TEXT";

                case Trait.TraitType.DateTime:
                    return "DATE";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Quotes a field that holds the list separator, a quote or a line break, doubling its quotes.
        /// </summary>
        private static string GetCsvField(object value, string listSeparator)
        {
            var field = Convert.ToString(value);
            // Convert.ToString turns null into an empty field. With ',' as separator, a,b becomes
            // "a,b", and say "hi" becomes "say ""hi""" in quotes.
            if (!field.Contains(listSeparator) && field.IndexOfAny(new[] { '"', '\r', '\n' }) < 0)
                return field;

            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }

        private void WriteExportErrorMessageToLog(Exception ex)
        {
            // Writes two log entries: the target path, then the exception type, message and stack
            // trace.
            ErrorLogger.WriteErrorToLog("Unable to create export traits file: " + FullOutputPath);
            ErrorLogger.WriteErrorToLog(ex.GetType().ToString(), ex.Message, ex.StackTrace);
        }
    }
}
