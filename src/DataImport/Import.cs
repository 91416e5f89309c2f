/*
 * Loads a plot-data file into a new map database through the shared FrsDatabase instance, or
 * replaces the master trait list from a file. A caller sets Type first, because the ImportFile
 * setter checks the extension against it, then sets ImportFile and MapDatabaseFilePath and calls
 * GetImportFileInfo. That call reads the file into _lines and _header, infers a type, length and
 * precision for each column into TraitList, and builds MapInfo. Range-row files go on to
 * ImportRangeRow, after any change of SelectedRange or SelectedRow and a RecalculateMapInfo;
 * two-dimensional files go to ImportTwoDimensionalMap and master-trait files to
 * ImportMasterTraits. The map imports create plot, identifier and trait records and then one data
 * record per non-empty value, and disconnect the map in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using Velviza.Frs.Database.Exceptions;
using Velviza.FRS.Database.Data;
using Velviza.FRS.Logger;
using System;
using System.Data.SqlTypes;
using System.Globalization;
using Velviza.Frs.Database.Data;
using System.IO;
using System.Text.RegularExpressions;
using Trait = Velviza.Frs.Database.Data.Trait;
using Identifier = Velviza.Frs.Database.Data.Identifier;

namespace Velviza.Frs.Database.DataImport
{
    public class Import
    {
        /// <summary>
        /// Picks the file layout, which decides the extension ImportFile accepts and the branch
        /// GetImportFileInfo takes.
        /// </summary>
        public enum ImportType
        {
            RangeRow,
            TwoDimensional,
            MasterTraits
        }

        // ReSharper disable InconsistentNaming
        private const int RangeDatabaseID = 1;
        private const int RowDatabaseID = 2;
        private const string DatabaseFileExtension = ".sdf";
        private const string RangeRowFileExtension = ".csv";
        private const string TwoDFileExtension = ".txt";

        #region Private Variables
        /// <summary>
        /// Column names from the first line of a range-row file, or the generated Range, Row, "Id
        /// n" names for a two-dimensional file; it stays null for master-trait files.
        /// </summary>
        private List<string> _header;
        private string _importFile;
        /// <summary>
        /// The file's lines after carriage returns and trailing newlines are removed; for
        /// two-dimensional files they are stored in reverse order.
        /// </summary>
        private List<string> _lines;
        /// <summary>
        /// Shared database instance, so the map it creates and disconnects is the one other code
        /// sees through FrsDatabase.Instance.
        /// </summary>
        private readonly FrsDatabase _mapDatabase;
        private string _mapDatabaseFilePath;
        /// <summary>
        /// Positions in _header of the columns holding range and row numbers; both are 0 until the
        /// selection setters run.
        /// </summary>
        private int _rangeIndex;
        private int _rowIndex;

        #endregion

        //Constructor
        public Import()
        {
            // Fields are split on every character of this separator, and the culture's list
            // separator is not a comma in every culture, so callers importing comma files may need
            // to set it.
            Separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            _mapDatabase = FrsDatabase.Instance;
            Type = ImportType.RangeRow;
        }

        #region Properties
        public List<string> Headers
        {
            get { return _header; }
        }

        public string ImportFile
        {
            get { return _importFile; }
            // Type must be set before this setter runs, since the extension check reads it; the
            // check uses EndsWith and is case-sensitive.
            set
            {
                if (!value.EndsWith(RangeRowFileExtension) && (ImportType.RangeRow == Type 
                    || ImportType.MasterTraits == Type))
                {
                    throw new BadFileTypeException("File type not of type CSV");
                }

                if (!value.EndsWith(TwoDFileExtension) && ImportType.TwoDimensional == Type)
                    throw new BadFileTypeException("File Type not of type TXT");

                // The path is stored before the existence check, so a missing file leaves
                // ImportFile set to the missing path when the exception is thrown.
                _importFile = value;
                if (!File.Exists(_importFile))
                    throw new FileNotFoundException(string.Format("FromFile {0}, not found", _importFile));
            } 
        }

        /// <summary>
        /// Int-typed entries of TraitList in TraitList order, which is header order; these are the
        /// only columns that can serve as range or row.
        /// </summary>
        public List<Trait> IntTraitList
        {
            get
            {
                return TraitList != null ? TraitList.FindAll(t => t.Type == Trait.TraitType.Int) : null;
            }
        }

        /// <summary>
        /// Size, start position, increments and name of the map; CreateNewMap receives it and
        /// CalculatePhysicalLocation reads it.
        /// </summary>
        public Map MapInfo { get; set; }

        public string SelectedRange
        {
            get { return _header[_rangeIndex]; }
            // A name that is not an Int column falls back to the first Int column, or the second
            // one if the first is already the row. Example: headers Entry,R,C all Int with
            // _rowIndex 0: "Range" is not found, IntTraitList[0] is Entry, which equals
            // _header[0], so range becomes R at index 1. It needs TraitList filled and at least
            // two Int columns.
            set
            {
                var index = IntTraitList.FindIndex(t => t.Name == value);
                if (index >= 0)
                {
                    _rangeIndex = _header.IndexOf(value);
                }
                else if (IntTraitList[0].Name.Equals(_header[_rowIndex]))
                {
                    _rangeIndex = _header.IndexOf(IntTraitList[1].Name);
                }
                else _rangeIndex = _header.IndexOf(IntTraitList[0].Name);
            }
        }

        public string SelectedRow
        {
            get { return _header[_rowIndex]; }
            // Mirror of the SelectedRange setter: the fallback avoids the column already chosen as
            // range. Continuing the example, "Row" is not found and Entry differs from R, so row
            // becomes Entry at index 0.
            set
            {
                var index = IntTraitList.FindIndex(t => t.Name == value);
                if (index >= 0)
                {
                    _rowIndex = _header.IndexOf(value);
                }
                else if (IntTraitList[0].Name.Equals(_header[_rangeIndex]))
                {
                    _rowIndex = _header.IndexOf(IntTraitList[1].Name);
                }
                else _rowIndex = _header.IndexOf(IntTraitList[0].Name);
            }
        }

        public string Separator { get; set; }

        public ImportType Type { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run after ImportFile is set and before any import method, since it fills _lines,
        /// _header, TraitList and MapInfo.
        /// </summary>
        public void GetImportFileInfo()
        {
            switch (Type)
            {
                case ImportType.RangeRow:
                    // For range-row files the traits must be inferred before the selection
                    // setters, which search IntTraitList, and the selection must come before
                    // CreateMapInfoFromFile, which parses the chosen columns.
                    GetImportTraitInfo();
                    // The range is assigned before the row because each setter's fallback reads
                    // the other index.
                    SelectedRange = "Range";
                    SelectedRow = "Row";
                    CreateMapInfoFromFile();
                    break;
                case ImportType.TwoDimensional:
                    // The 2D reader builds the header and traits itself, putting Range and Row at
                    // positions 0 and 1, so both selections find their names directly.
                    CreateMapInfoFrom2DFile();
                    SelectedRange = "Range";
                    SelectedRow = "Row";
                    break;
                case ImportType.MasterTraits:
                    SetUpMasterTraitsFileData();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Rebuilds MapInfo from the current column selection and MapDatabaseFilePath; it parses
        /// lines as range-row data, so it fits files loaded as RangeRow.
        /// </summary>
        public void RecalculateMapInfo()
        {
            CreateMapInfoFromFile();
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other word, such as "rating", throws
        /// StringDataException.
        /// </summary>
        public Trait.TraitType GetTraitType(string type)
        {
            switch (type)
            {
                case "RATING":
                    return Trait.TraitType.Int;
                case "NUMBER":
                    return Trait.TraitType.Double;
                case "DATE":
                    return Trait.TraitType.DateTime;
                case "TEXT":
                    return Trait.TraitType.String;
            }
            throw new StringDataException("Not a proper Trait Type");
        }

        /// <summary>
        /// Expects _lines from SetUpMasterTraitsFileData and reads nine columns in order: name,
        /// description, type word, length, precision, repetitive, data source, default value,
        /// system flag.
        /// </summary>
        public void ImportMasterTraits()
        {
            var newTraits = new List<Trait>();
            // Parsing starts at the third line, so the first two lines are never read as traits.
            for (var i = 2; i < _lines.Count; i++)
            {
                var currentLine = _lines[i].Split(Separator.ToCharArray());
                var trait = new Trait
                {
                    Name = currentLine[0],
                    Description = currentLine[1],
                    Type = GetTraitType(currentLine[2]),
                    Length = Int16.Parse(currentLine[3]),
                    Precision = Int16.Parse(currentLine[4]),
                    Repetitive = bool.Parse(currentLine[5]),
                    DataSource = (Trait.TraitDataSource)Enum.Parse(typeof(Trait.TraitDataSource), currentLine[6], false),
                    DefaultValue = currentLine[7],
                    SystemTrait = bool.Parse(currentLine[8])
                };
                newTraits.Add(trait);
            }

            // Every line is parsed before this point, so a malformed line throws while the
            // existing master traits are still in place; after it, all existing ones are deleted
            // and the new list added.
            var traits = _mapDatabase.System.GetMasterTraitRecordsAsList();
            traits.ForEach(m => _mapDatabase.System.DeleteMasterTraitsRecord(m.TraitId));
            newTraits.ForEach(t => _mapDatabase.System.AddTraitRecord(t));
        }

        /// <summary>
        /// Either list may be null; SetTraitsAndIdentifiers then builds identifiers from the
        /// header. Throws if ImportFile or MapDatabaseFilePath was never set.
        /// </summary>
        public void ImportRangeRow(List<Trait> traits, List<Identifier> identifiers)
        {

            if (_importFile == null)
            {
                throw new ArgumentNullException("FromFile", "Form File is not set");
            }
            if (MapDatabaseFilePath == null)
            {
                throw new ArgumentNullException("MapDatabaseFilePath", "MapDatabaseFilePath must be set!");
            }
            try
            {
                // Creates the map database file from MapInfo; everything below writes into this
                // map.
                _mapDatabase.CreateNewMap(MapDatabaseFilePath, MapInfo, false);
                // Must run before SetTraitsAndIdentifiers so that Range and Row entries are
                // removed from the list and not added again as plain identifiers.
                UpdateRangeRowIdentifiers(ref identifiers);
                // Assigns DatabaseId and TraitId values, which the data records below refer to, so
                // it has to come before the line loop.
                SetTraitsAndIdentifiers(ref identifiers, ref traits);

                // Starts at 1 to skip the header line; each line becomes one plot.
                for (var i = 1; i < _lines.Count; i++)
                {
                    var currentLine = _lines[i].Split(Separator.ToCharArray());
                    var plot = CreatePlot(currentLine);
                    var plotId = plot.PlotId;

                    foreach (var identifier in identifiers)
                    {
                        var index = _header.IndexOf(identifier.Name);
                        // The range and row columns are already stored as the plot position, and a
                        // short line has no cell for columns past its end.
                        if (index == _rangeIndex || index == _rowIndex || index > currentLine.Length - 1) continue;
                        var value = currentLine[index];
                        // Empty cells produce no data record at all.
                        if (string.IsNullOrEmpty(value))
                            continue;
                        ImportIdentifierData(identifier, plotId, value);
                    }

                    foreach (var trait in traits)
                    {
                        var index = _header.IndexOf(trait.Name);
                        // Unlike the identifier loop, a trait whose name is not a header column
                        // (index -1) is also skipped.
                        if (index == _rangeIndex || index == _rowIndex || index < 0 || index > currentLine.Length - 1)
                            continue;
                        var value = currentLine[index];
                        if (string.IsNullOrEmpty(value))
                            continue;
                        ImportTraitData(plotId, trait, value);
                    }
                }
            }
            finally
            {
                // Runs on success and on any exception, so the map is never left connected.
                _mapDatabase.Map.Disconnect();
            }
        }

        /// <summary>
        /// For each of Range and Row: if the caller supplied an identifier with that exact name,
        /// its DisplayName is copied onto the fixed database record and the entry is removed from
        /// the list. A missing database record is only logged, and the entry then stays in the
        /// list.
        /// </summary>
        private void UpdateRangeRowIdentifiers(ref List<Identifier> identifiers)
        {
            var identifier = _mapDatabase.Map.ReadIdentifierRecord(RangeDatabaseID);
            if (identifier == null)
            {
                ErrorLogger.WriteErrorToLog("Unable to find Range identifier record in database.");
            }
            else if (identifiers != null && identifiers.Exists(id => id.Name.Equals("Range")))
            {
                var index = identifiers.FindIndex(id => id.Name.Equals("Range"));
                identifier.DisplayName = identifiers[index].DisplayName;
                _mapDatabase.Map.UpdateIdentifier(identifier);
                identifiers.RemoveAt(index);
            }
            identifier = _mapDatabase.Map.ReadIdentifierRecord(RowDatabaseID);
            if (identifier == null)
                ErrorLogger.WriteErrorToLog("Unable to find row identifier record in database.");
            else if (identifiers != null && identifiers.Exists(id => id.Name.Equals("Row")))
            {
                var index = identifiers.FindIndex(id => id.Name.Equals("Row"));
                identifier.DisplayName = identifiers[index].DisplayName;
                _mapDatabase.Map.UpdateIdentifier(identifier);
                identifiers.RemoveAt(index);
            }
        }

        /// <summary>
        /// Expects GetImportFileInfo to have run with Type TwoDimensional, so _lines is reversed
        /// and Headers holds Range, Row and the "Id n" names.
        /// </summary>
        public void ImportTwoDimensionalMap()
        {
            try
            {
                _mapDatabase.CreateNewMap(MapDatabaseFilePath, MapInfo, false);
                var identifierTraits = new List<Identifier>();
                var index = 1;
                // One String identifier is created per "Id n" header, with sort orders starting at
                // 3 as in SetTraitsAndIdentifiers.
                foreach (var header in Headers.Where(header => (header != "Range")
                                                                      &&
                                                                      (header != "Row")))
                {
                    var identifier = new Identifier
                    {
                        DisplayName = header,
                        Name = header,
                        SortOrder = index + 2,
                        Type = Identifier.IdentifierType.String
                    };
                    identifier.DatabaseId = _mapDatabase.Map.AddIdentifierRecord(identifier);
                    identifierTraits.Add(identifier);
                    index++;
                }

                // Each stored line is one range and each space-separated cell one row; because
                // _lines was reversed, the file's last line becomes range 1.
                for (var currentRange = 0; currentRange < _lines.Count; currentRange++)
                {
                    var rangeLine = _lines[currentRange].Split(new[] { ' ' });
                    for (var currentRow = 0; currentRow < rangeLine.Length; currentRow++)
                    {
                        var currentLine = rangeLine[currentRow].Split(Separator.ToCharArray());
                        // Positions count from 1, and physical and display positions are the same,
                        // matching the start 1,1 and increments of 1 in MapInfo.
                        var plotPosition = new PlotPosition(currentRange + 1, currentRow + 1);
                        var plot = new Plot(plotPosition, plotPosition);
                        var plotId = _mapDatabase.Map.AddPlotRecord(plot);
                        // Values inside a cell map to identifiers by position: the first value to
                        // Id 1, the second to Id 2, and so on.
                        for (var currentIdentifier = 0; currentIdentifier < currentLine.Length; currentIdentifier++)
                        {
                            var currentData = currentLine[currentIdentifier];
                            if (currentData == "")
                                continue;

                            // New String to be imported

                            var identifierData = new IdentifierData
                            {
                                PlotId = plotId,
                                StringDataId = _mapDatabase.Map.AddStringData(currentData),
                                IdentifierId = identifierTraits[currentIdentifier].DatabaseId
                            };

                            _mapDatabase.Map.AddIdentifierDataRecord(identifierData);

                        }
                    }
                }
            }
            finally
            {
                _mapDatabase.Map.Disconnect();
            }
        }

        /// <summary>
        /// Builds TraitList for a 2D file: Int traits for Range and Row, then one trait per "Id n"
        /// whose type, length and precision widen over every cell. The widening rules are the same
        /// as in AutoDetermineTraits. rowsWide comes from the first stored line and is used for
        /// every line.
        /// </summary>
        private void AutoDetermine2DTraits(int rangesDeep, int rowsWide)
        {
            TraitList = new List<Trait>();
            var typeDetermine = new TypeDetermine();   
            for (var i=0; i<2; i++)
            {
                var trait = new Trait
                {
                    Name = _header[i],
                    Length = 0,
                    Precision = 0,
                    Type = Trait.TraitType.Int
                };
                TraitList.Add(trait);
            }
            // Two header entries are Range and Row, so only the rest describe values inside a
            // cell.
            var identifierArraySize = _header.Count - 2;
            for (var currentRange = 0; currentRange < rangesDeep; currentRange++)
            {
                var currentRangeLine = _lines[currentRange].Split(new[] { ' ' });
                for (var currentRow = 0; currentRow < rowsWide; currentRow++)
                {
                    var currentLine = currentRangeLine[currentRow].Split(Separator.ToCharArray());
                    for (var i = 0; i < identifierArraySize && i < currentLine.Length; i++)
                    {
                        var currentName = _header[i + 2];
                        var type = typeDetermine.DetermineType(currentLine[i]);
                        // Length and Precision are read from the TypeDetermine right after
                        // DetermineType sets them for this value.
                        var length = (short)typeDetermine.Length;
                        var precision = (short)typeDetermine.Precision;
                        var index = TraitList.FindIndex(t => t.Name == currentName);
                        // An existing trait keeps the largest length and precision seen, and a
                        // type change can only widen it.
                        if (index >= 0)
                        {
                            if (TraitList[index].Length < length)
                            {
                                TraitList[index].Length = length;
                            }
                            if (TraitList[index].Precision < precision)
                            {
                                TraitList[index].Precision = precision;
                            }
                            // Once String, a trait never changes; otherwise a differing type is
                            // merged by the switch below.
                            if (type != TraitList[index].Type && TraitList[index].Type != Trait.TraitType.String)
                            {
                                switch (type)
                                {
                                    case Trait.TraitType.Int:
                                        // Int after Double keeps Double, since both are numeric;
                                        // Int after DateTime becomes String.
                                        if (TraitList[index].Type != Trait.TraitType.Double)
                                        {
                                            TraitList[index].Type = Trait.TraitType.String;
                                        }
                                        break;
                                    case Trait.TraitType.Double:
                                        if (TraitList[index].Type == Trait.TraitType.Int)
                                        {
                                            TraitList[index].Type = Trait.TraitType.Double;
                                        }
                                        else
                                        {
                                            TraitList[index].Type = Trait.TraitType.String;
                                        }
                                        break;
                                    case Trait.TraitType.String:
                                        TraitList[index].Type = Trait.TraitType.String;
                                        break;
                                    case Trait.TraitType.DateTime:
                                        TraitList[index].Type = Trait.TraitType.String;
                                        break;
                                    default:
                                        throw new Exception("Invalid type reached");
                                }
                            }
                        }
                        else
                        {
                            var newTrait = new Trait
                            {
                                Name = currentName,
                                Length = length,
                                Precision = precision,
                                Type = type
                            };
                            // The first value seen at a position creates the trait with that
                            // value's type and sizes.
                            TraitList.Add(newTrait);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds TraitList for a range-row file with one trait per header column, in header order.
        /// Each column's starting type comes from the first data line, then every data line widens
        /// it: Int with Double gives Double, any other mix gives String. Example: "3", "4.5", "abc"
        /// give Int, then Double, then String.
        /// </summary>
        private void AutoDetermineTraits()
        {
            TraitList = new List<Trait>();
            var typeDetermine = new TypeDetermine();
            for (var i = 0; i < _header.Count; i++)
            {
                // ReSharper disable PossibleNullReferenceException
                var type = typeDetermine.DetermineType(_lines[1].Split(Separator.ToCharArray())[i]);
                // ReSharper restore PossibleNullReferenceException
                var length = typeDetermine.Length;
                var precision = typeDetermine.Precision;
                for (var j = 1; j < _lines.Count; j++)
                {
                    var currentLine = _lines[j].Split(Separator.ToCharArray());
                    // Too many fields stops the import, with j the zero-based line index counting
                    // the header as 0; too few only leaves that line out of inference.
                    if (currentLine.Count() > _header.Count)
                        throw new InvalidRangeRowException(string.Format("Line: {0} - contains more columns than expected", j));
                    if (currentLine.Count()<_header.Count)
                        continue;

                    var data = currentLine[i];

                    // Empty cells do not affect the inferred type, length or precision.
                    if (data.Equals(""))
                        continue;

                    var newType = typeDetermine.DetermineType(data);
                    if (typeDetermine.Length > length)
                    {
                        length = typeDetermine.Length;
                    }
                    if (typeDetermine.Precision > precision)
                    {
                        precision = typeDetermine.Precision;
                    }
                    if (newType != type && type != Trait.TraitType.String)
                    {
                        switch (newType)
                        {
                            case Trait.TraitType.Int:
                                if (type != Trait.TraitType.Double)
                                {
                                    type = Trait.TraitType.String;
                                }
                                break;
                            case Trait.TraitType.Double:
                                if (type == Trait.TraitType.Int)
                                {
                                    type = Trait.TraitType.Double;
                                }
                                else
                                {
                                    type = Trait.TraitType.String;
                                }
                                break;
                            case Trait.TraitType.String:
                                type = Trait.TraitType.String;
                                break;
                            case Trait.TraitType.DateTime:
                                type = Trait.TraitType.String;
                                break;
                            default:
                                throw new Exception("Invalid type reached");
                        }
                    }

                }
                var trait = new Trait
                  {
                      Name = _header[i],
                      Length = (short)length,
                      Precision = (short)precision,
                      Type = type
                  };
                TraitList.Add(trait);
            }
        }

        /// <summary>
        /// Turns a display position into a 1-based grid index: (display - start + increment) /
        /// increment, with integer division. Example: start range 101, increment 2: display 101
        /// gives 1, 103 gives 2, 105 gives 3, and 104 gives 5/2 = 2. A zero increment throws before
        /// any division.
        /// </summary>
        private PlotPosition CalculatePhysicalLocation(PlotPosition displayPosition)
        {
            if (MapInfo.RangeIncrement == 0 || MapInfo.RowIncrement == 0)
            {
                throw new Exception("Improper Increment");
            }
            var physicalRange = 
                (displayPosition.Range - MapInfo.StartPlotPosition.Range + MapInfo.RangeIncrement) / MapInfo.RangeIncrement;
            var physicalRow =
                (displayPosition.Row - MapInfo.StartPlotPosition.Row + MapInfo.RowIncrement) / MapInfo.RowIncrement;

            return new PlotPosition(physicalRange, physicalRow);
        }

        /// <summary>
        /// Builds MapInfo from the distinct values in the selected range and row columns; any cell
        /// there that is not an integer makes Int32.Parse throw.
        /// </summary>
        private void CreateMapInfoFromFile()
        {
            var ranges = new List<int>();
            var rows = new List<int>();
            for (var i = 1; i < _lines.Count; i++)
            {
                var currentLine = _lines[i].Split(Separator.ToCharArray());
                var range = Int32.Parse(currentLine[_rangeIndex]);
                var row = Int32.Parse(currentLine[_rowIndex]);
                if (!ranges.Contains(range))
                    ranges.Add(range);
                if (!rows.Contains(row))
                    rows.Add(row);
            }

            ranges.Sort();
            rows.Sort();
            // The increment is the gap between the two smallest distinct values, or 1 if there is
            // only one. Example: ranges 1,3,5,7 give increment 2, start 1 and a size of 4, since
            // the size counts distinct values rather than the span.
            var rangeInc = ranges.Count > 1 ? ranges[1] - ranges[0] : 1;
            var rowInc = rows.Count > 1 ? rows[1] - rows[0] : 1;
            MapInfo = new Map
            {
                Name = Path.GetFileNameWithoutExtension(MapDatabaseFilePath),
                RangeIncrement = rangeInc,
                RowIncrement = rowInc,
                MapSize = new MapSize(ranges.Count, rows.Count),
                StartPlotPosition = new PlotPosition(ranges[0], rows[0]),
                Type = Map.MapType.RangeRow,
                Description = ResourceFetcher.GetResourceString("ImportMapDescription") + ImportFile
            };

        }

        private string GetFile()
        {
            string file;
            // FileShare.ReadWrite lets the file open even while another process has it open for
            // writing.
            using (var stream = File.Open(_importFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = new StreamReader(stream))
                {
                    file = reader.ReadToEnd();
                }
            }
            return file;
        }

        private void GetImportTraitInfo()
        {
            var file = GetFile();
            file = file.Replace("\r", "");
            file = file.TrimEnd('\n');
            _lines = file.Split('\n').ToList();
            _header = _lines[0].Split(Separator.ToCharArray()).ToList();
            if (CheckForEmptyColumns())
            {
                throw new TraitException(ResourceFetcher.GetResourceString("NameLengthError"));
            }

            AutoDetermineTraits();
            // At least two Int columns are needed, because the selection setters fall back to
            // IntTraitList[0] and IntTraitList[1].
            if (IntTraitList.Count < 2)
            {
                throw new InvalidRangeRowException("File does not contain two columns that are valid range or row columns.");
            }
        }

        /// <summary>
        /// True if any header name is empty, as in "A,,B" or a trailing separator in "A,B,"; false
        /// when no header is loaded.
        /// </summary>
        bool CheckForEmptyColumns()
        {
            if (_header != null)
                foreach (var column in _header)
                {
                    if (column.Length == 0)
                        return true;
                }
            return false;
        }

        /// <summary>
        /// The display position comes from the selected columns and the grid position from
        /// CalculatePhysicalLocation.
        /// </summary>
        private Plot CreatePlot(string[] currentLine)
        {
            var displayCoordinates = new PlotPosition(Int32.Parse(currentLine[_rangeIndex]), Int32.Parse(currentLine[_rowIndex]));
            var phyicalCoordinates = CalculatePhysicalLocation(displayCoordinates);

            var plot = new Plot(phyicalCoordinates, displayCoordinates);
            try
            {
                plot.PlotId = _mapDatabase.Map.AddPlotRecord(plot);
            }
            catch (DuplicateRecordException)
            {
                plot = _mapDatabase.Map.ReadPlotRecord(plot.PlotPosition.Range, plot.PlotPosition.Row);
                _mapDatabase.Map.UpdatePlot(plot);
            }
            catch (Exception e)
            {
                ErrorLogger.WriteErrorToLog("error adding plot to database", e.Message, e.StackTrace);
                throw;
            }

            return plot;
        }

        private void ImportIdentifierData(Identifier identifier, int plotId, string value)
        {
            var isNonEmptyString = true;
            var identifierData = new IdentifierData
            {
                PlotId = plotId,
                IdentifierId = identifier.DatabaseId
            };
            switch (identifier.Type)
            {
                case Identifier.IdentifierType.Int:
                case Identifier.IdentifierType.Float:
                    // Only numeric types can skip storing, and only for empty text, which
                    // ImportRangeRow already filters out.
                    if (string.IsNullOrEmpty(value))
                    {
                        isNonEmptyString = false;
                        break;
                    }
                    identifierData.NumericData = Convert.ToDouble(value);
                    break;
                case Identifier.IdentifierType.String:
                    var newSringData = new StringData { Data = value.Trim() };
                    identifierData.StringDataId = _mapDatabase.Map.AddStringDataRecord(newSringData);
                    break;
                case Identifier.IdentifierType.DateTime:
                    var dateTime = value.Split('/', ':');
                    if (dateTime.Length > 3)
                    {
                        identifierData.DateData = new SqlDateTime(Convert.ToInt32(dateTime[2]), 
                                                                  Convert.ToInt32(dateTime[1]),
                                                                  Convert.ToInt32(dateTime[0]),
                                                                  Convert.ToInt32(dateTime[3]),
                                                                  Convert.ToInt32(dateTime[4]),
                                                                  Convert.ToInt32(dateTime[5]));
                    }
                    else
                    {
                        identifierData.DateData = new SqlDateTime(Convert.ToInt32(dateTime[2]),
                                                                  Convert.ToInt32(dateTime[1]),
                                                                  Convert.ToInt32(dateTime[0]));
                    }
                    break;
                // These types carry no value, but a record linking plot and identifier is still
                // added below.
                case Identifier.IdentifierType.Range:
                case Identifier.IdentifierType.Row:
                case Identifier.IdentifierType.StdPlotId:
                case Identifier.IdentifierType.SubRange:
                case Identifier.IdentifierType.SubRow:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            try
            {
                if (isNonEmptyString)
                    _mapDatabase.Map.AddIdentifierDataRecord(identifierData);
            }
            catch (DuplicateRecordException)
            {
                identifierData.IdentifierId = 
                    _mapDatabase.Map.ReadIdentifierDataRecord(identifierData.PlotId, identifierData.SubPlotId, identifier.DatabaseId).IdentifierId;
                _mapDatabase.Map.UpdateIdentifierData(identifierData);
            }
            catch (Exception e)
            {
                ErrorLogger.WriteErrorToLog("Error adding identifier data record to database", e.Message, e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Same conversions as ImportIdentifierData, except that string values are stored untrimmed
        /// and every record is marked Exported. The trait must already have its TraitId from
        /// SetTraitsAndIdentifiers.
        /// </summary>
        private void ImportTraitData(int plotId, Trait trait, string value)
        {
            var traitData = new TraitData
            {
                PlotId = plotId,
                TraitId = trait.TraitId,
                Exported = true
            };

            switch (trait.Type)
            {
                case Trait.TraitType.Int:
                case Trait.TraitType.Double:
                    traitData.NumericData = Convert.ToDouble(value);
                    break;
                case Trait.TraitType.String:
                    var newStringData = new StringData { Data = value };
                    traitData.StringDataId = _mapDatabase.Map.AddStringDataRecord(newStringData);
                    break;
                case Trait.TraitType.DateTime:
                    var dateTime = value.Split('/', ':');
                    if (dateTime.Length > 3)
                    {
                        traitData.DateData = new SqlDateTime(Convert.ToInt32(dateTime[2]),
                                                                  Convert.ToInt32(dateTime[1]),
                                                                  Convert.ToInt32(dateTime[0]),
                                                                  Convert.ToInt32(dateTime[3]),
                                                                  Convert.ToInt32(dateTime[4]),
                                                                  Convert.ToInt32(dateTime[5]));
                    }
                    else
                    {
                        traitData.DateData = new SqlDateTime(Convert.ToInt32(dateTime[2]),
                                                                  Convert.ToInt32(dateTime[1]),
                                                                  Convert.ToInt32(dateTime[0]));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            try
            {
                _mapDatabase.Map.AddTraitDataRecord(traitData);
            }
            catch (DuplicateRecordException)
            {
                traitData.TraitDataId = _mapDatabase.Map.ReadTraitDataRecord(traitData.PlotId, traitData.SubPlotId,
                                                                        traitData.TraitId, traitData.RepId).TraitDataId;
                _mapDatabase.Map.UpdateTraitDataRecord(traitData);
            }
            catch (Exception e)
            {
                ErrorLogger.WriteErrorToLog("Error adding trait data record to database", e.Message, e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Copies inferred settings onto caller entries whose names match a column. Identifiers get
        /// the type through a numeric cast between the two enums, so their values must line up.
        /// Traits get type, precision and length. Entries with no matching column keep their own
        /// values.
        /// </summary>
        private void SetDataType(ref List<Identifier> identifiers, ref List<Trait> traits)
        { 
            for (var i = 0; i < identifiers.Count; i++)
            {
                var identifier = identifiers[i];
                var foundTrait = TraitList.Find(t => t.Name == identifier.Name);
                if (foundTrait != null)
                {
                    identifiers[i].Type = (Identifier.IdentifierType)foundTrait.Type;
                }
            }
            for (var i = 0; i < traits.Count; i++)
            {
                var trait = traits[i];
                var foundTrait = TraitList.Find(t => t.Name == trait.Name);
                if (foundTrait != null)
                {
                    traits[i].Type = foundTrait.Type;
                    traits[i].Precision = foundTrait.Precision;
                    traits[i].Length = foundTrait.Length;
                }
            }
        }

        /// <summary>
        /// Three cases: with both lists null, every column except range and row becomes a String
        /// identifier and no traits are imported. With only identifiers null, the columns not named
        /// by a trait become identifiers. Otherwise the lists are used as given. Records are then
        /// added so each entry gets its database id.
        /// </summary>
        private void SetTraitsAndIdentifiers(ref List<Identifier> identifiers, ref List<Trait> traits)
        {
            if (identifiers == null && traits == null)
            {
                traits = new List<Trait>();
                identifiers = new List<Identifier>();
                foreach (var header in Headers)
                {
                    if (_header[_rangeIndex] != header &&
                        _header[_rowIndex] != header)
                        identifiers.Add(new Identifier
                        {
                            Name = header,
                            DisplayName = header,
                            Type = Identifier.IdentifierType.String
                        });
                }
            }
            else if (identifiers == null)
            {
                identifiers = new List<Identifier>();
                foreach (var header in Headers)
                {
                    if (_header[_rangeIndex] != header &&
                       _header[_rowIndex] != header)
                    {
                        var fixedHeader = header;
                        var isTrait = traits.FindIndex(t => t.Name == fixedHeader) != -1;
                        if (!isTrait)
                            identifiers.Add(new Identifier
                            {
                                Name = header,
                                DisplayName = header,
                                Type = Identifier.IdentifierType.String
                            });
                    }

                }

            }
            SetDataType(ref identifiers, ref traits);
            // Sort orders for the added identifiers start at 3.
            var identifierCount = 3;
            foreach (var identifier in identifiers)
            {
                identifier.SortOrder = identifierCount++;
                identifier.DatabaseId = _mapDatabase.Map.AddIdentifierRecord(identifier);
            }
            foreach (var trait in traits)
            {
                trait.TraitId = _mapDatabase.Map.AddTraitRecord(trait);
            }
        }

        /// <summary>
        /// Loads a master-trait file into _lines with the same line-ending cleanup as the range-row
        /// reader. The first line must start with FILECREATED, or the file is rejected.
        /// </summary>
        private void SetUpMasterTraitsFileData()
        {
            using (var file = File.OpenRead(_importFile))
            {
                var streamReader = new StreamReader(file);
                var fileText = streamReader.ReadToEnd();
                streamReader.Close();
                file.Close();
                fileText = fileText.Replace("\r", "");
                fileText = fileText.TrimEnd('\n');
                _lines = fileText.Split('\n').ToList();
                if (!_lines[0].StartsWith("FILECREATED"))
                {
                    throw new BadFileTypeException("File Format Improper");

                }
            }
        }

        /// <summary>
        /// Reads a 2D file where each line is a range and each cell a row. Cells are separated by
        /// spaces or tabs, and values inside a cell by Separator. Double quotes are removed and
        /// whitespace runs collapse to one space.
        /// </summary>
        private void CreateMapInfoFrom2DFile()
        {
            TraitList = new List<Trait>();
            var file = GetFile();
            file = file.Replace("\r", "").TrimEnd('\n');
            var quoteRegex = new Regex("\"");
            file = quoteRegex.Replace(file, "");
            var tabRegex = new Regex("[ \\t]+");
            file = tabRegex.Replace(file, " ");
            _lines = file.Split('\n').ToList();
            // Reversed so the file's last line becomes range 1 in both trait inference and the
            // import.
            _lines.Reverse();
            var rangesDeep = _lines.Count;
            var rowsWide = _lines[0].Split(new[] {' '}).Length;
            _header = new List<string> { "Range", "Row" };
            // The identifier count comes from the first cell of the first stored line. Example:
            // with comma separator, "a,b c,d" gives two rows wide and header Range, Row, Id 1, Id
            // 2.
            var identifierCount = _lines[0].Split(new[] {' '})[0].Split(Separator.ToCharArray()).Length;
            for (var i = 1; i <= identifierCount; i++)
            {
                _header.Add("Id " + i);
            }

            AutoDetermine2DTraits(rangesDeep, rowsWide);

            MapInfo = new Map
                          {
                              Name = Path.GetFileNameWithoutExtension(MapDatabaseFilePath),
                              StartPlotPosition = new PlotPosition(1, 1),
                              RangeIncrement = 1,
                              RowIncrement = 1,
                              MapSize = new MapSize(rangesDeep, rowsWide),
                              Type = Map.MapType.RangeRow,
                              Description = ResourceFetcher.GetResourceString("ImportMapDescription") + _importFile
                          };

        }
        #endregion

        #region Public Members

        /// <summary>
        /// Inferred traits for the loaded file, replaced on each GetImportFileInfo; IntTraitList
        /// and the selection setters read it.
        /// </summary>
        public List<Trait> TraitList;

        public string MapDatabaseFilePath
        {
            get { return _mapDatabaseFilePath; }
            // Appends ".sdf" when the path lacks it, so "maps/field" becomes "maps/field.sdf"; the
            // check is case-sensitive.
            set
            {
                if (value.EndsWith(DatabaseFileExtension))
                    _mapDatabaseFilePath = value;
                else
                    _mapDatabaseFilePath = value + DatabaseFileExtension;
            }
        }

        #endregion
    }
}
