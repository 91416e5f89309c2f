/*
 * Stores and reads a field-map database held in a SQL Server Compact file. It covers the map
 * settings, plots and sub-plots placed by range and row, identifiers and their values per plot,
 * traits and their recorded data, templates, navigation state, sub-maps, and long text split into
 * chained StringData rows. Connect opens the file named by DatabasePath, runs RepairDatabase when
 * IsVerified fails, and creates any missing table, so later calls can rely on the full schema.
 * Nearly all public methods connect on demand, then use an index seek on a table-direct result
 * set, a text query, or an insert or update through an updatable result set. Many Read methods
 * park their open result set in a per-table field that the matching Update, Delete or ReadNext
 * call reuses, so calls on one table must not be interleaved; Disconnect disposes all of these
 * fields.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Velviza.FRS.Database.Cache;
using Velviza.FRS.Database.Exceptions;
using Velviza.FRS.Logger;
using Velviza.Frs.Database;
using Velviza.Frs.Database.Search;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;

#endregion

namespace Velviza.FRS.Database
{
   /// <summary>
   /// All SQL execution goes through helpers inherited from SqlCeDatabase: command creation,
   /// table-direct seeks, result-set inserts and updates. One instance holds at most one main
   /// connection, and it moves to another file only when Connect receives a different path.
   /// </summary>
   public class MapDatabase : SqlCeDatabase
   {
      #region Constructor
      /// <summary>
      /// Opens nothing. The first Connect, or any data call made once DatabasePath is set, creates
      /// the connection.
      /// </summary>
      public MapDatabase()
      {
      }
      #endregion 

      #region Constants

      /// <summary>
      /// Composite format string: {0} takes the database file path. Connect appends a Max Buffer
      /// Size setting for the main connection. The helper methods that open their own short-lived
      /// connections use this string without it. Case Sensitive = TRUE makes the engine compare
      /// text case-sensitively on every connection built from it.
      /// </summary>
      private const string ConnectionString =
         @"Data Source = {0};LCID=1033; Case Sensitive = TRUE;Max Database Size = 500";

      /// <summary>
      /// These index names are used both by the CREATE statements below and by the table-direct
      /// seeks. A seek passes key values in the column order of the named index. For example,
      /// idx_TraitData_PlotId expects PlotId, SubPlotId, RepId, TraitId, in that order.
      /// </summary>
      private const string IdentifiersIndexName = "PK_Identifiers_IdentId";
      private const string IdentifierDataIndexPlot = "idx_IdentData_Plot";
      private const string IdentifierDataIndexSubPlot = "idx_IdentData_SubPlot";
      private const string MapIndexName = "PK_Map_Name";
      private const string NavigationIndexNavId = "PK_NavigationData_NavId";
      private const string PlotsIndexPlotId = "PK_Plots_PlotId";
      private const string PlotsIndexRangeRow = "idx_Plots_RangeRow";
      private const string StringDataIndexStringId = "PK_StringData_StringId";
      private const string SubMapsIndexSubmapId = "PK_SubMaps_SubmapId";
      private const string SubPlotsIndexSubPlotId = "PK_SubPlots_SubPlotId";
      private const string SubPlotsIndexPlotIdRangeRow = "idx_subPlots_RangeRow";
      private const string SubPlotInfoIndexSubPlotInfoId = "PK_SubPlotInfo_SubPlotInfoId";
      private const string TemplatesIndexTemplateId = "PK_Templates_TemplateId";
      private const string TemplatesIndexName = "idx_Templates_Name";
      private const string TraitDataIndexTraitDataId = "PK_TraitData_TraitDataId";
      private const string TraitDataIndexPlotId = "idx_TraitData_PlotId";
      private const string TraitsIndexTraitId = "PK_Traits_TraitId";
      private const string TraitsIndexName = "idx_Traits_Name";
      private const string TraitTemplatesIndexTempIdTraitId = "idx_TraitTemplates_TempId";

      /// <summary>
      /// Table names shared by the schema creation, the existence probes, the table-direct opens
      /// and the text queries.
      /// </summary>
      private const string PlotsTableName = "Plots";
      private const string SubPlotsTableName = "SubPlots";
      private const string MapTableName = "Map";
      private const string IdentifiersTableName = "Identifiers";
      private const string IdentifierDataTableName = "IdentifierData";
      private const string NavigationDataTableName = "NavigationData";
      private const string StringDataTableName = "StringData";
      private const string SubPlotInfoTableName = "SubPlotInfo";
      private const string SubMapsTableName = "SubMaps";
      private const string TemplatesTableName = "Templates";
      private const string TraitTemplatesTableName = "TraitTemplates";
      private const string TraitsTableName = "Traits";
      private const string TraitDataTableName = "TraitData";

      /// <summary>
      /// Schema version of this code. It is stored into new Map rows as "3.1", and IsOlderDatabase
      /// compares a file's stored version against it.
      /// </summary>
      private const int MapMajorVersion = 3;
      private const int MapMinorVersion = 1;

      /// <summary>
      /// Formed once per instance from the two constants, giving "3.1". AddMapSettings writes it
      /// over whatever Version the Map object carried.
      /// </summary>
      private readonly string _mapVersion = MapMajorVersion + "." + MapMinorVersion;
      #endregion

      /// <summary>
      /// Main connection. It is created lazily by Connect, replaced when the path changes, and
      /// closed and nulled by Disconnect.
      /// </summary>
      private SqlCeConnection _connection;
      private String _databasePath;
      /// <summary>
      /// Set by the DatabasePath setter whenever the path changes. Connect then discards the old
      /// connection before opening against the new file, and clears the flag.
      /// </summary>
      private Boolean _newDatabasePath;
      /// <summary>
      /// Per-table result sets left open between calls. The Read methods store their result here
      /// and return it. The Update, Delete and ReadNext methods expect the row cursor that the
      /// matching Read left in the field. A second Read on the same table overwrites the field, so
      /// a caller still holding the earlier reference shares or loses that cursor.
      /// </summary>
      private SqlCeResultSet _identifierDataResultSet;
      private SqlCeResultSet _identifiersResultSet;
      private SqlCeResultSet _mapResultSet;
      private SqlCeResultSet _navigationDataResultSet;
      private SqlCeResultSet _plotsResultSet;
      private SqlCeResultSet _subMapsResultSet;
      private SqlCeResultSet _subPlotsResultSet;
      private SqlCeResultSet _subPlotInfoResultSet;
      private SqlCeResultSet _templatesResultSet;
      private SqlCeResultSet _traitDataResultSet;
      private SqlCeResultSet _traitsResultSet;
      private SqlCeResultSet _traitTemplatesResultSet;

      /// <summary>
      /// Holds the cursor used by ReadStringData, UpdateStringData and DeleteStringData. The
      /// StringData helpers that open their own connections never touch it.
      /// </summary>
      private SqlCeResultSet _stringDataResultSet;

      #region Private Methods
      /// <summary>
      /// Builds IdentifierData, which has no primary key. The unique index on (PlotId, SubPlotId,
      /// IdentId) allows one value per identifier per plot or sub-plot. The plain index on (PlotId,
      /// IdentId) serves lookups that ignore the sub-plot. Both foreign keys cascade, so deleting a
      /// plot or an identifier removes its values. Plots and Identifiers must exist first.
      /// </summary>
      private void CreateIdentifierDataTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection,
                                   new[]
                                      {
                                         "CREATE TABLE " + IdentifierDataTableName + "(" +
                                         "PlotId INT REFERENCES Plots(PlotId)  ON DELETE CASCADE," +
                                         "IdentId INT REFERENCES Identifiers(IdentId)  ON DELETE CASCADE," +
                                         "SubPlotId INT ," +
                                         "NumericData FLOAT," +
                                         "DateData DATETIME," +
                                         "StringDataId INT " +
                                         ")",
                                         "CREATE INDEX " + IdentifierDataIndexPlot + " ON " +
                                         IdentifierDataTableName + "(PlotId,IdentId)",
                                         "CREATE UNIQUE INDEX " + IdentifierDataIndexSubPlot + " ON " +
                                         IdentifierDataTableName + "(PlotId,SubPlotId,IdentId)"
                                      });
      }

      /// <summary>
      /// Builds Identifiers. Column positions 0 to 4 (IdentId, NAME, DisplayName, Type, SortOrder)
      /// are relied on by UpdateIdentifier and ReadIdentifierRecord.
      /// </summary>
      private void CreateIdentifiersTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection,
                                   new[]
                                      {
                                         "CREATE TABLE " + IdentifiersTableName + "(" +
                                         "IdentId INT IDENTITY NOT NULL," +
                                         "NAME NVARCHAR(50)," +
                                         "DisplayName NVARCHAR(50)," +
                                         "Type SMALLINT," +
                                         "SortOrder INT" +
                                         ")",
                                         "ALTER TABLE " + IdentifiersTableName + " " +
                                         "ADD CONSTRAINT " + IdentifiersIndexName +
                                         " PRIMARY KEY(IdentId)"
                                      });
      }

      /// <summary>
      /// Builds Map, keyed by Name. It is read as a single settings row through its first record.
      /// UpdateMap sets columns by position, so positions 1 to 24 must stay in this order. Version
      /// at position 0 is only written on insert.
      /// </summary>
      private void CreateMapTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection,
                                   new[]
                                      {
                                         "CREATE TABLE Map(Version NVARCHAR(10) NOT NULL," +
                                         "Name NVARCHAR(50) NOT NULL," +
                                         "Description NVARCHAR(200)," +
                                         "Type SMALLINT," +
                                         "RowsWide INT," +
                                         "RangesDeep INT," +
                                         "RowIncrement INT," +
                                         "RangeIncrement INT," +
                                         "StartRange INT," +
                                         "StartRow INT," +
                                         "PlotsPerRep INT," +
                                         "StartingStdPlotId INT," +
                                         "RepIncrement INT," +
                                         "PlotIncrement INT," +
                                         "LayoutPattern SMALLINT," +
                                         "PatternDirection SMALLINT," +
                                         "BaseLeftLatitude FLOAT," +
                                         "BaseLeftLongitude FLOAT," +
                                         "BaseRightLatitude FLOAT," +
                                         "BaseRightLongitude FLOAT," +
                                         "PlotWidth FLOAT," +
                                         "PlotDepth FLOAT," +
                                         "AlleyDepth FLOAT," +
                                         "ActivationCode NVARCHAR(10)," +
                                         "RegistrationNumber NVARCHAR(25) )",
                                         "ALTER TABLE Map ADD CONSTRAINT PK_Map_Name PRIMARY KEY(Name)"
                                      });
      }

      /// <summary>
      /// Builds SubPlotInfo. Position 7, CurrentTemplateId, is read by DeleteSubPlotInfo to remove
      /// the template attached to the sub-plot layout.
      /// </summary>
      private void CreateSubPlotInfoTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection, new[]
                                                   {
                                                      "CREATE TABLE " + SubPlotInfoTableName + "(" +
                                                      "SubPlotInfoId INT IDENTITY NOT NULL," +
                                                      "RowsWide INT," +
                                                      "RangesDeep INT," +
                                                      "RowIncrement INT," +
                                                      "RangeIncrement INT," +
                                                      "StartRange INT," +
                                                      "StartRow INT," +
                                                      "CurrentTemplateId INT" +
                                                      ")",
                                                      "ALTER TABLE " + SubPlotInfoTableName +
                                                      " ADD CONSTRAINT " + SubPlotInfoIndexSubPlotInfoId +
                                                      " PRIMARY KEY(SubPlotInfoId)"
                                                   });
      }

      /// <summary>
      /// Builds NavigationData. UpdateNavigationData sets positions 1 to 9 in this order. SubMaps
      /// refers to NavId without a cascade.
      /// </summary>
      private void CreateNavigationDataTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection, new[]
                                                   {
                                                      "CREATE TABLE " + NavigationDataTableName + "(" +
                                                      "NavId INT IDENTITY(1,1) NOT NULL," +
                                                      "Type SMALLINT," +
                                                      "Observers INT," +
                                                      "CurrentPrimaryDirection SMALLINT," +
                                                      "CurrentSecondaryDirection SMALLINT," +
                                                      "CurrentPlotId INT ," +
                                                      "StartingPlotId INT ," +
                                                      "CurrentPrimaryObserverId INT," +
                                                      "StartingPrimaryDirection SMALLINT," +
                                                      "StartingSecondaryDirection SMALLINT" +
                                                      ")",
                                                      "ALTER TABLE " + NavigationDataTableName + " " +
                                                      "ADD CONSTRAINT " + NavigationIndexNavId +
                                                      " PRIMARY KEY(NavId)"
                                                   });
      }

      /// <summary>
      /// Builds Plots. The unique (Range, Row) index allows one plot per grid cell.
      /// GetPlotRecordId, DeletePlot and ReadPlotRecord(range, row) look plots up through that
      /// index.
      /// </summary>
      private void CreatePlotsTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection, new[]
                                                   {
                                                      "CREATE TABLE " + PlotsTableName + "(" +
                                                      "PlotId INT IDENTITY NOT NULL," +
                                                      "Range INT NOT NULL," +
                                                      "Row INT NOT NULL," +
                                                      "DisplayRange INT," +
                                                      "DisplayRow INT," +
                                                      "StdPlotId INT," +
                                                      "Status SmallInt," +
                                                      "SubPlotInfoId INT," +
                                                      "Latitude FLOAT," +
                                                      "Longitude FLOAT" +
                                                      ")",
                                                      "ALTER TABLE " + PlotsTableName + " ADD CONSTRAINT " +
                                                      PlotsIndexPlotId + " PRIMARY KEY(PlotId)",
                                                      "CREATE UNIQUE INDEX " + PlotsIndexRangeRow + " ON " +
                                                      PlotsTableName + "(Range,Row)"
                                                   });
      }

      /// <summary>
      /// Builds StringData. Each row holds up to 200 characters plus the id of the next chunk, with
      /// 0 ending the chain. No table has a foreign key to StringData, so chains are removed
      /// explicitly by DeleteStringData, DeleteTraitStringData and DeleteAllTraitDataRecords.
      /// </summary>
      private void CreateStringDataTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection,
                                   new[]
                                      {
                                         "CREATE TABLE " + StringDataTableName + "(" +
                                         "StringDataId INT IDENTITY NOT NULL," +
                                         "Data NVARCHAR(200)," +
                                         "NextStringDataId INT" +
                                         ")",
                                         "ALTER TABLE " + StringDataTableName + " ADD CONSTRAINT " +
                                         StringDataIndexStringId + " PRIMARY KEY(StringDataId)"
                                      });
      }

      /// <summary>
      /// Builds SubMaps. Each row spans a start and end range and row, and may point at
      /// NavigationData; the reference does not cascade, so the NavigationData table must already
      /// exist.
      /// </summary>
      private void CreateSubMapsTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection,
                                   new[]
                                      {
                                         "CREATE TABLE " + SubMapsTableName + "(" +
                                         "SubMapId INT IDENTITY NOT NULL," +
                                         "CurrentNavigationId INT REFERENCES " + NavigationDataTableName +
                                         "(NavId)," +
                                         "Type SMALLINT NOT NULL," +
                                         "StartRange INT NOT NULL," +
                                         "StartRow INT NOT NULL," +
                                         "EndRange INT NOT NULL," +
                                         "EndRow INT NOT NULL," +
                                         "Name NVARCHAR(50) NOT NULL " +
                                         ")",
                                         "ALTER TABLE " + SubMapsTableName + " ADD CONSTRAINT " +
                                         SubMapsIndexSubmapId + " PRIMARY KEY(SubMapId)"
                                      });
      }

      /// <summary>
      /// Builds SubPlots. The unique index on (PlotId, SubRange, SubRow) places one sub-plot per
      /// cell inside a plot. Deleting the parent plot cascades to its sub-plots.
      /// </summary>
      private void CreateSubPlotsTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection, new[]
                                                   {
                                                      "CREATE TABLE " + SubPlotsTableName + "(" +
                                                      "SubPlotId INT IDENTITY(1,1) NOT NULL," +
                                                      "SubRange INT NOT NULL," +
                                                      "SubRow Int NOT NULL," +
                                                      "PlotId INT REFERENCES Plots(PlotId)  ON DELETE CASCADE," +
                                                      "Status SmallInt," +
                                                      "DisplayRange INT," +
                                                      "DisplayRow INT" + ")",
                                                      "ALTER TABLE " + SubPlotsTableName + " ADD CONSTRAINT " +
                                                      SubPlotsIndexSubPlotId + " PRIMARY KEY(SubPlotId)",
                                                      "CREATE UNIQUE INDEX " + SubPlotsIndexPlotIdRangeRow + " ON " +
                                                      SubPlotsTableName + "(PlotId,SubRange,SubRow)"
                                                   });
      }

      /// <summary>
      /// Builds Templates with a unique Name. UpdateTemplate and GetNextTemplateSequenceNumber use
      /// positions 1 to 6. SubPlotNavId stays at position 6 even when VerifyTablesExist adds it to
      /// an older table, because ALTER TABLE appends it after CurrentSubMapId.
      /// </summary>
      private void CreateTemplatesTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection, new[]
                                                   {
                                                      "CREATE TABLE " + TemplatesTableName + "(" +
                                                      "TemplateId INT IDENTITY NOT NULL," +
                                                      "NAME NVARCHAR(50) NOT NULL," +
                                                      "Description NVARCHAR(200)," +
                                                      "NextSequenceNum  INT NOT NULL," +
                                                      "CurrentNavId INT NOT NULL," +
                                                      "CurrentSubMapId INT NOT NULL," +
                                                      "SubPlotNavId INT" +
                                                      ")",
                                                      "ALTER TABLE " + TemplatesTableName + " ADD CONSTRAINT " +
                                                      TemplatesIndexTemplateId +
                                                      " PRIMARY KEY(TemplateId)",
                                                      "CREATE UNIQUE INDEX " + TemplatesIndexName + " ON " +
                                                      TemplatesTableName + "(Name)"
                                                   });
      }

      /// <summary>
      /// Builds TraitData. Positions 5 to 10 are what UpdateTraitDataRecord writes, and position 10
      /// (StringDataId) is read by DeleteAllTraitDataRecords. The unique index on (PlotId,
      /// SubPlotId, RepId, TraitId) permits one value per trait and repetition per plot or
      /// sub-plot. SubPlotId 0 marks data for the whole plot, as PlotHasData queries it, and
      /// StringDataId 0 means no text.
      /// </summary>
      private void CreateTraitDataTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection, new[]
                                                   {
                                                      "CREATE TABLE " + TraitDataTableName + "(" +
                                                      "TraitDataId INT IDENTITY NOT NULL," +
                                                      "PlotId INT NOT NULL REFERENCES Plots(PlotId)  ON DELETE CASCADE," +
                                                      "TraitId INT NOT NULL REFERENCES Traits(TraitId)  ON DELETE CASCADE," +
                                                      "RepId DATETIME," +
                                                      "SubPlotId INT NOT NULL," +
                                                      "Type SMALLINT NOT NULL," +
                                                      "Exported BIT," +
                                                      "SequenceNumber INT," +
                                                      "NumericData FLOAT," +
                                                      "DateData DATETIME," +
                                                      "StringDataId INT NOT NULL " +
                                                      ")",
                                                      "ALTER TABLE " + TraitDataTableName + " ADD CONSTRAINT " +
                                                      TraitDataIndexTraitDataId +
                                                      " PRIMARY KEY(TraitDataId)",
                                                      "CREATE UNIQUE INDEX " + TraitDataIndexPlotId + " ON " +
                                                      TraitDataTableName + "(PlotId,SubPlotId,RepId,TraitId)"
                                                   });
      }

      /// <summary>
      /// Builds Traits with a unique Name. UpdateTrait writes positions 1 to 9 in this order.
      /// Deleting a trait cascades to TraitData and TraitTemplates.
      /// </summary>
      private void CreateTraitsTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection, new[]
                                                   {
                                                      "CREATE TABLE " + TraitsTableName + "(" +
                                                      "TraitId INT IDENTITY(1,1) NOT NULL," +
                                                      "Name NVARCHAR(50) NOT NULL," +
                                                      "Description NVARCHAR(200)," +
                                                      "Type SMALLINT," +
                                                      "Length SMALLINT," +
                                                      "Precision SMALLINT," +
                                                      "Repetitive BIT," +
                                                      "DataSource SMALLINT," +
                                                      "DefaultValue NVARCHAR(20)," +
                                                      "SystemTrait BIT)",
                                                      "ALTER TABLE Traits ADD CONSTRAINT " +
                                                      TraitsIndexTraitId +
                                                      " PRIMARY KEY(TraitId)",
                                                      "CREATE UNIQUE INDEX " + TraitsIndexName + " ON " +
                                                      TraitsTableName + "(Name)"
                                                   });
      }


      /// <summary>
      /// Builds TraitTemplates, which links traits to templates. It has no primary key; the unique
      /// index on (TemplateId, TraitId, RepId) gives one row per trait repetition in a template.
      /// Its column order matches the TraitsTemplatesTbl enum. Both foreign keys cascade, so Traits
      /// and Templates must exist first.
      /// </summary>
      private void CreateTraitTemplatesTable()
      {
         if (!IsConnected)
            Connect(_databasePath);
         ExecuteNonQueryOnDatabase(_connection, new[]
                                                   {
                                                      "CREATE TABLE " + TraitTemplatesTableName + "(" +
                                                      "TraitId INT REFERENCES " + TraitsTableName +
                                                      "(TraitId) ON DELETE CASCADE," +
                                                      "TemplateId INT REFERENCES " + TemplatesTableName +
                                                      "(TemplateId)  ON DELETE CASCADE," +
                                                      "RepId DATETIME," +
                                                      "SortOrder INT," +
                                                      "Visible BIT," +
                                                      "Editable BIT)",
                                                      "CREATE UNIQUE INDEX " + TraitTemplatesIndexTempIdTraitId +
                                                      " ON " +
                                                      TraitTemplatesTableName + "(TemplateId,TraitId,RepId)"
                                                   });
      }

      /// <summary>
      /// Probes each table with a SELECT and creates it only when the probe raises
      /// DatabaseTableDoesNotExistException. Any other exception propagates out of Connect. The
      /// order matters because of foreign keys. Traits, Identifiers, Plots, NavigationData and
      /// Templates are probed before SubMaps, SubPlots, TraitData, TraitTemplates and
      /// IdentifierData, which reference them.
      /// </summary>
      private void VerifyTablesExist()
      {
         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + MapTableName);
         }
         catch(DatabaseTableDoesNotExistException)
         {
            CreateMapTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + SubPlotInfoTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateSubPlotInfoTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + TraitsTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateTraitsTable();
         }
         
         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + IdentifiersTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateIdentifiersTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + PlotsTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreatePlotsTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + NavigationDataTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateNavigationDataTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + StringDataTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateStringDataTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + SubMapsTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateSubMapsTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + SubPlotsTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateSubPlotsTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + TemplatesTableName);
            // Upgrades a Templates table created without SubPlotNavId by appending the column.
            // UpdateTemplate writes position 6, so the column must exist before the first update.
            if (!TableColumnExists(TemplatesTableName, "SubPlotNavId"))
               AddColumnToTable(TemplatesTableName, "SubPlotNavId INT");
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateTemplatesTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + TraitDataTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateTraitDataTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + TraitTemplatesTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateTraitTemplatesTable();
         }

         try
         {
            ExecuteQueryOnMapDatabase("SELECT * FROM " + IdentifierDataTableName);
         }
         catch (DatabaseTableDoesNotExistException)
         {
            CreateIdentifierDataTable();
         }
      }

      /// <summary>
      /// Runs an ALTER TABLE ... ADD on the main connection. A DatabaseException is logged through
      /// ErrorLogger and then rethrown, so VerifyTablesExist and Connect fail with it.
      /// </summary>
      private void AddColumnToTable(String tableName, String columnDef)
      {
         String commandText = string.Format("ALTER TABLE {0} ADD {1}", tableName, columnDef);
         try
         {
            ExecuteNonQueryOnDatabase(_connection, new[] { commandText });
         }
         catch (DatabaseException ex)
         {
            ErrorLogger.WriteErrorToLog(ex.ExceptionName, ex.Message, ex.StackTrace);
            throw;
         }
      }

      /// <summary>
      /// Runs a query only for its side effects and discards the reader at once. VerifyTablesExist
      /// uses it as the existence probe. It connects first only when needed; because Connect calls
      /// VerifyTablesExist after opening, that guard does not recurse.
      /// </summary>
      private void ExecuteQueryOnMapDatabase(String commandText)
      {
         if (!IsConnected)
            Connect(_databasePath);

         SqlCeDataReader dataReader = ExecuteQueryOnDatabase(_connection, new[] { commandText });
         dataReader.Close();
         dataReader.Dispose();
      }

      /// <summary>
      /// Returns COUNT([column]) for a table, which counts only rows whose column is not null. It
      /// returns 0 when the reader yields no row, or when ProcessSqlError handles a SqlCeException
      /// without throwing. The square brackets quote the column name.
      /// </summary>
      private int GetRecordCountForMapTable(String tableName, String columnName)
      {
         int count = 0;
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand selectCommand = _connection.CreateCommand())
         {
            selectCommand.CommandText = String.Format("SELECT COUNT([{0}]) FROM {1}", columnName, tableName);
            selectCommand.CommandType = CommandType.Text;

            try
            {
               SqlCeDataReader result = selectCommand.ExecuteReader();
               while (result.Read())
               {
                  count = result.GetInt32(0);
               }
               result.Close();
               result.Dispose();
            }
            catch (SqlCeException ex)
            {
               DatabaseErrorHandler.ProcessSqlError(ex);
            }

            return count;
         }
      }

      /// <summary>
      /// Same count with a WHERE clause. The caller's condition is inserted verbatim, for example
      /// "TraitId = 4" from GetRecordCountForTraitData.
      /// </summary>
      private int GetRecordCountForMapTable(String tableName, String columnName, String condition)
      {
         int count = 0;
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand selectCommand = _connection.CreateCommand())
         {
            selectCommand.CommandText = String.Format("SELECT COUNT([{0}]) FROM {1} WHERE {2}", columnName,
                                                      tableName, condition);
            selectCommand.CommandType = CommandType.Text;
            try
            {
               SqlCeDataReader result = selectCommand.ExecuteReader();
               while (result.Read())
               {
                  count = result.GetInt32(0);
               }
               result.Close();
               result.Dispose();
            }
            catch (SqlCeException ex)
            {
               DatabaseErrorHandler.ProcessSqlError(ex);
            }

            return count;
         }
      }
      #endregion

      #region Public Methods
      /// <summary>
      /// File extension used for map database files.
      /// </summary>
      public string MapExtension
      {
         get { return ".sdf"; }
      }

      /// <summary>
      /// Changing the path only flags it; Connect does the reconnect.
      /// </summary>
      public String DatabasePath
      {
         get
         {
            return _databasePath;
         }
         set
         {
            // An empty or null current path always accepts the new value and sets the flag.
            // Otherwise the flag is set only for a different string. Setting "a.sdf" twice
            // therefore reconnects once.
            if (String.IsNullOrEmpty(_databasePath) || !_databasePath.Equals(value))
            {
               _databasePath = value;
               _newDatabasePath = true;
            }
         }
      }

      /// <summary>
      /// False both before the first connection and after Disconnect nulls it. True only while the
      /// connection state is Open.
      /// </summary>
      public Boolean IsConnected
      {
         get
         {
            if (_connection == null)
               return false;
            return _connection.State == ConnectionState.Open;
         }
      }

      /// <summary>
      /// Sequence: record the path; drop a connection bound to a previous path; reject an empty or
      /// missing file; repair the file if IsVerified fails; create and open the connection; then
      /// ensure every table exists. Passing the current DatabasePath, as most callers do, leaves
      /// the flag clear and keeps the existing connection object.
      /// </summary>
      public void Connect(String path)
      {
         DatabasePath = path;
         // The old connection must be closed and nulled here. The creation step below only builds
         // a new SqlCeConnection when the field is null.
         if (_newDatabasePath)
         {
            if (_connection != null)
            {
               _connection.Close();
               _connection.Dispose();
               _connection = null;
            }
            _newDatabasePath = false;
         }
         // These checks run after the path is stored, so an invalid path stays in DatabasePath
         // until a later Connect replaces it.
         if (String.IsNullOrEmpty(DatabasePath))
            throw new InvalidDatabasePathException(ResourceFetcher.GetResourceString("InvalidDatabasePathException"));

         if (!File.Exists(DatabasePath))
            throw new DatabaseFileNotFoundException(ResourceFetcher.GetResourceString("DatabaseFileNotFoundException"));

         // Any open connection is closed before RepairDatabase runs on the file. The same
         // connection object is reopened below.
         if (!IsVerified(_databasePath))
         {
            if (IsConnected && _connection != null)
               _connection.Close();
            RepairDatabase(_databasePath);
         }

         // Only the main connection gets the extra "Max Buffer Size = 256" setting. The
         // string-chain helpers open their own connections from ConnectionString without it.
         if (_connection == null)
         {
            string connectionString = String.Format(ConnectionString + "; Max Buffer Size = 256", DatabasePath);
            _connection = new SqlCeConnection(connectionString);
         }
         if (!IsConnected)
            _connection.Open();
         // Runs the table probes on every successful Connect, not only for new files. It also adds
         // SubPlotNavId to an older Templates table.
         if (IsConnected)
            VerifyTablesExist();
      }

      /// <summary>
      /// Closes any current file, creates a new database file at mapPath, writes the settings row,
      /// then adds the default identifiers. The tables are created by VerifyTablesExist when
      /// Connect runs against the new file. AddDefaultRecords reads the stored Map row back, so
      /// AddMapSettings must come first.
      /// </summary>
      public void CreateMap(String mapPath, Map mapSettings)
      {
         if (IsConnected)
            Disconnect();
         DatabasePath = mapPath;
         CreateNewDatabase(mapPath);
         //Fill the settings in the map table.
         AddMapSettings(mapSettings);
         AddDefaultRecords();
      }

      /// <summary>
      /// Reads Version from the first Map row. Each failure case raises DatabaseVersionException
      /// with its own message: an empty table, a missing Version column (surfacing as
      /// IndexOutOfRangeException from GetOrdinal), a null value, or text not starting with digits,
      /// a dot, and digits.
      /// </summary>
      public string GetVersion()
      {
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand command = CreateCommand(_connection))
         {
            command.CommandType = CommandType.TableDirect;
            command.CommandText = MapTableName;
            using (SqlCeResultSet resultSet = command.ExecuteResultSet(ResultSetOptions.Updatable))
            {
               if (resultSet.ReadFirst())
               {
                  try
                  {
                     int i = resultSet.GetOrdinal("Version");
                     object version = resultSet[i];
                     if (version != DBNull.Value)
                     {
                        string sVersion = version.ToString();
                        //Validate the version number.
                        Regex re = new Regex(@"^\d+\.\d+", RegexOptions.Compiled);
                        Match m = re.Match(sVersion);
                        if (m.Success)
                           return sVersion;
                        throw new DatabaseVersionException("The system database version is invalid.");
                     }
                     throw new DatabaseVersionException("The system database version has not been specified in this database.");
                  }
                  catch (IndexOutOfRangeException)
                  {
                     throw new DatabaseVersionException("The system database version field is not in this database.");
                  }
               }
               throw new DatabaseVersionException("The system database version field is not in the database.");
            }
         }
      }

      /// <summary>
      /// Compares the stored version against 3.1, major part first. Stored "2.9" gives true because
      /// 3 &gt; 2. "3.0" gives true because the majors match and 1 &gt; 0. "3.1" and "4.0" give
      /// false. Any DatabaseVersionException from GetVersion also counts as older.
      /// </summary>
      public bool IsOlderDatabase
      {
         get
         {
            try
            {
               string version = GetVersion();
               string[] tokens = version.Split('.');
               int majorVersion = int.Parse(tokens[0]);
               int minorVersion = int.Parse(tokens[1]);
               if (MapMajorVersion > majorVersion)
                  return true;
               if (MapMajorVersion == majorVersion && MapMinorVersion > minorVersion)
                  return true;
            }
            catch(DatabaseVersionException)
            {
               return true;
            }
            return false;
         }
      }

      /// <summary>
      /// Inserts the Range identifier (sort order 1) and the Row identifier (sort order 2). It adds
      /// StdPlotId, displayed as "Plot" with sort order 3, only when the stored map type is PlotId.
      /// One Identifier object is reused, with each field set before each insert.
      /// </summary>
      public void AddDefaultRecords()
      {
         Identifier identifier = new Identifier()
                                         {
                                            Name = "Range",
                                            DisplayName = "Range",
                                            SortOrder = 1,
                                            Type = Identifier.IdentifierType.Range
                                         };
         AddIdentifierRecord(identifier);
         identifier.Name = "Row";
         identifier.DisplayName = "Row";
         identifier.SortOrder = 2;
         identifier.Type = Identifier.IdentifierType.Row;
         AddIdentifierRecord(identifier);
         // The map type comes from the database rather than a parameter, so the Map row must
         // already exist. Otherwise ReadMapRecord returns null and the Type access fails.
         Map mapSettings = ReadMapRecord();
         if (mapSettings.Type == Map.MapType.PlotId)
         {
            identifier.Name = "StdPlotId";
            identifier.DisplayName = "Plot";
            identifier.SortOrder = 3;
            identifier.Type = Identifier.IdentifierType.StdPlotId;
            AddIdentifierRecord(identifier);
         }
      }
      #endregion

      #region AddRecords
      /// <summary>
      /// Inserts the single Map row from the object's fields. The Version column is then forced to
      /// this code's schema version, so a new file always reports "3.1".
      /// </summary>
      public void AddMapSettings(Map mapSettings)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, MapTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(mapSettings);
               record["Version"] = _mapVersion;
               InsertAndSeekToRecord(resultSet, record);
               UpdateResultSet(resultSet);
            }
         }
      }

      /// <summary>
      /// Shared insert pattern for the Add methods: open the table through a fresh command, fill a
      /// new record from the object, insert it and move to the inserted row, then read the identity
      /// before UpdateResultSet. Here it returns the new IdentId.
      /// </summary>
      public int AddIdentifierRecord(Identifier identifier)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, IdentifiersTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(identifier);
               InsertAndSeekToRecord(resultSet, record);
               // The identity can be read only while the result set sits on the inserted row,
               // which is why this read comes before UpdateResultSet.
               databaseId = (Int32)resultSet["IdentID"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Returns nothing because IdentifierData has no identity column. A second value for the same
      /// plot, sub-plot and identifier breaks the unique index. SavePlotIdentifierData turns that
      /// case into an update.
      /// </summary>
      public void AddIdentifierDataRecord(IdentifierData identifierData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, IdentifierDataTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(identifierData);
               InsertAndSeekToRecord(resultSet, record);
               UpdateResultSet(resultSet);
            }
         }
      }

      /// <summary>
      /// Inserts a navigation row and returns its NavId, which SubMaps.CurrentNavigationId and
      /// Templates.CurrentNavId can then refer to.
      /// </summary>
      public int AddNavigationDataRecord(NavigationData navigationData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, NavigationDataTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(navigationData);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["NavID"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Returns the new PlotId. A plot at a range and row already taken violates the unique
      /// (Range, Row) index. GetPlotRecordId looks a plot up before creating one.
      /// </summary>
      public int AddPlotRecord(Plot plot)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, PlotsTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(plot);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["PlotID"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Builds a chain from the last chunk backwards, so each row can store the id of the row
      /// after it. For chunks A, B, C: C is stored with next 0 and gets id 10, B gets next 10 and
      /// id 11, A gets next 11 and id 12. The method returns 12, the head that GetStringData
      /// follows. An empty array returns 0.
      /// </summary>
      public int AddStringData(String data)
      {
         StringData[] nodeData = data.ToStringDataRecord();
         int prevId = 0;
         for (int i = nodeData.Length - 1; i >= 0; --i)
         {
            nodeData[i].NextStringDataId = prevId;
            prevId = AddStringDataRecord(nodeData[i]);
         }
         return prevId;
      }

      /// <summary>
      /// Inserts one chunk as given, without checking its length or its link, and returns its
      /// StringDataId.
      /// </summary>
      public int AddStringDataRecord(StringData stringData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, StringDataTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(stringData);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["StringDataId"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Returns the new SubPlotId. The object's PlotId must name an existing plot because of the
      /// foreign key; GetSubPlotRecordId sets it before inserting.
      /// </summary>
      public int AddSubPlotRecord(SubPlot subPlot)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, SubPlotsTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(subPlot);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["SubPlotId"];
               UpdateResultSet(resultSet);
            }
         }

         return databaseId;
      }

      /// <summary>
      /// Returns the new SubPlotInfoId. Plots refer to it through their SubPlotInfoId column, which
      /// carries no foreign key.
      /// </summary>
      public int AddSubPlotInfoRecord(SubPlotInfo subPlotInfo)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, SubPlotInfoTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(subPlotInfo);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["SubPlotInfoId"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Returns the new sub-map id, read back through the column name "SubmapID".
      /// </summary>
      public int AddSubMapRecord(SubMap subMap)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, SubMapsTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(subMap);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["SubmapID"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Returns the new TemplateId. A name already in use violates the unique name index.
      /// </summary>
      public int AddTemplateRecord(Template template)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, TemplatesTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(template);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["TemplateID"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Links a trait to a template. Nothing is returned because the table has no identity column,
      /// and a repeated (TemplateId, TraitId, RepId) breaks the unique index.
      /// </summary>
      public void AddTraitTemplateRecord(TraitTemplates traitTemplate)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, TraitTemplatesTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(traitTemplate);
               InsertAndSeekToRecord(resultSet, record);
               UpdateResultSet(resultSet);
            }
         }

      }

      /// <summary>
      /// Returns the new TraitId. A trait name already in use violates the unique name index.
      /// </summary>
      public int AddTraitRecord(Trait trait)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, TraitsTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(trait);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["TraitID"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Returns the new TraitDataId. Plot, sub-plot, RepId and trait must form a new combination
      /// under the unique index. SaveTraitData updates the row instead when it already exists.
      /// </summary>
      public int AddTraitDataRecord(TraitData traitData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, TraitDataTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(traitData);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["TraitDataId"];
               UpdateResultSet(resultSet);
            }
         }
         return databaseId;
      }
      #endregion

      #region DeleteRecords
      /// <summary>
      /// Seeks the unique TraitData index with key values in the index order plot, sub-plot, RepId,
      /// trait, and deletes the first match if any. The field is disposed and cleared whether or
      /// not a row was found. The StringData chain the row pointed to is left as it is.
      /// </summary>
      public void DeleteTraitDataRecord(TraitData traitData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _traitDataResultSet = ExecuteTableDirectResultSet(_connection, TraitDataTableName,
                                                           TraitDataIndexPlotId, DbRangeOptions.Match,
                                                           new object[]
                                                              {
                                                               traitData.PlotId, traitData.SubPlotId,
                                                               traitData.RepId, traitData.TraitId
                                                              });
         if (_traitDataResultSet == null)
            return;
         if (_traitDataResultSet.Read())
            _traitDataResultSet.Delete();
         _traitDataResultSet.Dispose();
         _traitDataResultSet = null;
      }

      /// <summary>
      /// Clears all trait data in two passes. The first walks every TraitData row with a
      /// StringDataId other than 0 and deletes its StringData chain, because no cascade reaches
      /// StringData. The second pass deletes every TraitData row with one statement.
      /// </summary>
      public void DeleteAllTraitDataRecords()
      {
         if (!IsConnected)
            Connect(DatabasePath);

         SqlCeResultSet resultSet =
            ExecuteQueryOnDatabaseResultSet(_connection, new[] {"Select * FROM TraitData WHERE StringDataId <> 0"});
         if (resultSet != null)
         {
            bool gotRows = resultSet.ReadFirst();
            while (gotRows)
            {
               // Position 10 is StringDataId in the TraitData column order.
               DeleteStringData(resultSet.GetInt32(10));
               gotRows = resultSet.Read();
            }
            resultSet.Dispose();
         }
         ExecuteNonQueryOnDatabase(_connection, new[] { "DELETE From TraitData" });
      }

      /// <summary>
      /// Deletes the trait by primary key. The foreign keys cascade the delete to its TraitData and
      /// TraitTemplates rows. The using block disposes the field's result set on every path,
      /// including the early returns.
      /// </summary>
      public void DeleteTrait(Trait trait)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _traitsResultSet = ExecuteTableDirectResultSet(_connection, TraitsTableName, TraitsIndexTraitId,
                                                        DbRangeOptions.Match, new object[] {trait.TraitId});
         using (_traitsResultSet)
         {
            if (_traitsResultSet == null)
               return;

            if (!_traitsResultSet.Read())
               return;
            _traitsResultSet.Delete();
         }
      }

      /// <summary>
      /// Deletes rows of TraitTemplates matching the trait and template. A null RepId leaves RepId
      /// out of the condition, so every repetition of that trait in the template is removed.
      /// Otherwise only the row with that RepId is removed. Any previous TraitTemplates cursor is
      /// disposed first.
      /// </summary>
      public void DeleteTraitTemplate(TraitTemplates traitTemplate)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         String condition;
         // A null RepId cannot be matched with "=" in SQL, so the condition drops the RepId
         // comparison instead of comparing against null.
         if (traitTemplate.RepId.IsNull)
         {
            condition = string.Format("TraitId = {0} AND TemplateId = {1} ",
                                             traitTemplate.TraitId, traitTemplate.TemplateId);
         }
         else
         {
            condition = string.Format("TraitId = {0} AND TemplateId = {1} AND RepId = @repId",
                                             traitTemplate.TraitId, traitTemplate.TemplateId);
         }
         string deleteString = string.Format("Delete FROM {0} WHERE {1}", TraitTemplatesTableName, condition);

         if (_traitTemplatesResultSet != null)
            _traitTemplatesResultSet.Dispose();
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            cmd.CommandText = deleteString;
            // The RepId value goes in as a parameter and is added in both cases. Only the second
            // condition refers to @repId.
            cmd.Parameters.Add("@repId", traitTemplate.RepId);
            try
            {
               _traitTemplatesResultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
            }
            catch (SqlCeException sqlEx)
            {
               DatabaseErrorHandler.ProcessSqlError(sqlEx);
            }
         }
         _traitTemplatesResultSet.Dispose();
         _traitTemplatesResultSet = null;
      }

      /// <summary>
      /// Deletes the template by primary key. Its TraitTemplates rows go with it through the
      /// cascade. A missing template just returns.
      /// </summary>
      public void DeleteTemplate(Template template)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _templatesResultSet = ExecuteTableDirectResultSet(_connection, TemplatesTableName,
                                                           TemplatesIndexTemplateId, DbRangeOptions.Match,
                                                           new object[] { template.TemplateId });
         if (_templatesResultSet == null)
            return;
         if (!_templatesResultSet.Read())
            return;
         _templatesResultSet.Delete();
         _templatesResultSet.Dispose();
         _templatesResultSet = null;
      }

      /// <summary>
      /// Deletes the sub-map found by its database id. A missing row just returns.
      /// </summary>
      public void DeleteSubMap(SubMap subMap)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _subMapsResultSet = ExecuteTableDirectResultSet(_connection, SubMapsTableName,
                                                         SubMapsIndexSubmapId, DbRangeOptions.Match,
                                                         new object[] { subMap.DatabaseId });
         if (_subMapsResultSet == null)
            return;
         if (!_subMapsResultSet.Read())
            return;
         _subMapsResultSet.Delete();
         _subMapsResultSet.Dispose();
         _subMapsResultSet = null;
      }

      /// <summary>
      /// A sub-plot without a positive id is found through its parent PlotId and its position
      /// inside the plot. For example, PlotId 7 at sub range 1 and sub row 2 seeks the unique
      /// (PlotId, SubRange, SubRow) index with 7, 1, 2.
      /// </summary>
      public void DeleteSubPlot(SubPlot subPlot)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (subPlot.SubPlotId <= 0)
         {
            _subPlotsResultSet = ExecuteTableDirectResultSet(_connection, SubPlotsTableName,
                                                             SubPlotsIndexPlotIdRangeRow,
                                                             DbRangeOptions.Match,
                                                             new object[]
                                                                {
                                                                   subPlot.PlotId, subPlot.SubPlotPosition.Range,
                                                                   subPlot.SubPlotPosition.Row
                                                                });
         }
         else
         {
            _subPlotsResultSet = ExecuteTableDirectResultSet(_connection, SubPlotsTableName,
                                                             SubPlotsIndexSubPlotId, DbRangeOptions.Match,
                                                             new object[] { subPlot.SubPlotId });
         }
         if (_subPlotsResultSet == null)
            return;
         if (!_subPlotsResultSet.Read())
            return;
         _subPlotsResultSet.Delete();
         _subPlotsResultSet.Dispose();
         _subPlotsResultSet = null;
      }

      /// <summary>
      /// Deletes a sub-plot layout row, and first deletes the template stored in its
      /// CurrentTemplateId, when that id is positive, together with that template's TraitTemplates
      /// rows through the cascade.
      /// </summary>
      public void DeleteSubPlotInfo(SubPlotInfo subPlotInfo)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _subPlotInfoResultSet = ExecuteTableDirectResultSet(_connection, SubPlotInfoTableName,
                                                             SubPlotInfoIndexSubPlotInfoId, DbRangeOptions.Match,
                                                             new object[] { subPlotInfo.SubPlotInfoId });
         if (_subPlotInfoResultSet == null)
            return;
         if (!_subPlotInfoResultSet.Read())
            return;
         // Position 7 is CurrentTemplateId. A null is treated as 0, meaning no template to remove.
         int templateId = _subPlotInfoResultSet.IsDBNull(7) ? 0 : _subPlotInfoResultSet.GetInt32(7);
         if(templateId > 0)
            DeleteTemplate(new Template(){TemplateId = templateId});

         _subPlotInfoResultSet.Delete();
         _subPlotInfoResultSet.Dispose();
         _subPlotInfoResultSet = null;
      }

      /// <summary>
      /// Deletes a whole chain from the given id, tail first. Each call reads its record, recurses
      /// into the next id, and then deletes its own row. For the chain 12 to 11 to 10, row 10 is
      /// deleted first, then 11, then 12. The recursion depth equals the number of chunks. An id
      /// with no row ends the walk.
      /// </summary>
      public void DeleteStringData(Int32 dataId)
      {
         StringData stringData = ReadStringDataRecord(dataId);
         if (stringData == null)
            return;
         if (stringData.NextStringDataId > 0)
            DeleteStringData(stringData.NextStringDataId);
         _stringDataResultSet = ExecuteTableDirectResultSet(_connection, StringDataTableName,
                                                            StringDataIndexStringId, DbRangeOptions.Match,
                                                            new object[] { dataId });
         if (_stringDataResultSet == null)
            return;
         if (!_stringDataResultSet.Read())
            return;
         _stringDataResultSet.Delete();
         _stringDataResultSet.Dispose();
         _stringDataResultSet = null;
      }

      /// <summary>
      /// A plot without a positive id is looked up by its position through the unique (Range, Row)
      /// index. The delete cascades to the plot's SubPlots, IdentifierData and TraitData rows.
      /// StringData rows those TraitData rows pointed to are not reached by the cascade.
      /// </summary>
      public void DeletePlot(Plot plot)
      {
         if (!IsConnected)
            Connect(DatabasePath);


         if (plot.PlotId <= 0)
         {
            _plotsResultSet = ExecuteTableDirectResultSet(_connection, PlotsTableName, PlotsIndexRangeRow,
                                                          DbRangeOptions.Match,
                                                          new object[] { plot.PlotPosition.Range, plot.PlotPosition.Row });
         }
         else
         {
            _plotsResultSet = ExecuteTableDirectResultSet(_connection, PlotsTableName, PlotsIndexPlotId,
                                                          DbRangeOptions.Match, new object[] { plot.PlotId });
         }
         if (_plotsResultSet == null)
            return;
         if (!_plotsResultSet.Read())
            return;
         _plotsResultSet.Delete();
         _plotsResultSet.Dispose();
         _plotsResultSet = null;
      }

      /// <summary>
      /// Deletes a navigation row by NavId. The foreign key from SubMaps has no cascade, so the
      /// engine rejects the delete while a sub-map still references this row.
      /// </summary>
      public void DeleteNavigationData(NavigationData navigationData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _navigationDataResultSet = ExecuteTableDirectResultSet(_connection, NavigationDataTableName,
                                                                NavigationIndexNavId, DbRangeOptions.Match,
                                                                new object[] { navigationData.NavigationId });
         if (_navigationDataResultSet == null)
            return;
         if (!_navigationDataResultSet.Read())
            return;
         _navigationDataResultSet.Delete();
         _navigationDataResultSet.Dispose();
         _navigationDataResultSet = null;
      }

      /// <summary>
      /// With a positive SubPlotId the unique index selects exactly one sub-plot value. Otherwise
      /// the (PlotId, IdentId) index is used, which can match values from several sub-plots of the
      /// plot, and only the first row read is deleted.
      /// </summary>
      public void DeleteIdentifierData(IdentifierData identifierData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (identifierData.SubPlotId > 0)
         {
            _identifierDataResultSet = ExecuteTableDirectResultSet(_connection, IdentifierDataTableName,
                                                                   IdentifierDataIndexSubPlot,
                                                                   DbRangeOptions.Match,
                                                                   new object[]
                                                                      {
                                                                         identifierData.PlotId, identifierData.SubPlotId,
                                                                         identifierData.IdentifierId
                                                                      });
         }
         else
         {
            _identifierDataResultSet = ExecuteTableDirectResultSet(_connection, IdentifierDataTableName,
                                                                   IdentifierDataIndexPlot, DbRangeOptions.Match,
                                                                   new object[]
                                                                      {
                                                                         identifierData.PlotId,
                                                                         identifierData.IdentifierId
                                                                      });
         }

         if (_identifierDataResultSet == null)
            return;
         if (!_identifierDataResultSet.Read())
            return;
         _identifierDataResultSet.Delete();
         _identifierDataResultSet.Dispose();
         _identifierDataResultSet = null;
      }

      /// <summary>
      /// Deletes the identifier by IdentId, which cascades to every IdentifierData row holding its
      /// values.
      /// </summary>
      public void DeleteIdentifier(Identifier identifier)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _identifiersResultSet = ExecuteTableDirectResultSet(_connection, IdentifiersTableName,
                                                             IdentifiersIndexName, DbRangeOptions.Match,
                                                             new object[] { identifier.DatabaseId });
         if (_identifiersResultSet == null)
            return;
         if (!_identifiersResultSet.Read())
            return;

         _identifiersResultSet.Delete();
         _identifiersResultSet.Dispose();
         _identifiersResultSet = null;
      }
      #endregion

      #region UpdateRecords

      /// <summary>
      /// Finds the row by TraitDataId and overwrites only its value columns: Type, Exported,
      /// SequenceNumber, NumericData, DateData and StringDataId. Plot, trait, RepId and sub-plot
      /// stay as stored. A missing row raises RecordNotFoundException. The cursor is always
      /// disposed in the finally block.
      /// </summary>
      public void UpdateTraitDataRecord(TraitData newTraitData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newTraitData == null)
            throw new ArgumentNullException("newTraitData", "Can not be null");
         if (newTraitData.TraitDataId <= 0)
            throw new ArgumentOutOfRangeException("traitDataId", "must be greater than zero.");
         ReadTraitData(newTraitData.TraitDataId);
         if ((_traitDataResultSet == null) || (!_traitDataResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         // Positions 5 to 10 follow the TraitData column order: Type, Exported, SequenceNumber,
         // NumericData, DateData, StringDataId.
         _traitDataResultSet.SetInt16(5, Convert.ToInt16(newTraitData.Type));
         _traitDataResultSet.SetBoolean(6, Convert.ToBoolean(newTraitData.Exported));
         _traitDataResultSet.SetInt32(7, newTraitData.SequenceNumber);
         _traitDataResultSet.SetSqlDouble(8, newTraitData.NumericData);
         _traitDataResultSet.SetSqlDateTime(9, newTraitData.DateData);
         _traitDataResultSet.SetInt32(10, newTraitData.StringDataId);
         try
         {
            _traitDataResultSet.Update();
         }
         catch (SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _traitDataResultSet.Dispose();
            _traitDataResultSet = null;
         }
      }

      /// <summary>
      /// Rewrites every trait column except TraitId, by position 1 to 9. Renaming a trait to a name
      /// held by another trait violates the unique name index, and that SqlCeException goes to
      /// ProcessSqlError.
      /// </summary>
      public void UpdateTrait(Trait newTrait)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newTrait == null)
            throw new ArgumentNullException("newTrait", "Can not be null");
         if (newTrait.TraitId <= 0)
            throw new ArgumentOutOfRangeException("TraitId", "must be greater than zero.");
         ReadTrait(newTrait.TraitId);
         if ((_traitsResultSet == null) || (!_traitsResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         _traitsResultSet.SetString(1, newTrait.Name);
         _traitsResultSet.SetString(2, newTrait.Description);
         _traitsResultSet.SetInt16(3, Convert.ToInt16(newTrait.Type));
         _traitsResultSet.SetInt16(4, newTrait.Length);
         _traitsResultSet.SetInt16(5, newTrait.Precision);
         _traitsResultSet.SetBoolean(6, Convert.ToBoolean(newTrait.Repetitive));
         _traitsResultSet.SetInt16(7, Convert.ToInt16(newTrait.DataSource));
         _traitsResultSet.SetString(8, Convert.ToString(newTrait.DefaultValue));
         _traitsResultSet.SetBoolean(9, Convert.ToBoolean(newTrait.SystemTrait));
         try
         {
            _traitsResultSet.Update();
         }
         catch (SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _traitsResultSet.Dispose();
            _traitsResultSet = null;
         }
      }


      /// <summary>
      /// Locates the row through ReadTraitTemplate. A null RepId there means no RepId filter, so
      /// the first row of that trait in the template, by SortOrder, is the one updated. Only
      /// SortOrder, Visible and Editable change.
      /// </summary>
      public void UpdateTraitTemplate(TraitTemplates newTraitTemplate)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newTraitTemplate == null)
            throw new ArgumentNullException("newTraitTemplate", "Can not be null");
         if (newTraitTemplate.TemplateId <= 0)
            throw new ArgumentOutOfRangeException("TemplateId", "must be greater than zero.");
         if (newTraitTemplate.TraitId <= 0)
            throw new ArgumentOutOfRangeException("TraitId", "must be greater than zero.");
         ReadTraitTemplate(newTraitTemplate.TemplateId, newTraitTemplate.TraitId, newTraitTemplate.RepId);
         if ((_traitTemplatesResultSet == null) || (!_traitTemplatesResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         _traitTemplatesResultSet.SetInt32(3, newTraitTemplate.SortOrder);
         _traitTemplatesResultSet.SetBoolean(4, Convert.ToBoolean(newTraitTemplate.Visible));
         _traitTemplatesResultSet.SetBoolean(5, Convert.ToBoolean(newTraitTemplate.Editable));
         try
         {
            _traitTemplatesResultSet.Update();
         }
         catch (SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _traitTemplatesResultSet.Dispose();
            _traitTemplatesResultSet = null;
         }
      }

      /// <summary>
      /// Overwrites positions 1 to 6 (name, description, next sequence number, current navigation,
      /// current sub-map, sub-plot navigation). The SubPlotNavId column must exist, which
      /// VerifyTablesExist ensures for older files.
      /// </summary>
      public void UpdateTemplate(Template newTemplate)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newTemplate == null)
            throw new ArgumentNullException("newTemplate", "Can not be null");
         if (newTemplate.TemplateId <= 0)
            throw new ArgumentOutOfRangeException("TemplateId", "must be greater than zero.");
         ReadTemplate(newTemplate.TemplateId);
         if ((_templatesResultSet == null) || (!_templatesResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         _templatesResultSet.SetString(1, newTemplate.Name);
         _templatesResultSet.SetString(2, newTemplate.Description);
         _templatesResultSet.SetInt32(3, newTemplate.NextSequenceNumber);
         _templatesResultSet.SetInt32(4, newTemplate.CurrentNavigationId);
         _templatesResultSet.SetInt32(5, newTemplate.CurrentSubMapId);
         _templatesResultSet.SetInt32(6, newTemplate.SubPlotNavId);
         try
         {
            _templatesResultSet.Update();
         }
         catch(SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _templatesResultSet.Dispose();
            _templatesResultSet = null;
         }
      }

      /// <summary>
      /// Unlike the positional updates, this one fills the matched row from the object through
      /// Fill. When no row has that id, nothing is written and no exception is raised.
      /// </summary>
      public void UpdateSubMap(SubMap newSubMap)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newSubMap == null)
            throw new ArgumentNullException("newSubMap", "Can not be null");
         if (newSubMap.DatabaseId <= 0)
            throw new ArgumentOutOfRangeException("SubMapId", "must be greater than zero.");
         using (SqlCeCommand command = CreateCommand(_connection))
         {
            SqlCeResultSet resultSet = GetMatchingResultSet(command, SubMapsTableName, SubMapsIndexSubmapId,
                                                            new object[] {newSubMap.DatabaseId});
            try
            {
               if (resultSet.Read())
               {
                  resultSet.Fill(newSubMap);
                  UpdateResultSet(resultSet);
               }
            }
            finally
            {
               if (resultSet != null) resultSet.Dispose();
            }
         }
      }

      /// <summary>
      /// Fills the matched SubPlotInfo row from the object. A missing id changes nothing and is not
      /// reported.
      /// </summary>
      public void UpdateSubPlotInfo(SubPlotInfo newSubPlotInfo)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newSubPlotInfo == null)
            throw new ArgumentNullException("newSubPlotInfo", "Can not be null");
         if (newSubPlotInfo.SubPlotInfoId <= 0)
            throw new ArgumentOutOfRangeException("SubPlotInfoId", "must be greater than zero.");
         using (SqlCeCommand command = CreateCommand(_connection))
         {
            SqlCeResultSet resultSet = GetMatchingResultSet(command, SubPlotInfoTableName,
                                                            SubPlotInfoIndexSubPlotInfoId,
                                                            new object[] { newSubPlotInfo.SubPlotInfoId });
            try
            {
               if (resultSet.Read())
               {
                  resultSet.Fill(newSubPlotInfo);
                  UpdateResultSet(resultSet);
               }
            }
            finally
            {

               if (resultSet != null) resultSet.Dispose();
            }
         }
      }

      /// <summary>
      /// Fills the matched SubPlots row from the object. A missing id changes nothing and is not
      /// reported.
      /// </summary>
      public void UpdateSubPlot(SubPlot newSubPlot)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newSubPlot == null)
            throw new ArgumentNullException("newSubPlot", "Can not be null");
         if (newSubPlot.SubPlotId <= 0)
            throw new ArgumentOutOfRangeException("SubPlotId", "must be greater than zero.");
         using (SqlCeCommand command = CreateCommand(_connection))
         {
            SqlCeResultSet resultSet = GetMatchingResultSet(command, SubPlotsTableName, SubPlotsIndexSubPlotId,
                                                            new object[] { newSubPlot.SubPlotId });
            try
            {

               if (resultSet.Read())
               {
                  resultSet.Fill(newSubPlot);
                  UpdateResultSet(resultSet);
               }
            }
            finally
            {
               if (resultSet != null) resultSet.Dispose();
            }
         }
      }

      /// <summary>
      /// Rewrites one chunk's text and its link to the next chunk. Neither the chunk length nor the
      /// rest of the chain is checked, so the caller keeps the chain consistent.
      /// </summary>
      public void UpdateStringData(StringData newStringData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newStringData == null)
            throw new ArgumentNullException("newSubPlot", "Can not be null");
         if (newStringData.StringDataId <= 0)
            throw new ArgumentOutOfRangeException("StringDataId", "must be greater than zero.");
         ReadStringData(newStringData.StringDataId);
         if ((_stringDataResultSet == null) || (!_stringDataResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         _stringDataResultSet.SetString(1, newStringData.Data);
         _stringDataResultSet.SetInt32(2, newStringData.NextStringDataId);
         try
         {
            _stringDataResultSet.Update();
         }
         catch(SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _stringDataResultSet.Dispose();
            _stringDataResultSet = null;
         }
      }

      /// <summary>
      /// Fills the matched Plots row from the object. Moving it onto a range and row held by
      /// another plot violates the unique index.
      /// </summary>
      public void UpdatePlot(Plot newPlot)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newPlot == null)
            throw new ArgumentNullException("newPlot", "Can not be null");
         if (newPlot.PlotId <= 0)
            throw new ArgumentOutOfRangeException("PlotId", "must be greater than zero.");
         using (SqlCeCommand command = CreateCommand(_connection))
         {
            SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotsTableName, PlotsIndexPlotId,
                                                            new object[] { newPlot.PlotId });
            try
            {

               if (resultSet.Read())
               {
                  resultSet.Fill(newPlot);
                  UpdateResultSet(resultSet);
               }
            }
            finally
            {

               if (resultSet != null) resultSet.Dispose();
            }
         }
      }

      /// <summary>
      /// Overwrites navigation positions 1 to 9, with enum values stored as small integers. A
      /// missing NavId raises RecordNotFoundException.
      /// </summary>
      public void UpdateNavigationData(NavigationData newNavigationData)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newNavigationData == null)
            throw new ArgumentNullException("newNavigationData", "Can not be null");
         if (newNavigationData.NavigationId <= 0)
            throw new ArgumentOutOfRangeException("NavigationId", "must be greater than zero.");
         ReadNavigationData(newNavigationData.NavigationId);
         if ((_navigationDataResultSet == null) || (!_navigationDataResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         _navigationDataResultSet.SetInt16(1, Convert.ToInt16(newNavigationData.Type));
         _navigationDataResultSet.SetInt32(2, newNavigationData.NumberOfObservors);
         _navigationDataResultSet.SetInt16(3, Convert.ToInt16(newNavigationData.CurrentPrimaryDirection));
         _navigationDataResultSet.SetInt16(4, Convert.ToInt16(newNavigationData.CurrentSecondaryDirection));
         _navigationDataResultSet.SetInt32(5, newNavigationData.CurrentPlotId);
         _navigationDataResultSet.SetInt32(6, newNavigationData.StartingPlotId);
         _navigationDataResultSet.SetInt32(7, newNavigationData.CurrentPrimaryObserverPlotId);
         _navigationDataResultSet.SetInt16(8, Convert.ToInt16(newNavigationData.StartingPrimaryDirection));
         _navigationDataResultSet.SetInt16(9, Convert.ToInt16(newNavigationData.StartingSecondaryDirection));
         try
         {
            _navigationDataResultSet.Update();
         }
         catch (SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _navigationDataResultSet.Dispose();
            _navigationDataResultSet = null;
         }
      }

      /// <summary>
      /// Rewrites every Map column except Version, by position 1 to 24, on the first row of the
      /// table. Because Name is the primary key, this renames the map in place.
      /// </summary>
      public void UpdateMap(Map newMap)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newMap == null)
            throw new ArgumentNullException("newMap", "Can not be null");
         ReadMap();
         if ((_mapResultSet == null) || (!_mapResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         _mapResultSet.SetString(1, newMap.Name);
         _mapResultSet.SetString(2, newMap.Description);
         _mapResultSet.SetInt16(3, Convert.ToInt16(newMap.Type));
         _mapResultSet.SetInt32(4, newMap.MapSize.RowsWide);
         _mapResultSet.SetInt32(5, newMap.MapSize.RangesDeep);
         _mapResultSet.SetInt32(6, newMap.RowIncrement);
         _mapResultSet.SetInt32(7, newMap.RangeIncrement);
         _mapResultSet.SetInt32(8, newMap.StartPlotPosition.Range);
         _mapResultSet.SetInt32(9, newMap.StartPlotPosition.Row);
         _mapResultSet.SetInt32(10, newMap.PlotsPerRep);
         _mapResultSet.SetInt32(11, newMap.StartingPlotIdentifier);
         _mapResultSet.SetInt32(12, newMap.RepIncrement);
         _mapResultSet.SetInt32(13, newMap.PlotIncrement);
         _mapResultSet.SetInt16(14, Convert.ToInt16(newMap.MapLayoutPattern));
         _mapResultSet.SetInt16(15, Convert.ToInt16(newMap.MapPatternDirection));
         _mapResultSet.SetSqlDouble(16, newMap.BaseLeftLatitude);
         _mapResultSet.SetSqlDouble(17, newMap.BaseLeftLongitude);
         _mapResultSet.SetSqlDouble(18, newMap.BaseRightLatitude);
         _mapResultSet.SetSqlDouble(19, newMap.BaseRightLongitude);
         _mapResultSet.SetSqlDouble(20, newMap.PlotWidth);
         _mapResultSet.SetSqlDouble(21, newMap.PlotDepth);
         _mapResultSet.SetSqlDouble(22, newMap.AlleyDepth);
         _mapResultSet.SetString(23, newMap.ActivationCode);
         _mapResultSet.SetString(24, newMap.RegistrationNumber);
         try
         {
            _mapResultSet.Update();
         }
         catch (SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _mapResultSet.Dispose();
            _mapResultSet = null;
         }
      }

      /// <summary>
      /// The row is found with the plot, sub-plot and identifier from the object. A positive
      /// SubPlotId hits exactly one row; otherwise the first (PlotId, IdentId) match is updated.
      /// Only positions 3 to 5 (numeric, date and string id) are written.
      /// </summary>
      public void UpdateIdentifierData(IdentifierData newIdentifierData)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         if (newIdentifierData == null)
            throw new ArgumentNullException("newIdentifierData", "Can not be null");
         if (newIdentifierData.IdentifierId <= 0)
            throw new ArgumentOutOfRangeException("IdentifierId", "must be greater than zero.");
         ReadIdentifierDataInPlot(newIdentifierData.PlotId, newIdentifierData.SubPlotId, newIdentifierData.IdentifierId);
         if ((_identifierDataResultSet == null) || (!_identifierDataResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         
         _identifierDataResultSet.SetSqlDouble(3, newIdentifierData.NumericData);
         _identifierDataResultSet.SetSqlDateTime(4, newIdentifierData.DateData);
         _identifierDataResultSet.SetInt32(5, newIdentifierData.StringDataId);
         try
         {
            _identifierDataResultSet.Update();
         }
         catch (SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _identifierDataResultSet.Dispose();
            _identifierDataResultSet = null;
         }
      }

      /// <summary>
      /// Rewrites name, display name, type and sort order of the identifier found by DatabaseId. A
      /// missing id raises RecordNotFoundException.
      /// </summary>
      public void UpdateIdentifier(Identifier newIdentifier)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (newIdentifier == null)
            throw new ArgumentNullException("newIdentifier", "Can not be null");
         if (newIdentifier.DatabaseId <= 0)
            throw new ArgumentOutOfRangeException("IdentifierId", "must be greater than zero.");
         ReadIdentifier(newIdentifier.DatabaseId);
         if ((_identifiersResultSet == null) || (!_identifiersResultSet.ReadFirst()))
            throw new RecordNotFoundException("No record found.");
         _identifiersResultSet.SetString(1, newIdentifier.Name);
         _identifiersResultSet.SetString(2, newIdentifier.DisplayName);
         _identifiersResultSet.SetInt16(3, Convert.ToInt16(newIdentifier.Type));
         _identifiersResultSet.SetInt32(4, newIdentifier.SortOrder);
         try
         {
            _identifiersResultSet.Update();
         }
         catch (SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _identifiersResultSet.Dispose();
            _identifiersResultSet = null;
         }
      }

      /// <summary>
      /// Changes only SortOrder on the first TraitTemplates row matched by ReadTraitTemplate, which
      /// returns the shared field. SqlCeExceptions go to ProcessSqlError.
      /// InvalidOperationExceptions are logged and rethrown.
      /// </summary>
      public void UpdateTraitTemplateSortOrder(int templateId, int traitId, SqlDateTime repId, int sortOrder)
      {
         SqlCeResultSet resultSet = null;
         try
         {
            resultSet = ReadTraitTemplate(templateId, traitId, repId);
            if (resultSet.ReadFirst())
            {
               resultSet.SetInt32(3, sortOrder);
               resultSet.Update();
            }
            else
            {
               throw new
                  RecordNotFoundException("No record found.");
            }
         }
         catch (SqlCeException ex)
         {
            DatabaseErrorHandler.ProcessSqlError(ex);
         }
         catch(InvalidOperationException ex)
         {
            DatabaseErrorHandler.LogError("InvalidOperationException", ex.Message, ex.StackTrace);
            throw;
         }
         finally
         {
            if (resultSet != null)
               resultSet.Dispose();
         }
      }
      #endregion

      #region Disconnect
      /// <summary>
      /// Closes and drops the main connection, then disposes each cached per-table result set so
      /// that none outlives it. A later data call reconnects through Connect(DatabasePath), because
      /// DatabasePath is kept.
      /// </summary>
      public void Disconnect()
      {
         if (_connection != null)
         {
            _connection.Close();
            _connection.Dispose();
            _connection = null;
         }
         if (_identifierDataResultSet != null)
         {
            _identifierDataResultSet.Dispose();
            _identifierDataResultSet = null;
         }
         if (_traitTemplatesResultSet != null)
         {
            _traitTemplatesResultSet.Dispose();
            _traitTemplatesResultSet = null;
         }
         if (_traitsResultSet != null)
         {
            _traitsResultSet.Dispose();
            _traitsResultSet = null;
         }
         if (_templatesResultSet != null)
         {
            _templatesResultSet.Dispose();
            _templatesResultSet = null;
         }
         if (_subPlotsResultSet != null)
         {
            _subPlotsResultSet.Dispose();
            _subPlotsResultSet = null;
         }
         if (_subPlotInfoResultSet != null)
         {
             _subPlotInfoResultSet.Dispose();
             _subPlotInfoResultSet = null;
         }
         if (_subMapsResultSet != null)
         {
            _subMapsResultSet.Dispose();
            _subMapsResultSet = null;
         }
         if (_stringDataResultSet != null)
         {
            _stringDataResultSet.Dispose();
            _stringDataResultSet = null;
         }
         if (_plotsResultSet != null)
         {
            _plotsResultSet.Dispose();
            _plotsResultSet = null;
         }
         if (_navigationDataResultSet != null)
         {
            _navigationDataResultSet.Dispose();
            _navigationDataResultSet = null;
         }
         if (_mapResultSet != null)
         {
            _mapResultSet.Dispose();
            _mapResultSet = null;
         }
         if (_identifiersResultSet != null)
         {
            _identifiersResultSet.Dispose();
            _identifiersResultSet = null;
         }
         if (_identifierDataResultSet != null)
         {
            _identifierDataResultSet.Dispose();
            _identifiersResultSet = null;
         }
         GC.Collect();
      }
      #endregion

      #region Read Records

      /// <summary>
      /// Reserves a sequence number from a template: it returns the stored NextSequenceNum and
      /// writes back that value plus one. A template storing 5 returns 5 and leaves 6. A missing
      /// template raises DatabaseException.
      /// </summary>
      public int GetNextTemplateSequenceNumber(int templateId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (templateId <= 0)
            throw new ArgumentOutOfRangeException("templateId", "must be greater than zero.");

         ReadTemplate(templateId);
         if (_templatesResultSet == null || !_templatesResultSet.ReadFirst())
            throw new DatabaseException("Template does not exist or is corrupted.");

         // Position 3 is NextSequenceNum in the Templates column order.
         int nextSequenceNumber = _templatesResultSet.GetInt32(3);
         _templatesResultSet.SetInt32(3, nextSequenceNumber + 1);
         try
         {
            _templatesResultSet.Update();
         }
         catch (SqlCeException sqlEx)
         {
            DatabaseErrorHandler.ProcessSqlError(sqlEx);
         }
         finally
         {
            _templatesResultSet.Dispose();
            _templatesResultSet = null;
         }
         return nextSequenceNumber;
      }

      /// <summary>
      /// Seeks Identifiers by IdentId. The set is stored in the shared field that UpdateIdentifier
      /// and ReadIdentifierRecord read after this call.
      /// </summary>
      public SqlCeResultSet ReadIdentifier(int identifierId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _identifiersResultSet = ExecuteTableDirectResultSet(_connection, IdentifiersTableName, IdentifiersIndexName,
                                                             DbRangeOptions.Match, new object[] { identifierId });
         return _identifiersResultSet;
      }

      /// <summary>
      /// Returns every identifier ordered by SortOrder, as a new result set that the caller
      /// disposes, as GetIdentifersAsList does.
      /// </summary>
      public SqlCeResultSet ReadIdentifiersInSortOrder()
      {
         if (!IsConnected)
            Connect(DatabasePath);
         string selectString = string.Format("SELECT {0} FROM {1} ORDER BY {2}", "*", IdentifiersTableName, "SortOrder");
         SqlCeResultSet resultSet =
            ExecuteQueryOnDatabaseResultSet(_connection, new[] { selectString });
         return resultSet;
      }


      /// <summary>
      /// Opens the whole Identifiers table in the shared field, disposing any earlier cursor held
      /// there first.
      /// </summary>
      public SqlCeResultSet ReadIdentifiers()
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (_identifiersResultSet != null)
         {
            _identifiersResultSet.Dispose();
            _identifiersResultSet = null;
         }
         _identifiersResultSet = ExecuteTableDirectResultSet(_connection, IdentifiersTableName);
         return _identifiersResultSet;
      }


      /// <summary>
      /// Returns an Identifier built from the matching row. A null DisplayName falls back to Name.
      /// When no row matches, a default Identifier is returned rather than null. The shared cursor
      /// is disposed and cleared before returning.
      /// </summary>
      public Identifier ReadIdentifierRecord(int identifierId)
      {
         ReadIdentifier(identifierId);
         Identifier id = new Identifier();
         if (_identifiersResultSet.ReadFirst())
         {
            id.DatabaseId = _identifiersResultSet.GetInt32(0);
            id.Name = _identifiersResultSet.GetString(1);
            id.DisplayName = (_identifiersResultSet.IsDBNull(2) ? id.Name : _identifiersResultSet.GetString(2));
            id.Type = (Identifier.IdentifierType)_identifiersResultSet.GetInt16(3);
            id.SortOrder = _identifiersResultSet.GetInt32(4);
         }

         if (_identifiersResultSet != null)
         {
            _identifiersResultSet.Dispose();
            _identifiersResultSet = null;
         }
         return id;
      }


      /// <summary>
      /// Returns the first IdentifierData row chosen by ReadIdentifierDataInPlot, or null when none
      /// matches. On a match the shared cursor is disposed.
      /// </summary>
      public IdentifierData ReadIdentifierDataRecord(int plotId, int subPlotId, int identiferId)
      {
         _identifierDataResultSet = ReadIdentifierDataInPlot(plotId, subPlotId, identiferId);
         if (!_identifierDataResultSet.ReadFirst())
            return null;
         IdentifierData id = _identifierDataResultSet.ToIdentifierDataRecord();
         if (_identifierDataResultSet != null)
         {
            _identifierDataResultSet.Dispose();
            _identifierDataResultSet = null;
         }
         return id;
      }

      /// <summary>
      /// Chooses the index and key prefix from which ids are positive. Both positive: the one value
      /// for that sub-plot and identifier. Sub-plot only: all values of that sub-plot. Identifier
      /// only: that identifier's values across the plot and its sub-plots. Neither: every value
      /// stored for the plot, sub-plots included. For example (5, 0, 0) returns all of plot 5.
      /// </summary>
      public SqlCeResultSet ReadIdentifierDataInPlot(int plotId, int subPlotId, int identifierId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (subPlotId > 0 && identifierId > 0)
         {
            _identifierDataResultSet = ExecuteTableDirectResultSet(_connection, IdentifierDataTableName,
                                                                   IdentifierDataIndexSubPlot,
                                                                   DbRangeOptions.Match,
                                                                   new object[] { plotId, subPlotId, identifierId });
         }
         else if (subPlotId > 0 && identifierId <= 0)
         {
            _identifierDataResultSet = ExecuteTableDirectResultSet(_connection, IdentifierDataTableName,
                                                                   IdentifierDataIndexSubPlot, DbRangeOptions.Match,
                                                                   new object[] { plotId, subPlotId });
         }
         else if (identifierId <= 0)
         {
            _identifierDataResultSet = ExecuteTableDirectResultSet(_connection, IdentifierDataTableName,
                                                                   IdentifierDataIndexPlot, DbRangeOptions.Match,
                                                                   new object[] { plotId });
         }
         else
         {
            _identifierDataResultSet = ExecuteTableDirectResultSet(_connection, IdentifierDataTableName,
                                                                   IdentifierDataIndexPlot, DbRangeOptions.Match,
                                                                   new object[] { plotId, identifierId });
         }
         return _identifierDataResultSet;
      }

      /// <summary>
      /// Starts a walk over every identifier value of the plot, or of the sub-plot when subPlotId
      /// is positive. The shared cursor stays open for ReadNextIdentifierDataInPlot.
      /// </summary>
      public IdentifierData ReadFirstIdentifierDataInPlot(int plotId, int subPlotId)
      {
         ReadIdentifierDataInPlot(plotId, subPlotId, 0);
         if (!_identifierDataResultSet.ReadFirst())
            return null;
         IdentifierData id = _identifierDataResultSet.ToIdentifierDataRecord();
         return id;
      }

      /// <summary>
      /// Advances the cursor opened by ReadFirstIdentifierDataInPlot. At the end it disposes the
      /// cursor and returns null.
      /// </summary>
      public IdentifierData ReadNextIdentifierDataInPlot()
      {
         if (_identifierDataResultSet == null)
            throw new ArgumentNullException("_identifierDataResultSet", "Must call ReadIdentifierDataInPlotResultSet first.");
         if (!_identifierDataResultSet.Read())
         {
            _identifierDataResultSet.Dispose();
            return null;
         }
         IdentifierData id = _identifierDataResultSet.ToIdentifierDataRecord();
         return id;
      }

      /// <summary>
      /// Seeks Plots by PlotId into the shared field, for ReadPlotRecord and for callers that read
      /// it directly.
      /// </summary>
      public SqlCeResultSet ReadPlot(int plotId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _plotsResultSet = ExecuteTableDirectResultSet(_connection, PlotsTableName, PlotsIndexPlotId,
                                                       DbRangeOptions.Match, new object[] { plotId });
         return _plotsResultSet;
      }

      /// <summary>
      /// Returns the plot with this PlotId, or null when there is none. On a match the shared
      /// cursor is disposed and cleared.
      /// </summary>
      public Plot ReadPlotRecord(int plotId)
      {
         ReadPlot(plotId);
         if (_plotsResultSet == null)
            return null;
         if (!_plotsResultSet.ReadFirst())
            return null;
         Plot plot = _plotsResultSet.ToPlotRecord();
         _plotsResultSet.Dispose();
         _plotsResultSet = null;
         return plot;
      }


      /// <summary>
      /// Looks a plot up by grid position through the unique (Range, Row) index, returning null
      /// when the cell has no plot.
      /// </summary>
      public Plot ReadPlotRecord(int range, int row)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _plotsResultSet = ExecuteTableDirectResultSet(_connection, PlotsTableName, PlotsIndexRangeRow,
                                                       DbRangeOptions.Match, new object[] { range, row });
         if (_plotsResultSet == null)
            return null;
         if (!_plotsResultSet.ReadFirst())
            return null;
         Plot plot = _plotsResultSet.ToPlotRecord();
         _plotsResultSet.Dispose();
         _plotsResultSet = null;
         return plot;
      }

      /// <summary>
      /// Finds a plot by its StdPlotId with a text query. If several plots share the value, the
      /// first row returned wins; null means none.
      /// </summary>
      public Plot ReadPlotRecordByStdPlotId(int id)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         string selectString = string.Format("SELECT * FROM Plots where StdPlotId = {0}", id);
         SqlCeResultSet resultSet =
            ExecuteQueryOnDatabaseResultSet(_connection, new[] { selectString });
         if (resultSet == null)
            return null;
         if (!resultSet.ReadFirst())
            return null;
         var plot = resultSet.ToPlotRecord();
         resultSet.Dispose();
         return plot;
      }


      /// <summary>
      /// Returns the PlotId at the plot's range and row, also copying the stored status into the
      /// plot object. When the cell is empty and createIfMissing is set, it inserts the plot and
      /// returns the new id. Otherwise it returns 0.
      /// </summary>
      public Int32 GetPlotRecordId(Plot plot, bool createIfMissing)
      {
         Int32 id = 0;

         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetMatchingResultSet(cmd, PlotsTableName, PlotsIndexRangeRow,
                                                                   new object[]
                                                                      {plot.PlotPosition.Range, plot.PlotPosition.Row}))
            {
               if (resultSet.Read())
               {
                  id = (Int32) resultSet["PlotID"];

                  int status = Convert.ToInt32(resultSet["Status"]);
                  plot.PlotStatus = (Plot.Status)status;
               }
               else if (createIfMissing)
               {
                  SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
                  record.Fill(plot);
                  // The insert positions on the new row so the identity PlotID can be read before
                  // the change is saved.
                  resultSet.Insert(record, DbInsertOptions.PositionOnInsertedRow);
                  id = (Int32) resultSet["PlotID"];
                  UpdateResultSet(resultSet);
               }
            }
         }
         return id;
      }

      /// <summary>
      /// Resolves the parent plot first, creating it if allowed, then the sub-plot at its position
      /// inside that plot. A found sub-plot copies its status into the object. A missing one is
      /// inserted when createIfMissing is set. It returns 0 when the plot or the sub-plot is absent
      /// and not created.
      /// </summary>
      public Int32 GetSubPlotRecordId(Plot plot, SubPlot subPlot, bool createIfMissing)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         int subPlotId = 0;
         int plotId = GetPlotRecordId(plot, createIfMissing);
         if (plotId > 0)
         {
            using (SqlCeCommand cmd = CreateCommand(_connection))
            {
               using (SqlCeResultSet resultSet = GetMatchingResultSet(cmd, SubPlotsTableName,
                                                                      SubPlotsIndexPlotIdRangeRow,
                                                                      new object[]
                                                                         {
                                                                            plotId,
                                                                            subPlot.SubPlotPosition.Range,
                                                                            subPlot.SubPlotPosition.Row
                                                                         }))
               {
                  if (resultSet.Read())
                  {
                     subPlotId = (Int32) resultSet["SubPlotId"];
                     subPlot.PlotStatus = (Plot.Status)Convert.ToInt32(resultSet["Status"]);
                  }
                  else if (createIfMissing)
                  {
                     // The new sub-plot must carry the resolved parent id before Fill so the
                     // foreign key points at a plot that exists.
                     subPlot.PlotId = plotId;
                     SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
                     record.Fill(subPlot);
                     resultSet.Insert(record, DbInsertOptions.PositionOnInsertedRow);
                     subPlotId = (Int32) resultSet["SubPlotId"];
                     UpdateResultSet(resultSet);
                  }
               }
            }
         }
         return subPlotId;
      }

      /// <summary>
      /// Opens the whole Map table into the shared field. Callers read its first row as the map
      /// settings.
      /// </summary>
      public SqlCeResultSet ReadMap()
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _mapResultSet = ExecuteTableDirectResultSet(_connection, MapTableName);
         return _mapResultSet;
      }

      /// <summary>
      /// Returns the first Map row as a Map object, or null for an empty table.
      /// </summary>
      public Map ReadMapRecord()
      {
         ReadMap();
         if (_mapResultSet == null)
            return null;
         if (!_mapResultSet.ReadFirst())
            return null;
         Map map = _mapResultSet.ToMapRecord();
         _mapResultSet.Dispose();
         _mapResultSet = null;
         return map;
      }

      /// <summary>
      /// Seeks NavigationData by NavId into the shared field used by UpdateNavigationData.
      /// </summary>
      public SqlCeResultSet ReadNavigationData(int id)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _navigationDataResultSet = ExecuteTableDirectResultSet(_connection, NavigationDataTableName,
                                                                NavigationIndexNavId, DbRangeOptions.Match,
                                                                new object[] { id });
         return _navigationDataResultSet;
      }

      /// <summary>
      /// Returns the navigation row with this id, or null, and disposes the shared cursor on a
      /// match.
      /// </summary>
      public NavigationData ReadNavigationDataRecord(int navId)
      {
         ReadNavigationData(navId);
         if (_navigationDataResultSet == null)
            return null;
         if (!_navigationDataResultSet.ReadFirst())
            return null;
         NavigationData navigationData = _navigationDataResultSet.ToNavigationDataRecord();
         _navigationDataResultSet.Dispose();
         _navigationDataResultSet = null;
         return navigationData;
      }


      /// <summary>
      /// Seeks one StringData chunk by id into the shared field.
      /// </summary>
      public SqlCeResultSet ReadStringData(int stringDataId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _stringDataResultSet = ExecuteTableDirectResultSet(_connection, StringDataTableName, StringDataIndexStringId,
                                                            DbRangeOptions.Match, new object[] { stringDataId });
         return _stringDataResultSet;

      }

      /// <summary>
      /// Returns one chunk, not a whole chain, or null when the id has no row.
      /// </summary>
      public StringData ReadStringDataRecord(int stringDataId)
      {
         ReadStringData(stringDataId);
         if (_stringDataResultSet == null)
            return null;
         if (!_stringDataResultSet.ReadFirst())
            return null;
         StringData stringData = _stringDataResultSet.ToStringDataRecord();
         _stringDataResultSet.Dispose();
         _stringDataResultSet = null;
         return stringData;
      }


      /// <summary>
      /// Rebuilds the full text from the head id by appending each chunk and following
      /// NextStringDataId until it is 0 or a row is missing. A head id with no row returns null
      /// rather than an empty string.
      /// </summary>
      public string GetStringData(Int32 stringDataId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         StringBuilder sb = new StringBuilder();
         StringData stringData = ReadStringDataRecord(stringDataId);
         if (stringData == null)
            return null;
         sb.Append(stringData.Data);
         while ((stringData != null) && (stringData.NextStringDataId > 0))
         {
            stringData = ReadStringDataRecord(stringData.NextStringDataId);
            if (stringData != null)
               sb.Append(stringData.Data);
         }
         return sb.ToString();
      }

      /// <summary>
      /// Lists identifiers in sort order. Outside sub-plot mode the SubRange and SubRow identifiers
      /// are left out. For example Range, Row and SubRange give [Range, Row] normally and all three
      /// in sub-plot mode.
      /// </summary>
      public List<Identifier> GetIdentifersAsList(bool inSubPlotMode)
      {
         List<Identifier> list = new List<Identifier>();
         SqlCeResultSet resultSet = ReadIdentifiersInSortOrder();
         if (resultSet != null)
         {
            if (resultSet.ReadFirst())
            {
               Identifier id = resultSet.ToIdentifierRecord();
               if(!inSubPlotMode)
               {
                  if((id.Type != Identifier.IdentifierType.SubRange && id.Type != Identifier.IdentifierType.SubRow))
                  {
                     list.Add(id);
                 
                  }
               }
               else if(inSubPlotMode)
               {
                  list.Add(id);

               }
            }
            while (resultSet.Read())
            {
               Identifier idr = resultSet.ToIdentifierRecord();
               if (!inSubPlotMode)
               {
                  if ((idr.Type != Identifier.IdentifierType.SubRange && idr.Type != Identifier.IdentifierType.SubRow))
                  {
                     list.Add(idr);
                     continue;
                  }
               }
               if(inSubPlotMode)
               {
                  list.Add(idr);
               }
            }
            resultSet.Dispose();
         }
         return list;
      }

      /// <summary>
      /// Counts TraitData rows by their non-null TraitDataId, which is every row.
      /// </summary>
      public int GetRecordCountForTraitData()
      {
         return GetRecordCountForMapTable(TraitDataTableName, "TraitDataId");
      }

      /// <summary>
      /// Counts the TraitData rows recorded for one trait, across all plots and repetitions.
      /// </summary>
      public int GetRecordCountForTraitData(int traitId)
      {
         String condition = String.Format("TraitId = {0}", traitId);
         return GetRecordCountForMapTable(TraitDataTableName, "TraitdataId", condition);
      }

      /// <summary>
      /// Counts TraitTemplates rows with a non-null TraitId.
      /// </summary>
      public int GetRecordCountForTraitTemplates()
      {
         return GetRecordCountForMapTable(TraitTemplatesTableName, "TraitId");
      }

      /// <summary>
      /// A template id of 0 or more delegates to GetAllTraitsInTemplateAsList, which rejects 0. A
      /// negative id lists every trait as if outside a template. A non-repetitive trait gets a null
      /// RepId. A repetitive one gets one entry per distinct RepId recorded in TraitData, each
      /// named "Name:date", plus an entry for today when no recorded date is today.
      /// </summary>
      public List<MapTraitTemplateInfo> GetAllTraitsAsList(Int32 templateId)
      {
         List<MapTraitTemplateInfo> list;
         if (templateId >= 0)
         {
            list = GetAllTraitsInTemplateAsList(templateId);
         }
         else
         {
            list = new List<MapTraitTemplateInfo>();
            SqlCeResultSet resultSet = ReadTraits();
            bool gotRows = resultSet.ReadFirst();
            while (gotRows)
            {
               Trait trait = resultSet.ToTraitRecord();
               if (list.FindIndex(t => t.TraitId == trait.TraitId) < 0)
               {
                  TraitTemplates traitInfo = new TraitTemplates() { Editable = true, TraitId = trait.TraitId, Visible = false };
                  MapTraitTemplateInfo mapTrait = new MapTraitTemplateInfo(traitInfo, trait);
                  if (mapTrait.MapTrait.Repetitive)
                  {
                     List<TraitRep> reps = GetRepetitiveTraitInfo(mapTrait.MapTrait);
                     if (reps == null || reps.Count == 0)
                     {
                        // A repetitive trait with no recorded data still gets an entry, for
                        // today's date, so values can be entered for the current repetition.
                        mapTrait.MapTrait.Name = mapTrait.MapTrait.Name + ":" + DateTime.Now.Date.ToShortDateString();
                        mapTrait.MapTraitTemplate.RepId = DateTime.Now.Date;
                        list.Add(mapTrait);
                     }
                     else
                     {
                        // For a trait recorded on two earlier days, this yields entries for both
                        // days and then a third entry for today. The short date in each name
                        // follows the current culture.
                        bool foundToday = false;
                        foreach (TraitRep rep in reps)
                        {
                           if (rep.RepId == DateTime.Now.Date)
                           {
                              foundToday = true;
                           }
                           // Each repetition entry copies SortOrder and Editable from the base
                           // entry. Visible is not copied.
                           TraitTemplates repTemplate = new TraitTemplates()
                                                       {
                                                          TraitId = rep.TraitId,
                                                          SortOrder = mapTrait.SortOrder,
                                                          Editable = mapTrait.Editable,
                                                          RepId = rep.RepId
                                                       };
                           rep.Name = rep.Name + ":" + rep.RepId.ToShortDateString();
                           MapTraitTemplateInfo repMapTrait = new MapTraitTemplateInfo(repTemplate, rep);
                           list.Add(repMapTrait);
                        }
                        if (!foundToday)
                        {
                           mapTrait.MapTraitTemplate.RepId = DateTime.Now.Date;
                           mapTrait.MapTrait.Name = mapTrait.MapTrait.Name + ":" + DateTime.Now.Date.ToShortDateString();
                           list.Add(mapTrait);
                        }
                     }
                  }
                  else
                  {
                     mapTrait.MapTraitTemplate.RepId = SqlDateTime.Null;
                     list.Add(mapTrait);
                  }
               }
               gotRows = resultSet.Read();
            }
            resultSet.Dispose();
         }
         return list;

      }

      /// <summary>
      /// Populates a list with the traits found in the Traits Table only.
      /// </summary>
      public void GetTraitsAsList(ref List<Trait> traits, ref List<TraitRep> traitReps)
      {
         if (traits == null)
            throw new ArgumentNullException("traits");
         if (traitReps == null)
            throw new ArgumentNullException("traitReps");
         // Sorts each trait into one of the two lists. Repetitive traits contribute one TraitRep
         // per distinct RepId found in TraitData. A repetitive trait without data gets a single
         // TraitRep dated today. The lists are only appended to, so prior contents remain.
         SqlCeResultSet resultSet = ReadTraits();
         if (resultSet != null)
         {
            if (resultSet.ReadFirst())
            {
                Trait trait = resultSet.ToTraitRecord();
                if (trait.Repetitive)
                {
                    List<TraitRep> reps = GetRepetitiveTraitInfo(trait);
                    if (reps != null)
                    {
                        foreach (TraitRep rep in reps)
                        {
                            traitReps.Add(rep);
                        }
                    }
                    else
                    {
                        TraitRep trep = new TraitRep()
                                          {
                                              Name = trait.Name,
                                              RepId = DateTime.Now.Date,
                                              DataSource = trait.DataSource,
                                              DefaultValue = trait.DefaultValue,
                                              Description = trait.Description,
                                              Length = trait.Length,
                                              Precision = trait.Precision,
                                              Repetitive = trait.Repetitive,
                                              SystemTrait = trait.SystemTrait,
                                              TraitId = trait.TraitId,
                                              Type = trait.Type
                                          };
                        traitReps.Add(trep);
                    }
                }
                else
                {
                    traits.Add(trait);
                }
            }
            while (resultSet.Read())
            {
               Trait t = resultSet.ToTraitRecord();
               if (t.Repetitive)
               {
                  List<TraitRep> reps = GetRepetitiveTraitInfo(t);
                  if(reps != null)
                  {
                     foreach(TraitRep rep in reps)
                     {
                        traitReps.Add(rep);
                     }
                  }
                  else
                  {
                     TraitRep trep = new TraitRep()
                     {
                        Name = t.Name,
                        RepId = DateTime.Now.Date,
                        DataSource = t.DataSource,
                        DefaultValue = t.DefaultValue,
                        Description = t.Description,
                        Length = t.Length,
                        Precision = t.Precision,
                        Repetitive = t.Repetitive,
                        SystemTrait = t.SystemTrait,
                        TraitId = t.TraitId,
                        Type = t.Type
                     };
                     traitReps.Add(trep);
                  }
               }
               else
               {
                  traits.Add(t);
               }
            }
            resultSet.Dispose();
         }
      }


      /// <summary>
      /// Returns one TraitRep per distinct RepId stored in TraitData for the trait, in RepId order,
      /// each carrying the trait's metadata. It returns null rather than an empty list when the
      /// trait has no data, which is what the callers test for.
      /// </summary>
      private List<TraitRep> GetRepetitiveTraitInfo(Trait trait)
      {
         if (trait == null)
            throw new ArgumentNullException("trait");
         if(!IsConnected)
            Connect(DatabasePath);

         string condition = String.Format("TraitId = {0}", trait.TraitId);
         string selectString = string.Format("SELECT DISTINCT {0} FROM {1} WHERE {2} ORDER BY {3}", "Repid",
                                             TraitDataTableName, condition, "Repid");
         SqlCeResultSet resultSet = ExecuteQueryOnDatabaseResultSetNonUpdateable(_connection, new[] { selectString });
         if(resultSet == null)
            return null;
         if (!resultSet.ReadFirst())
         {
            resultSet.Dispose();
            return null;
         }
         var rep = new TraitRep
                      {
                          Name = trait.Name, 
                          RepId = resultSet.GetDateTime(0),
                          DataSource = trait.DataSource,
                          DefaultValue = trait.DefaultValue,
                          Description = trait.Description,
                          Length = trait.Length,
                          Precision = trait.Precision,
                          Repetitive = trait.Repetitive,
                          SystemTrait = trait.SystemTrait,
                          TraitId = trait.TraitId,
                          Type = trait.Type
                      };
         List<TraitRep> list = new List<TraitRep> {rep};
         while (resultSet.Read())
         {
             var r = new TraitRep
                        {
                            Name = trait.Name,
                            RepId = resultSet.GetDateTime(0),
                            DataSource = trait.DataSource,
                            DefaultValue = trait.DefaultValue,
                            Description = trait.Description,
                            Length = trait.Length,
                            Precision = trait.Precision,
                            Repetitive = trait.Repetitive,
                            SystemTrait = trait.SystemTrait,
                            TraitId = trait.TraitId,
                            Type = trait.Type
                        };
             list.Add(r);
         }
         resultSet.Dispose();
         resultSet = null;
         return list;
      }

      /// <summary>
      /// Seeks one sub-map by id into the shared field.
      /// </summary>
      public SqlCeResultSet ReadSubMap(int subMapId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _subMapsResultSet = ExecuteTableDirectResultSet(_connection, SubMapsTableName,
                                                         SubMapsIndexSubmapId, DbRangeOptions.Match,
                                                         new object[] { subMapId });
         return _subMapsResultSet;
      }

      /// <summary>
      /// Opens every sub-map into the shared field. GetListOfSubMaps uses its own local set
      /// instead.
      /// </summary>
      public SqlCeResultSet ReadSubMaps()
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _subMapsResultSet = ExecuteTableDirectResultSet(_connection, SubMapsTableName);
         return _subMapsResultSet;
      }

      /// <summary>
      /// Returns the sub-map with this id, or null, disposing the shared cursor on a match.
      /// </summary>
      public SubMap ReadSubMapRecord(int subMapId)
      {
         ReadSubMap(subMapId);
         if (_subMapsResultSet == null)
            return null;
         if (!_subMapsResultSet.ReadFirst())
            return null;
         SubMap subMap = _subMapsResultSet.ToSubMapRecord();
         _subMapsResultSet.Dispose();
         _subMapsResultSet = null;
         return subMap;
      }

      /// <summary>
      /// Seeks SubPlots by SubPlotId into the shared field.
      /// </summary>
      public SqlCeResultSet ReadSubPlot(int subPlotId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _subPlotsResultSet = ExecuteTableDirectResultSet(_connection, SubPlotsTableName, SubPlotsIndexSubPlotId, 
                                                          DbRangeOptions.Match, new object[] {subPlotId});
         return _subPlotsResultSet;
      }

      /// <summary>
      /// Returns the sub-plot with this id, or null.
      /// </summary>
      public SubPlot ReadSubPlotRecord(int subPlotId)
      {
         ReadSubPlot(subPlotId);
         if (_subPlotsResultSet == null)
            return null;
         if (!_subPlotsResultSet.ReadFirst())
            return null;
         SubPlot subPlot = _subPlotsResultSet.ToSubPlotRecord();
         _subPlotsResultSet.Dispose();
         _subPlotsResultSet = null;
         return subPlot;
      }

      /// <summary>
      /// Looks a sub-plot up by parent PlotId and its position inside the plot, through the unique
      /// index, returning null if absent.
      /// </summary>
      public SubPlot ReadSubPlotRecord(int plotId, int subRange, int subRow)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _subPlotsResultSet = ExecuteTableDirectResultSet(_connection, SubPlotsTableName,
                                                          SubPlotsIndexPlotIdRangeRow, DbRangeOptions.Match,
                                                          new object[] { plotId, subRange, subRow });
         if (_subPlotsResultSet == null)
            return null;
         if (!_subPlotsResultSet.ReadFirst())
            return null;
         SubPlot subPlot = _subPlotsResultSet.ToSubPlotRecord();
         _subPlotsResultSet.Dispose();
         _subPlotsResultSet = null;
         return subPlot;
      }

      /// <summary>
      /// Resolves the plot by grid position first, then the sub-plot inside it. Either one missing
      /// gives null.
      /// </summary>
      public SubPlot ReadSubPlotRecord(int plotRange, int plotRow, int subRange, int subRow)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         Plot plot = ReadPlotRecord(plotRange, plotRow);
         if (plot == null)
            return null;
         _subPlotsResultSet = ExecuteTableDirectResultSet(_connection, SubPlotsTableName,
                                                          SubPlotsIndexPlotIdRangeRow, DbRangeOptions.Match,
                                                          new object[] { plot.PlotId, subRange, subRow });
         if (_subPlotsResultSet == null)
            return null;
         if (!_subPlotsResultSet.ReadFirst())
            return null;
         SubPlot subPlot = _subPlotsResultSet.ToSubPlotRecord();
         _subPlotsResultSet.Dispose();
         _subPlotsResultSet = null;
         return subPlot;
      }


      /// <summary>
      /// A prefix match on PlotId over the (PlotId, SubRange, SubRow) index returns all sub-plots
      /// of the plot, ordered by SubRange and then SubRow.
      /// </summary>
      public SqlCeResultSet ReadSubPlotsinPlot(int plotId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _subPlotsResultSet = ExecuteTableDirectResultSet(_connection, SubPlotsTableName,
                                                          SubPlotsIndexPlotIdRangeRow, DbRangeOptions.Match,
                                                          new object[] { plotId });
         return _subPlotsResultSet;
      }


      /// <summary>
      /// Starts a walk over a plot's sub-plots. The shared cursor stays open for
      /// ReadNextSubPlotInPlot and is not disposed here.
      /// </summary>
      public SubPlot ReadFirstSubPlotInPlot(int plotId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         ReadSubPlotsinPlot(plotId);
         if (_subPlotsResultSet == null)
            return null;
         if (!_subPlotsResultSet.ReadFirst())
            return null;
         SubPlot subPlot = _subPlotsResultSet.ToSubPlotRecord();
         return subPlot;
      }

      /// <summary>
      /// Same walk, with the plot found by grid position first. A missing plot returns null without
      /// opening a cursor.
      /// </summary>
      public SubPlot ReadFirstSubPlotInPlot(int range, int row)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         Plot plot = ReadPlotRecord(range, row);
         if (plot == null)
            return null;
         _subPlotsResultSet = ReadSubPlotsinPlot(plot.PlotId);
         if (_subPlotsResultSet == null)
            return null;
         if (!_subPlotsResultSet.ReadFirst())
            return null;
         SubPlot subPlot = _subPlotsResultSet.ToSubPlotRecord();
         return subPlot;
      }

      /// <summary>
      /// Advances the walk started by ReadFirstSubPlotInPlot and returns null at the end. The
      /// cursor is left for the next ReadFirst or Disconnect to release.
      /// </summary>
      public SubPlot ReadNextSubPlotInPlot()
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (_subPlotsResultSet == null)
            throw new ArgumentNullException("_subPlotsResultSet", "Must call ReadFirstSubPlotInPlot first.");
         if (!_subPlotsResultSet.Read())
         {
            return null;
         }
         SubPlot subPlot = _subPlotsResultSet.ToSubPlotRecord();
         return subPlot;
      }
      
      /// <summary>
      /// Seeks SubPlotInfo by id into the shared field.
      /// </summary>
      public SqlCeResultSet ReadSubPlotInfo(int subPlotInfoId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _subPlotInfoResultSet = ExecuteTableDirectResultSet(_connection, SubPlotInfoTableName,
                                                         SubPlotInfoIndexSubPlotInfoId, DbRangeOptions.Match,
                                                         new object[] { subPlotInfoId });
         return _subPlotInfoResultSet;
      }

      /// <summary>
      /// Returns the sub-plot layout with this id, or null.
      /// </summary>
      public SubPlotInfo ReadSubPlotInfoRecord(int subPlotInfoId)
      {
         ReadSubPlotInfo(subPlotInfoId);
         if (_subPlotInfoResultSet == null)
            return null;
         if (!_subPlotInfoResultSet.ReadFirst())
            return null;
         SubPlotInfo subPlotInfo = _subPlotInfoResultSet.ToSubPlotInfoRecord();
         _subPlotInfoResultSet.Dispose();
         _subPlotInfoResultSet = null;
         return subPlotInfo;
      }

      /// <summary>
      /// Seeks Templates by id into the shared field used by UpdateTemplate and
      /// GetNextTemplateSequenceNumber. Ids of 0 or less are rejected.
      /// </summary>
      public SqlCeResultSet ReadTemplate(int templateId)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         if (templateId <= 0)
            throw new ArgumentOutOfRangeException("templateId", "must be greater than zero.");


         _templatesResultSet = ExecuteTableDirectResultSet(_connection, TemplatesTableName,
                                                           TemplatesIndexTemplateId, DbRangeOptions.Match,
                                                           new object[] {templateId});
         return _templatesResultSet;
      }

      /// <summary>
      /// Seeks by the unique template name. A null or empty name raises
      /// ArgumentOutOfRangeException.
      /// </summary>
      public SqlCeResultSet ReadTemplate(string name)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         if (String.IsNullOrEmpty(name))
            throw new ArgumentOutOfRangeException("name", "must not be null.");

         _templatesResultSet = ExecuteTableDirectResultSet(_connection, TemplatesTableName,
                                                           TemplatesIndexName, DbRangeOptions.Match,
                                                           new object[] { name });
         return _templatesResultSet;
      }
      
      /// <summary>
      /// Opens the whole Templates table into the shared field.
      /// </summary>
      public SqlCeResultSet ReadTemplates()
      {
         if (!IsConnected)
            Connect(DatabasePath);


         _templatesResultSet = ExecuteTableDirectResultSet(_connection, TemplatesTableName);
         return _templatesResultSet;
      }
      
      /// <summary>
      /// Returns the template with this id, or null. An id of 0 or less throws from ReadTemplate
      /// instead.
      /// </summary>
      public Template ReadTemplateRecord(int templateId)
      {
         ReadTemplate(templateId);
         if (_templatesResultSet == null)
            return null;
         if (!_templatesResultSet.ReadFirst())
            return null;
         Template template = _templatesResultSet.ToTemplateRecord();
         _templatesResultSet.Dispose();
         _templatesResultSet = null;
         return template;
      }

      /// <summary>
      /// Returns the template with this name, or null.
      /// </summary>
      public Template ReadTemplateRecord(String name)
      {
         ReadTemplate(name);
         if (_templatesResultSet == null)
            return null;
         if (!_templatesResultSet.ReadFirst())
            return null;
         Template template = _templatesResultSet.ToTemplateRecord();
         _templatesResultSet.Dispose();
         _templatesResultSet = null;
         return template;
      }

      /// <summary>
      /// Joins Traits to TraitTemplates for one template and orders the rows by the template's
      /// SortOrder. Each trait appears once per repetition linked to the template. The returned set
      /// belongs to the caller.
      /// </summary>
      public SqlCeResultSet ReadTraitsInTemplate(int templateId)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         string condition = string.Format("TraitTemplates.TemplateId = {0}", templateId);

         // The arguments land as SELECT columns FROM Traits INNER JOIN TraitTemplates ON the
         // TraitId match WHERE the template filter ORDER BY SortOrder. The select list is in the
         // same order as the TraitsJoinTemplatesTbl positions.
         string selectString = string.Format("SELECT {0} FROM {1} ON {3} WHERE {2} ORDER BY {4}",
            "Traits.TraitId,Traits.Name,Traits.Description,Traits.Type,Traits.Length,Traits.Precision,Traits.Repetitive,Traits.DataSource,Traits.DefaultValue,Traits.SystemTrait,TraitTemplates.TemplateId,TraitTemplates.RepId,TraitTemplates.SortOrder,TraitTemplates.Visible,TraitTemplates.Editable",
            "Traits INNER JOIN TraitTemplates", condition, "Traits.TraitId = TraitTemplates.TraitId", "TraitTemplates.SortOrder");

         SqlCeResultSet resultSet =
            ExecuteQueryOnDatabaseResultSet(_connection,new[] {selectString});
         return resultSet;
      }
      
      /// <summary>
      /// Disposes the previous trait cursor, then seeks by TraitId into the shared field used by
      /// UpdateTrait.
      /// </summary>
      public SqlCeResultSet ReadTrait(int traitId)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         if (_traitsResultSet != null)
         {
            _traitsResultSet.Dispose();
         }
         _traitsResultSet = ExecuteTableDirectResultSet(_connection, TraitsTableName, TraitsIndexTraitId,
                                                        DbRangeOptions.Match, new object[] { traitId });
         return _traitsResultSet;
      }

      /// <summary>
      /// Same as the id form but seeks the unique name index.
      /// </summary>
      public SqlCeResultSet ReadTrait(string name)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         if (_traitsResultSet != null)
         {
            _traitsResultSet.Dispose();
         }
         _traitsResultSet = ExecuteTableDirectResultSet(_connection, TraitsTableName, TraitsIndexName,
                                                        DbRangeOptions.Match, new object[] { name });
         return _traitsResultSet;
      }

      /// <summary>
      /// Opens the whole Traits table into the shared field. The callers here walk it and then
      /// dispose it.
      /// </summary>
      public SqlCeResultSet ReadTraits()
      {
         if (!IsConnected)
            Connect(DatabasePath);

         _traitsResultSet = ExecuteTableDirectResultSet(_connection, TraitsTableName);
         return _traitsResultSet;
      }

      /// <summary>
      /// Returns the trait with this id, or null. The using block disposes the shared cursor on
      /// every path.
      /// </summary>
      public Trait ReadTraitRecord(int traitId)
      {
         ReadTrait(traitId);
         using(_traitsResultSet)
         {
            if (_traitsResultSet == null)
               return null;
            if (!_traitsResultSet.ReadFirst())
               return null;
            Trait trait = _traitsResultSet.ToTraitRecord();
            return trait;
         }
      }

      /// <summary>
      /// Returns the trait with this name, or null, disposing the shared cursor on every path.
      /// </summary>
      public Trait ReadTraitRecord(string name)
      {
         ReadTrait(name);
         using (_traitsResultSet)
         {
            if (_traitsResultSet == null)
               return null;
            if (!_traitsResultSet.ReadFirst())
               return null;
            Trait trait = _traitsResultSet.ToTraitRecord();
            return trait;
         }
      }


      /// <summary>
      /// Seeks TraitData by TraitDataId into the shared field used by UpdateTraitDataRecord. Ids of
      /// 0 or less are rejected.
      /// </summary>
      public SqlCeResultSet ReadTraitData(int traitDataId)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         if (traitDataId <= 0)
            throw new ArgumentOutOfRangeException("traitDataId", "parameter must greater than zero.");

         _traitDataResultSet = ExecuteTableDirectResultSet(_connection, TraitDataTableName,
                                                           TraitDataIndexTraitDataId, DbRangeOptions.Match,
                                                           new object[] { traitDataId });
         return _traitDataResultSet;
      }

      /// <summary>
      /// Seeks the unique TraitData index. Key values go in index order: plot, sub-plot, RepId,
      /// trait. subPlotId may be 0 for plot-level data. A null RepId is passed on as the key value
      /// for RepId.
      /// </summary>
      public SqlCeResultSet ReadTraitData(int plotId, int subPlotId, int traitId, SqlDateTime repId)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         if (plotId <= 0)
            throw new ArgumentOutOfRangeException("plotId", "parameter must greater than zero.");
         if (subPlotId < 0)
            throw new ArgumentOutOfRangeException("subPlotId", "parameter must be zero or greater.");
         if (traitId <= 0)
            throw new ArgumentOutOfRangeException("traitId", "parameter must greater than zero.");
         _traitDataResultSet = ExecuteTableDirectResultSet(_connection, TraitDataTableName,
                                                           TraitDataIndexPlotId, DbRangeOptions.Match,
                                                           new object[] { plotId, subPlotId, repId, traitId });
         return _traitDataResultSet;
      }

      /// <summary>
      /// A positive subPlotId limits the result to that sub-plot. Otherwise the PlotId prefix
      /// returns all data of the plot including its sub-plots. The result lands in the shared
      /// field.
      /// </summary>
      public SqlCeResultSet ReadTraitDataInPlot(int plotId, int subPlotId)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         if (subPlotId > 0)
         {
            _traitDataResultSet = ExecuteTableDirectResultSet(_connection, TraitDataTableName,
                                                              TraitDataIndexPlotId, DbRangeOptions.Match,
                                                              new object[] { plotId, subPlotId });
         }
         else
         {
            _traitDataResultSet = ExecuteTableDirectResultSet(_connection, TraitDataTableName,
                                                              TraitDataIndexPlotId, DbRangeOptions.Match,
                                                              new object[] { plotId });

         }
         if (_traitDataResultSet == null)
            return null;
         return _traitDataResultSet;
      }

      /// <summary>
      /// Resolves the plot, and the sub-plot only when both sub coordinates are positive, then
      /// returns that plot's or sub-plot's trait data. It returns null when the plot or the
      /// requested sub-plot is missing.
      /// </summary>
      public SqlCeResultSet ReadTraitDataInPlot(int range, int row, int subRange, int subRow)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         Plot plot = ReadPlotRecord(range, row);
         if (plot == null)
            return null;
         if (subRange > 0 && subRow > 0)
         {
            SubPlot subPlot = ReadSubPlotRecord(plot.PlotId, subRange, subRow);
            if (subPlot == null)
               return null;
            _traitDataResultSet = ReadTraitDataInPlot(plot.PlotId, subPlot.SubPlotId);
         }
         else
         {
            _traitDataResultSet = ReadTraitDataInPlot(plot.PlotId, 0);
         }
         return _traitDataResultSet;
      }

      /// <summary>
      /// Returns the trait value with this id, or null.
      /// </summary>
      public TraitData ReadTraitDataRecord(int traitDataId)
      {
         ReadTraitData(traitDataId);
         if (_traitDataResultSet == null)
            return null;
         if (!_traitDataResultSet.ReadFirst())
            return null;
         TraitData td = _traitDataResultSet.ToTraitDataRecord();
         _traitDataResultSet.Dispose();
         _traitDataResultSet = null;
         return td;
      }

      /// <summary>
      /// True when the plot has at least one TraitData row of its own, where SubPlotId is 0.
      /// Sub-plot values are not counted.
      /// </summary>
      public bool PlotHasData(int plotId)
      {
         if(!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand sqlCommand = CreateCommand(_connection))
         {
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = @"SELECT COUNT(1) FROM TraitData WHERE PlotId = @plotId AND SubPlotId = 0";
            sqlCommand.Parameters.Add("@plotId", plotId);
            using (SqlCeDataReader rdr = sqlCommand.ExecuteReader())
            {
               if(rdr.Read())
               {
                  int count = rdr.GetInt32(0);
                  rdr.Close();
                  rdr.Dispose();
                  return count > 0;
               }
               rdr.Close();
               rdr.Dispose();
               return false;
            }
         }
      }

      /// <summary>
      /// True when any sub-plot of the plot has at least one TraitData row (SubPlotId above 0).
      /// </summary>
      public bool PlotHasSubPlotData(int plotId)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand sqlCommand = CreateCommand(_connection))
         {
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = @"SELECT COUNT(1) FROM TraitData WHERE PlotId = @plotId AND SubPlotId > 0";
            sqlCommand.Parameters.Add("@plotId", plotId);
            using (SqlCeDataReader rdr = sqlCommand.ExecuteReader())
            {
               if (rdr.Read())
               {
                  int count = rdr.GetInt32(0);
                  rdr.Close();
                  rdr.Dispose();
                  return count > 0;
               }
               rdr.Close();
               rdr.Dispose();
               return false;
            }
         }
      }

      /// <summary>
      /// Dispatches on checkSubPlot to the sub-plot or plot-level test, using only the key's
      /// PlotId.
      /// </summary>
      public bool PlotHasData(PlotKey plotKey, bool checkSubPlot)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         if(checkSubPlot)
            return PlotHasSubPlotData(plotKey.PlotId);
         return PlotHasData(plotKey.PlotId);
      }

      /// <summary>
      /// Returns the one value stored for this plot, sub-plot, trait and repetition, or null when
      /// none exists.
      /// </summary>
      public TraitData ReadTraitDataRecord(int plotId, int subPlotId, int traitId, SqlDateTime repId)
      {
         ReadTraitData(plotId, subPlotId, traitId, repId);
         if (_traitDataResultSet == null)
            return null;
         if (!_traitDataResultSet.ReadFirst())
            return null;
         TraitData td = _traitDataResultSet.ToTraitDataRecord();
         _traitDataResultSet.Dispose();
         _traitDataResultSet = null;
         return td;
      }


      /// <summary>
      /// Builds the filter the same way as DeleteTraitTemplate, with RepId left out when it is
      /// null. It returns an updatable, scrollable set ordered by SortOrder and stored in the
      /// shared field. A SqlCeException goes to ProcessSqlError, and the field keeps whatever it
      /// then holds.
      /// </summary>
      public SqlCeResultSet ReadTraitTemplate(int templateId, int traitId, SqlDateTime repId)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         string condition;
         if (repId.IsNull)
         {
            condition = string.Format("TraitId = {0} AND TemplateId = {1}", 
               traitId, templateId);
         }
         else
         {
            condition = string.Format("TraitId = {0} AND TemplateId = {1} AND RepId = @repId",
               traitId, templateId);
         }
         string selectString = string.Format("SELECT {0} FROM {1} WHERE {2} ORDER BY {3}", "*",
                                             TraitTemplatesTableName, condition, "SortOrder");

         if (_traitTemplatesResultSet != null)
            _traitTemplatesResultSet.Dispose();
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            cmd.CommandText = selectString;
            cmd.Parameters.Add("@repId", repId);
            try
            {
               _traitTemplatesResultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
            }
            catch (SqlCeException sqlEx)
            {
               DatabaseErrorHandler.ProcessSqlError(sqlEx);
            }
         }
         return _traitTemplatesResultSet;
      }

      /// <summary>
      /// Returns the first matching trait-template link as an object, or null when nothing matches.
      /// </summary>
      public TraitTemplates ReadTraitTemplates(int templateId, int traitId, SqlDateTime repId)
      {
         ReadTraitTemplate(templateId, traitId, repId);
         if (_traitTemplatesResultSet != null)
         {
            if (!_traitTemplatesResultSet.ReadFirst())
               return null;
            return _traitTemplatesResultSet.ToTraitTemplateRecord();
         }
         return null;
      }

      /// <summary>
      /// Returns the grid positions of plots whose status is Filler. The enum value is inserted
      /// into the query as an integer.
      /// </summary>
      public List<PlotPosition> GetFillerPlotPositions()
      {
         List<PlotPosition> list = new List<PlotPosition>();
         if (!IsConnected)
            Connect(DatabasePath);

         string selectString = string.Format("Select Range, Row FROM Plots WHERE Status = {0}", (int)Plot.Status.Filler);
         SqlCeResultSet resultSet = ExecuteQueryOnDatabaseResultSet(_connection, new[] { selectString });
         try
         {
            if (resultSet != null)
            {
               while (resultSet.Read())
               {
                  list.Add(new PlotPosition((int)resultSet["Range"], (int)resultSet["Row"]));
               }
            }
         }
         finally
         {
            if(resultSet != null)
               resultSet.Dispose();
         }
         return list;
      }

      /// <summary>
      /// Returns the grid position of every plot row, in the order the query returns them.
      /// </summary>
      public List<PlotPosition> GetPositionsOfPlotRecords()
      {
         List<PlotPosition> list = new List<PlotPosition>();
         if (!IsConnected)
            Connect(DatabasePath);

         SqlCeResultSet resultSet = ExecuteQueryOnDatabaseResultSet(_connection, new[] { "Select Range, Row FROM Plots" });
         try
         {
            if (resultSet != null)
            {
               while (resultSet.Read())
               {
                  list.Add(new PlotPosition((int)resultSet["Range"], (int)resultSet["Row"]));
               }
            }
         }
         finally
         {
            if (resultSet != null)
               resultSet.Dispose();
         }
         return list;
      }

      /// <summary>
      /// Column positions in the result of ReadTraitsInTemplate, matching its select list from
      /// TraitId at 0 to Editable at 14.
      /// </summary>
      public enum TraitsJoinTemplatesTbl : int
      {
          TraitId = 0,
          Name = 1,
          Description = 2,
          Type = 3,
          Length = 4,
          Precision = 5,
          Repetitive = 6,
          DataSource = 7,
          DefaultValue = 8,
          SystemTrait = 9,
          TemplateId = 10,
          RepId = 11,
          SortOrder = 12,
          Visible = 13,
          Editable = 14,
      }

      /// <summary>
      /// Column positions of TraitTemplates as created by CreateTraitTemplatesTable.
      /// </summary>
      public enum TraitsTemplatesTbl : int
      {
          TraitId = 0,
          TemplateId = 1,
          RepId = 2,
          SortOrder = 3,
          Visible = 4,
          Editable = 5,
      }

      /// <summary>
      /// Reads the template's traits through the Map object of the FrsDatabase singleton. A
      /// repetitive trait's name gets its RepId date appended for display. A non-repetitive trait's
      /// RepId is forced to null. Every entry is marked as in the template. A template id of 0 or
      /// less raises SystemDatabaseException.
      /// </summary>
      public List<MapTraitTemplateInfo> GetAllTraitsInTemplateAsList(int templateId)
      {
          FrsDatabase database = FrsDatabase.Instance;
          List<MapTraitTemplateInfo> list = new List<MapTraitTemplateInfo>();
          if (templateId > 0)
          {
              SqlCeResultSet resultSet = database.Map.ReadTraitsInTemplate(templateId);
              bool gotRows = resultSet.ReadFirst();
              while (gotRows)
              {
                  MapTraitTemplateInfo mapTrait = resultSet.ToMapTraitTemplateInfoRecord();
                  if (mapTrait.MapTrait.Repetitive)
                  {
                      //total hack to display repetitive traits correctly
                      mapTrait.Name = mapTrait.Name + ":" + ((DateTime) mapTrait.RepId).ToShortDateString();
                  }
                  else
                  {
                      mapTrait.MapTraitTemplate.RepId = SqlDateTime.Null;
                  }
                  mapTrait.InTemplate = true;
                  list.Add(mapTrait);
                  gotRows = resultSet.Read();
              }
              resultSet.Dispose();
          }
          else
          {
              throw new SystemDatabaseException(ResourceFetcher.GetResourceString("SelecteATemplate"));
          }
          return list;
      }

      /// <summary>
      /// Reads both values from the first Map row, giving empty strings when ReadMap returns no
      /// result set. The using block disposes the shared Map cursor.
      /// </summary>
      public void GetActivationAndRegistration(out string registration, out string activation)
      {
         Map map = null;

         using (SqlCeResultSet resultSet = ReadMap())
         {
            if (resultSet != null)
            {
               resultSet.ReadFirst();
               map = resultSet.ToMapRecord();
            }
         }
         if (map != null)
         {
            registration = map.RegistrationNumber;
            activation = map.ActivationCode;
         }
         else
         {
            registration = String.Empty;
            activation = String.Empty;
         }
      }

      /// <summary>
      /// Reads every sub-map into a list through a local result set, leaving the shared sub-map
      /// field untouched.
      /// </summary>
      public List<SubMap> GetListOfSubMaps()
      {
         if (!IsConnected)
            Connect(DatabasePath);

         List<SubMap> list = new List<SubMap>();
         using (SqlCeResultSet resultSet = ExecuteTableDirectResultSet(_connection, SubMapsTableName))
         {
            if (resultSet != null)
            {
               while (resultSet.Read())
               {
                  var subMap = resultSet.ToSubMapRecord();
                  list.Add(subMap);
               }
            }
         }
         return list;
      }

      /// <summary>
      /// Seeks the one value for the key's plot and sub-plot and the queried identifier, and
      /// formats it by the identifier's type. No stored value gives an empty string.
      /// </summary>
      public string GetPlotIdentifierDataString(PlotKey plotKey, IdentifierQuery identifierQuery)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetMatchingResultSet(cmd, IdentifierDataTableName,
                                                                   IdentifierDataIndexSubPlot, new object[]
                                                                                                  {
                                                                                                     plotKey.PlotId,
                                                                                                     plotKey.SubPlotId,
                                                                                                     identifierQuery.
                                                                                                        IdentifierId
                                                                                                  }))
            {
               return resultSet.Read() ? GetIdentifierStringFromRecord(resultSet, identifierQuery.IdentifierType) : string.Empty;
            }
         }
      }

      /// <summary>
      /// Writes an identifier value for the key, stamping the key's plot and sub-plot ids into the
      /// object first. An insert that raises DuplicateRecordException is retried as an update of
      /// the existing row.
      /// </summary>
      public void SavePlotIdentifierData(PlotKey plotKey, IdentifierData identifierData)
      {
         identifierData.PlotId = plotKey.PlotId;
         identifierData.SubPlotId = plotKey.SubPlotId;
         try
         {
            AddIdentifierDataRecord(identifierData);
         }
         catch (DuplicateRecordException)
         {
            UpdateIdentifierData(identifierData);
         }
      }

      /// <summary>
      /// Formats a stored identifier value by type. Int rounds the double through Convert.ToInt32,
      /// so 3.7 gives "4" and 2.5 gives "2". Float uses the double's default text. Date uses the
      /// system date format. String follows the StringData chain. Any other type gives an empty
      /// string.
      /// </summary>
      private string GetIdentifierStringFromRecord(IDataRecord resultSet, Identifier.IdentifierType identifierType)
      {
         if (resultSet == null)
            return string.Empty;

         switch (identifierType)
         {
            case Identifier.IdentifierType.Int:
               if (resultSet["NumericData"] == DBNull.Value)
                  return string.Empty;
               return Convert.ToInt32(resultSet["NumericData"]).ToString();
            case Identifier.IdentifierType.Float:
               if (resultSet["NumericData"] == DBNull.Value)
                  return string.Empty;
               return Convert.ToDouble(resultSet["NumericData"]).ToString();
            case Identifier.IdentifierType.DateTime:
               return GetDateTimeStringFromRecord(resultSet);
            case Identifier.IdentifierType.String:
               return GetStringFromRecord(resultSet);
            default:
               return string.Empty;
         }
      }

      /// <summary>
      /// A null date gives an empty string. Otherwise SystemData's shared formatter decides the
      /// text.
      /// </summary>
      private static string GetDateTimeStringFromRecord(IDataRecord resultSet)
      {
         if (resultSet["DateData"] == DBNull.Value)
            return string.Empty;
         DateTime dtm = Convert.ToDateTime(resultSet["DateData"]);
         return SystemData.Instance.GetDateTimeString(dtm);
      }

      /// <summary>
      /// Rebuilds text from the record's StringDataId, where 0 means none. It walks the chain on
      /// its own connection built from ConnectionString and DatabasePath. The walk stops when the
      /// next id is 0 or an id has no row.
      /// </summary>
      public string GetStringFromRecord(IDataRecord resultSet)
      {
         if (resultSet == null)
            return string.Empty;
         //if the stringDataId is greater than 0 them this points to a string data record.
         int stringDataId = (Int32) resultSet["StringDataId"];
         if (stringDataId == 0)
            return string.Empty;

         //the string will have spanned many records.
         StringBuilder sb = new StringBuilder();
         string connectionString = String.Format(ConnectionString, DatabasePath);
         using (SqlCeConnection sqlConnection = new SqlCeConnection(connectionString))
         {
            sqlConnection.Open();
            while (stringDataId > 0)
            {
               using (SqlCeCommand cmd = CreateCommand(sqlConnection))
               {
                  SqlCeResultSet currentResultSet = GetMatchingResultSet(cmd, StringDataTableName,
                                                                         StringDataIndexStringId,
                                                                         new object[] {stringDataId});
                  try
                  {
                     if (currentResultSet.ReadFirst())
                     {
                        sb.Append(currentResultSet["Data"].ToString());

                        stringDataId = (Int32) currentResultSet["NextStringDataID"];
                     }
                     else
                     {
                        stringDataId = 0;
                     }

                  }
                  finally
                  {
                     if (currentResultSet != null)
                     {
                        currentResultSet.Dispose();
                     }
                  }
               }
            }
         }
         return sb.ToString();
      }

      /// <summary>
      /// Seeks the TraitData row for the key and the queried trait and repetition, in index order
      /// plot, sub-plot, RepId, trait, and formats its value by trait type. No row gives an empty
      /// string.
      /// </summary>
      public string GetTraitDataString(PlotKey plotKey, TraitQuery traitQuery)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet traitDataResultSet = GetMatchingResultSet(cmd, TraitDataTableName,
                                                                            TraitDataIndexPlotId,
                                                                            new object[]
                                                                               {
                                                                                  plotKey.PlotId, plotKey.SubPlotId,
                                                                                  traitQuery.Trait.RepId,
                                                                                  traitQuery.Trait.TraitId
                                                                               }))
            {
               return traitDataResultSet.Read() ? GetTraitStringFromRecord(traitDataResultSet, traitQuery.Trait) : string.Empty;
            }
         }
      }

      /// <summary>
      /// Upserts one trait value and returns its display text. A missing row is first inserted
      /// blank: not exported, StringDataId 0, null number and date. Then only the column for the
      /// trait's type is set, and Update writes it, so the insert and the value end up in one row.
      /// </summary>
      public string SaveTraitData(PlotKey plotKey, TraitQuery traitQuery, TraitSaveData traitData)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand cmd = CreateCommand(_connection))
         using (SqlCeResultSet traitDataResultSet = GetMatchingResultSet(cmd, TraitDataTableName,
                                                                     TraitDataIndexPlotId, new object[]
                                                                                              {
                                                                                                 plotKey.PlotId,
                                                                                                 plotKey.SubPlotId,
                                                                                                 traitQuery.Trait.RepId,
                                                                                                 traitQuery.Trait.
                                                                                                    TraitId
                                                                                              }))
         {
            if (!traitDataResultSet.Read())
            {
               SqlCeUpdatableRecord record = traitDataResultSet.CreateRecord();
               record["PlotId"] = plotKey.PlotId;
               record["TraitId"] = traitQuery.Trait.TraitId;
               record["RepId"] = traitQuery.Trait.RepId;
               record["SubPlotId"] = plotKey.SubPlotId;
               record["Type"] = Convert.ToInt16(traitQuery.Trait.TraitType);
               record["Exported"] = false;
               record["StringDataId"] = 0;
               record["SequenceNumber"] = traitData.SequenceNumber;
               record["NumericData"] = SqlDouble.Null;
               record["DateData"] = SqlDateTime.Null;
               traitDataResultSet.Insert(record, DbInsertOptions.PositionOnInsertedRow);
            }
            string value = String.Empty;
            switch (traitQuery.Trait.TraitType)
            {
               case Trait.TraitType.DateTime:
                  traitDataResultSet.SetSqlDateTime(traitDataResultSet.GetOrdinal("DateData"), traitData.DateData);
                  value = GetDateTimeStringFromRecord(traitDataResultSet);
                  break;
               case Trait.TraitType.String:
                  // For text, the old chain is deleted before the new one is stored. Both helpers
                  // open their own connections. An empty new string stores StringDataId 0.
                  int previousStringDataValue =
                     Convert.ToInt32(traitDataResultSet["StringDataId"]);
                  if (previousStringDataValue != 0)
                     DeleteTraitStringData(previousStringDataValue);
                  int currentStringDataValue =
                     AddTraitStringData(traitData.StringData);

                  traitDataResultSet.SetInt32(traitDataResultSet.GetOrdinal("StringDataId"),
                                              currentStringDataValue);
                  value = traitData.StringData;
                  break;
               case Trait.TraitType.Double:
                  traitDataResultSet.SetSqlDouble(traitDataResultSet.GetOrdinal("NumericData"),
                                                  traitData.NumericData);
                  // Double values are shown with the trait's stored precision in "N" format, for
                  // example 1234.5 at precision 2 gives "1,234.50" under an English culture.
                  int precision = GetTraitFloatPrecision(traitQuery.Trait.TraitId);
                  value = traitData.NumericData.Value.ToString("N" + precision);
                  break;
               case Trait.TraitType.Int:
                  traitDataResultSet.SetSqlDouble(traitDataResultSet.GetOrdinal("NumericData"),
                                                  traitData.NumericData);
                  value = traitData.NumericData.ToString();
                  break;
            }
            traitDataResultSet.Update();
            return value;
         }
      }

      /// <summary>
      /// Deletes the stored value for this key, trait and repetition. It returns true only when a
      /// row was found and deleted. A DatabaseException during the delete returns false.
      /// </summary>
      public bool RemoveTraitData(PlotKey plotKey, TraitQuery traitQuery)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand cmd = CreateCommand(_connection))
         using (SqlCeResultSet traitDataResultSet = GetMatchingResultSet(cmd, TraitDataTableName,
                                                                     TraitDataIndexPlotId, new object[]
                                                                                              {
                                                                                                 plotKey.PlotId,
                                                                                                 plotKey.SubPlotId,
                                                                                                 traitQuery.Trait.RepId,
                                                                                                 traitQuery.Trait.
                                                                                                    TraitId
                                                                                              }))
         {
            if (traitDataResultSet.Read())
            {
               try
               {
                  traitDataResultSet.Delete();
                  return true;
               }
               catch (DatabaseException)
               {
                  return false;
               }
            }
            return false;
         }
      }

      /// <summary>
      /// Checks INFORMATION_SCHEMA.COLUMNS for the table and column names passed as parameters,
      /// returning true on the first matching row.
      /// </summary>
      public bool TableColumnExists(string tableName, string column)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         using (SqlCeCommand sqlCommand = CreateCommand(_connection))
         {
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = @"SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME= @tableName AND COLUMN_NAME = @columnName";
            sqlCommand.Parameters.Add("@tableName", tableName);
            sqlCommand.Parameters.Add("@columnName", column);
            using (SqlCeDataReader rdr = sqlCommand.ExecuteReader())
            {
               if (rdr.Read())
               {
                  rdr.Close();
                  rdr.Dispose();
                  return true;
               }
               rdr.Close();
               rdr.Dispose();
               return false;
            }

         }
      }

      /// <summary>
      /// Reads the trait's Precision on a separate connection, returning 0 when the trait is not
      /// found.
      /// </summary>
      private int GetTraitFloatPrecision(int traitId)
      {
         int precision = 0;
         string connectionString = String.Format(ConnectionString, DatabasePath);
         using (SqlCeConnection sqlConnection = new SqlCeConnection(connectionString))
         {
            sqlConnection.Open();
            using (SqlCeCommand cmd = CreateCommand(sqlConnection))
            {
               SqlCeResultSet resultSet = GetMatchingResultSet(cmd, TraitsTableName, TraitsIndexTraitId,
                                                               new object[] {traitId});
               try
               {
                  if (resultSet.Read())
                  {
                     precision = Convert.ToInt32(resultSet["Precision"]);
                  }
               }
               finally
               {
                  if (resultSet != null)
                     resultSet.Dispose();
               }
            }
         }
         return precision;
      }

      /// <summary>
      /// Splits the text into chunks of at most 200 characters to fit the Data column. For 450
      /// characters, (450 + 199) / 200 = 3 chunks of 200, 200 and 50. The chunks are inserted in
      /// reverse order so each links to the one after it, and the id of the first chunk is
      /// returned. Null or empty text returns 0.
      /// </summary>
      private int AddTraitStringData(string stringData)
      {
         if (string.IsNullOrEmpty(stringData))
            return 0;
         List<string> collection = new List<string>();
         if (stringData.Length > 200)
         {
            int numberOfParts = (stringData.Length + 199)/200;
            for (int i = 0; i < numberOfParts; ++i)
            {
               int pos = 200*i;
               collection.Add(stringData.Substring(pos, Math.Min(200, stringData.Length - pos)));
            }
         }
         else
         {
            collection.Add(stringData);
         }
         // After reversal the last chunk is inserted first with next id 0. Each following insert
         // links to the id just created, and the final id is the head.
         collection.Reverse();

         string connectionString = String.Format(ConnectionString, DatabasePath);
         using (SqlCeConnection sqlConnection = new SqlCeConnection(connectionString))
         {
            sqlConnection.Open();
            using (SqlCeCommand cmd = CreateCommand(sqlConnection))
            {
               using (SqlCeResultSet resultSet = GetResultSet(cmd, StringDataTableName))
               {
                  int prevId = 0;
                  foreach (String s in collection)
                  {
                     SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
                     record["Data"] = s;
                     record["NextStringDataID"] = prevId;
                     InsertAndSeekToRecord(resultSet, record);
                     prevId = Convert.ToInt32(resultSet["StringDataId"]);
                  }
                  UpdateResultSet(resultSet);
                  return prevId;
               }
            }
         }
      }

      /// <summary>
      /// Deletes a chain on its own connection, one row at a time. The next id is read before the
      /// current row is deleted, because the link is lost once the row is gone. It stops at 0 or at
      /// an id with no row.
      /// </summary>
      private void DeleteTraitStringData(Int32 stringDataId)
      {
         if (stringDataId == 0)
            return;
         string connectionString = String.Format(ConnectionString, DatabasePath);
         using (SqlCeConnection sqlConnection = new SqlCeConnection(connectionString))
         {
            sqlConnection.Open();
            using (SqlCeCommand cmd = CreateCommand(sqlConnection))
            {
               while (stringDataId > 0)
               {
                  SqlCeResultSet currentResultSet = GetMatchingResultSet(cmd, StringDataTableName,
                                                                         StringDataIndexStringId,
                                                                         new object[] {stringDataId});
                  try
                  {
                     if (currentResultSet.ReadFirst())
                     {
                        stringDataId = Convert.ToInt32(currentResultSet["NextStringDataID"]);
                        currentResultSet.Delete();
                     }
                     else
                     {
                        stringDataId = 0;
                     }
                  }
                  finally
                  {
                     if (currentResultSet != null)
                     {
                        currentResultSet.Dispose();
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Formats a stored trait value by the trait's type. Int rounds through Convert.ToInt32.
      /// Double uses the trait's precision in "N" format. Dates use the system format. Text follows
      /// the StringData chain. A null number gives an empty string.
      /// </summary>
      private string GetTraitStringFromRecord(IDataRecord resultSet, MapTraitTemplateInfo trait)
      {
         if (resultSet == null)
            return string.Empty;

         switch (trait.TraitType)
         {
            case Trait.TraitType.Int:
               if (resultSet["NumericData"] == DBNull.Value)
                  return string.Empty;
               return Convert.ToInt32(resultSet["NumericData"]).ToString();
            case Trait.TraitType.Double:
               if (resultSet["NumericData"] == DBNull.Value)
                  return string.Empty;
               int precision = GetTraitFloatPrecision(trait.TraitId);
               String floatString = Convert.ToDouble(resultSet["NumericData"]).ToString("N" + precision);
               return floatString;
            case Trait.TraitType.DateTime:
               return GetDateTimeStringFromRecord(resultSet);
            case Trait.TraitType.String:
               return GetStringFromRecord(resultSet);
            default:
               return string.Empty;
         }
      }

      /// <summary>
      /// Chooses the search by the key's runtime type: int or double searches numbers, DateTime
      /// searches dates, string searches text. A null key, or any other type such as long or
      /// decimal, raises InvalidSearchParameterException.
      /// </summary>
      public IList<PlotPosition> FindPlotsByIdentifier(int identifierId, object searchKey)
      {
         if (searchKey == null)
         {
            throw new InvalidSearchParameterException(ResourceFetcher.GetResourceString("NullSearchKeyErrorMessage"));
         }

         //what type of data am I searching for?
         if (searchKey is int || searchKey is double)
         {
            return FindPlotsByNumericDataIdentifier(identifierId, Convert.ToDouble(searchKey));
         }
         if (searchKey is DateTime)
         {
            return FindPlotsByDateTimeIdentifier(identifierId, (DateTime)searchKey);
         }
         if (searchKey is string)
         {
            return FindPlotsByStringIdentifier(identifierId, (string) searchKey);
         }
         throw new InvalidSearchParameterException(ResourceFetcher.GetResourceString("InvalidSearchKeyErrorMessage"));
      }

      /// <summary>
      /// Reads every value of the identifier joined to its plot and keeps positions whose number
      /// equals the key exactly. An int key 5 matches a stored 5.0. The join is on PlotID only, so
      /// matches from several sub-plots of one plot repeat its position.
      /// </summary>
      private IList<PlotPosition> FindPlotsByNumericDataIdentifier(int identifierId, Double searchKey)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         IList<PlotPosition> list = new List<PlotPosition>();

         using (SqlCeCommand cmd = _connection.CreateCommand())
         {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = @"SELECT Range, Row, NumericData FROM IdentifierData INNER JOIN Plots ON IdentifierData.PlotID = Plots.PlotID WHERE IdentifierData.IdentID = @identifierId";
            cmd.Parameters.Add("@identifierId", identifierId);
            using (SqlCeResultSet resultSet =
               cmd.ExecuteResultSet(ResultSetOptions.Updatable))
            {
               while (resultSet.Read())
               {
                  if (resultSet["NumericData"] == DBNull.Value)
                     continue;
                  var val = (Double) resultSet["NumericData"];
                  if (Object.Equals(val, searchKey))
                     list.Add(new PlotPosition((int) resultSet["Range"], (int) resultSet["Row"]));
               }
            }
         }
         return list;
      }

      /// <summary>
      /// Keeps plots whose stored date falls on the same calendar day as the key, ignoring the time
      /// of day.
      /// </summary>
      private IList<PlotPosition> FindPlotsByDateTimeIdentifier(int identifierId, DateTime searchKey)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         IList<PlotPosition> list = new List<PlotPosition>();
         using (SqlCeCommand cmd = _connection.CreateCommand())
         {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = @"SELECT Range, Row, DateData FROM IdentifierData INNER JOIN Plots ON IdentifierData.PlotID = Plots.PlotID WHERE IdentifierData.IdentID = @identifierId";
            cmd.Parameters.Add("@identifierId", identifierId);
            using (SqlCeResultSet resultSet =
               cmd.ExecuteResultSet(ResultSetOptions.Updatable))
            {
               while (resultSet.Read())
               {
                  if (resultSet["DateData"] == DBNull.Value)
                     continue;
                  var val = (DateTime) resultSet["DateData"];
                  if (val.Year == searchKey.Year && val.Day == searchKey.Day && val.Month == searchKey.Month)
                     list.Add(new PlotPosition((int) resultSet["Range"], (int) resultSet["Row"]));
               }
            }
         }
         return list;
      }

      /// <summary>
      /// Two passes. The first collects each stored string's head id with its plot position. The
      /// second reads each chain on the same command, switched to a table-direct seek on
      /// StringData. The full value is read only when the first chunk, trimmed, fits within the key
      /// and equals the key's start ignoring case. Example: stored "Block A North" against key
      /// "block a north" matches and the plot is added.
      /// </summary>
      private IList<PlotPosition> FindPlotsByStringIdentifier(int identifierId, String searchKey)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         IList<PlotPosition> list = new List<PlotPosition>();
         using (SqlCeCommand cmd = _connection.CreateCommand())
         {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = @"SELECT Range, Row, StringDataId FROM IdentifierData INNER JOIN Plots ON IdentifierData.PlotID = Plots.PlotID WHERE IdentifierData.IdentID = @identifierId AND IdentifierData.StringDataId > 0";
            cmd.Parameters.Add("@identifierId", identifierId);
            List<Int32> stringDataIds = new List<Int32>();
            List<PlotPosition> plotPositions = new List<PlotPosition>();
            using (SqlCeResultSet resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable))
            {
               while (resultSet.Read())
               {
                  stringDataIds.Add((Int32)resultSet["StringDataId"]);
                  plotPositions.Add(new PlotPosition((Int32)resultSet["Range"], (Int32)resultSet["Row"]));
               }
            }
            cmd.CommandType = CommandType.TableDirect;
            cmd.CommandText = StringDataTableName;
            cmd.IndexName = StringDataIndexStringId;
            for (var i = 0; i < stringDataIds.Count; ++i)
            {
               StringBuilder sb = new StringBuilder(200);
               bool match = false;
               int dataId = 0;
               cmd.SetRange(DbRangeOptions.Match, new object[] { stringDataIds[i] }, null);
               using (SqlCeResultSet resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable))
               {
                  if (resultSet.ReadFirst())
                  {
                     sb.Append(resultSet["Data"].ToString());
                     dataId = (Int32)resultSet["NextStringDataID"];
                     var startVal = sb.ToString().Trim();
                     // Regex.Escape keeps characters in the stored text from acting as pattern
                     // syntax, and the leading anchor makes this a starts-with test.
                     var pattern = "^" + Regex.Escape(startVal);

                     // A first chunk longer than the whole key cannot be part of an equal string,
                     // so that value is skipped without reading the rest of its chain.
                     if(startVal.Length <= searchKey.Length)
                     {
                        var substring = searchKey.Substring(0, startVal.Length);

                        var startMatch = Regex.Match(substring, pattern, RegexOptions.IgnoreCase);
                        if (startMatch.Success)
                           match = true;
                     }
                  }
               }

               if (match)
               {
                  while (dataId > 0)
                  {
                     cmd.SetRange(DbRangeOptions.Match, new object[] { dataId }, null);
                     using (SqlCeResultSet resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable))
                     {
                        if (resultSet.ReadFirst())
                        {
                           sb.Append(resultSet["Data"].ToString());
                           dataId = (Int32)resultSet["NextStringDataID"];
                        }
                     }
                  }
                  var stringVal = sb.ToString().Trim();
                  // The final test compares the whole trimmed value with the untrimmed key,
                  // ignoring case.
                  if (String.Compare(searchKey, stringVal, true) == 0)
                  {
                     list.Add(plotPositions[i]);
                  }
               }
            }
         }
         return list;
      }
      #endregion
   }
}
