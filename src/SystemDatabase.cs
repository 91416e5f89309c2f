/*
 * Keeps one connection to the system database file and creates the file and any missing tables
 * when it connects. The record methods reopen the connection through Connect(DatabasePath)
 * whenever it is closed, so DatabasePath must be set first, either by Connect or by the property.
 * Tables holds each table's name with the commands that build it, and VerifyTablesExist runs those
 * commands for any table that cannot be selected from. Single records are reached through
 * ReadRecord, which matches a key against the leading column of a named index. The map info,
 * master trait and master template methods read, update and delete through it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database
{
   /// <summary>
   /// The system database: the list of maps, the master traits and the master templates.
   /// </summary>
   public class SystemDatabase : SqlCeDatabase
   {
      #region Constants

      /// <summary>
      /// {0} takes the database file path when Connect builds the connection.
      /// </summary>
      private const string ConnectionString =
         @"Data Source = {0};LCID=1033; Case Sensitive = TRUE;Max Database Size = 500";

      /// <summary>
      /// Each index name is passed to ReadRecord to choose the column a key is matched against. It
      /// has to equal a name created by the commands in Tables, or the lookup fails.
      /// </summary>
      private const string MapInfoIndexName = "PK_MapInfo_Name";
      private const string MasterTraitsIndexTraitId = "PK_MasterTraits_TraitId";
      private const string MasterTraitsIndexName = "idx_MasterTraits_Name";
      private const string MasterTemplatesIndexTemplateId = "PK_MasterTemplates_TemplateId";
      private const string MasterTemplatesIndexName = "idx_MasterTemplates_Name";
      private const string TemplateDetailsIndexTemplateId = "idx_TemplateDetails_TemplateId";

      private const string MapInfoTableName = "MapInfo";
      private const string MasterTraitsTableName = "MasterTraits";
      private const string MasterTemplatesTableName = "MasterTemplates";
      /// <summary>
      /// TemplateDetails is the last entry in Tables because its columns reference MasterTemplates
      /// and MasterTraits, which VerifyTablesExist must create first.
      /// </summary>
      private const string TemplateDetailsTableName = "TemplateDetails";

      /// <summary>
      /// Each table's name followed by the commands that create it.
      /// </summary>
      private static readonly string[][] Tables =
         {
            new[]
               {
                  MapInfoTableName,
                  "CREATE TABLE " + MapInfoTableName + "(" +
                  "Name NVARCHAR(50) NOT NULL," +
                  "CreationDate DATETIME," +
                  "Description NVARCHAR(200)," +
                  "Path NVARCHAR(256))",
                  "ALTER TABLE " + MapInfoTableName + " ADD CONSTRAINT " + MapInfoIndexName + " PRIMARY KEY(Name)"
               },
            new[]
               {
                  MasterTraitsTableName,
                  "CREATE TABLE " + MasterTraitsTableName + "(" +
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
                  "ALTER TABLE " + MasterTraitsTableName + " ADD CONSTRAINT " + MasterTraitsIndexTraitId +
                  " PRIMARY KEY(TraitId)",
                  "CREATE UNIQUE INDEX " + MasterTraitsIndexName + " ON " + MasterTraitsTableName + "(Name)"
               },
            new[]
               {
                  MasterTemplatesTableName,
                  "CREATE TABLE " + MasterTemplatesTableName + "(" +
                  "TemplateId INT IDENTITY(1,1) NOT NULL," +
                  "Name NVARCHAR(50) NOT NULL," +
                  "Description NVARCHAR(200))",
                  "ALTER TABLE " + MasterTemplatesTableName + " ADD CONSTRAINT " + MasterTemplatesIndexTemplateId +
                  " PRIMARY KEY(TemplateId)",
                  "CREATE UNIQUE INDEX " + MasterTemplatesIndexName + " ON " + MasterTemplatesTableName + "(Name)"
               },
            new[]
               {
                  TemplateDetailsTableName,
                  "CREATE TABLE " + TemplateDetailsTableName + "(" +
                  "TemplateId INT NOT NULL REFERENCES " + MasterTemplatesTableName + "(TemplateId) ON DELETE CASCADE," +
                  "TraitId INT NOT NULL REFERENCES " + MasterTraitsTableName + "(TraitId) ON DELETE CASCADE," +
                  "SortOrder INT)",
                  "CREATE INDEX " + TemplateDetailsIndexTemplateId + " ON " + TemplateDetailsTableName +
                  "(TemplateId,SortOrder)"
               }
         };

      #endregion

      /// <summary>
      /// Null until Connect runs and set back to null by Disconnect; IsConnected counts a null
      /// connection as not connected.
      /// </summary>
      private SqlCeConnection _connection;
      private String _databasePath;
      /// <summary>
      /// Set when DatabasePath changes and cleared by Connect after it drops the old connection, so
      /// the next open uses the new file.
      /// </summary>
      private Boolean _newDatabasePath;

      #region Private Methods

      /// <summary>
      /// Probes each table with a SELECT and disposes the result at once. Only
      /// DatabaseTableDoesNotExistException leads to creation: the entry's remaining commands then
      /// run in order, so CREATE TABLE comes before the key and index commands. Any other exception
      /// propagates to the caller.
      /// </summary>
      private void VerifyTablesExist()
      {
         foreach (string[] table in Tables)
         {
            try
            {
               ExecuteQueryOnDatabase(_connection, "SELECT * FROM " + table[0]).Dispose();
            }
            catch (DatabaseTableDoesNotExistException)
            {
               ExecuteNonQueryOnDatabase(_connection, table.Skip(1).ToArray());
            }
         }
      }

      /// <summary>
      /// Connects when needed, then reads the table in index order, limited to rows whose leading
      /// index column matches key. The key's type must fit that column: a string for Name, an int
      /// for TraitId or TemplateId. The caller owns and disposes the returned set.
      /// </summary>
      private SqlCeResultSet ReadRecord(string tableName, string indexName, object key)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         return ExecuteTableDirectResultSet(_connection, tableName, indexName, DbRangeOptions.Match,
                                            new[] { key });
      }

      /// <summary>
      /// Finds the rows for key and passes the set to ExecuteTableDirectDelete; a null set is
      /// skipped.
      /// </summary>
      private void DeleteRecord(string tableName, string indexName, object key)
      {
         SqlCeResultSet resultSet = ReadRecord(tableName, indexName, key);
         if (resultSet != null)
            ExecuteTableDirectDelete(resultSet);
      }

      /// <summary>
      /// Reads the whole table with no index, connecting first when needed.
      /// </summary>
      private SqlCeResultSet ReadAll(string tableName)
      {
         if (!IsConnected)
            Connect(DatabasePath);
         return ExecuteTableDirectResultSet(_connection, tableName);
      }

      #endregion

      #region Connection

      /// <summary>
      /// The setter flags a new path only when the value differs from the stored one, or when none
      /// is stored yet. For example, Connect("a.sdf") twice flags only once, and a later
      /// Connect("b.sdf") flags again, which makes Connect drop the connection to a.sdf.
      /// </summary>
      public String DatabasePath
      {
         get
         {
            return _databasePath;
         }
         set
         {
            if (String.IsNullOrEmpty(_databasePath) || !_databasePath.Equals(value))
            {
               _databasePath = value;
               _newDatabasePath = true;
            }
         }
      }

      /// <summary>
      /// A connection that exists but is closed reports false, so the record methods call Connect
      /// again, and Connect reopens it.
      /// </summary>
      public Boolean IsConnected
      {
         get
         {
            if (_connection == null)
               return false;
            return _connection.State == System.Data.ConnectionState.Open;
         }
      }

      /// <summary>
      /// Connects to the system database at the given path, creating it with its tables when there is none.
      /// </summary>
      /// <param name="path">The path of the system database file.</param>
      public void Connect(String path)
      {
         // The order matters: the path is stored first so that a changed path drops the old
         // connection before anything else runs. Otherwise the non-null connection to the previous
         // file would be reused below.
         DatabasePath = path;
         if (_newDatabasePath)
         {
            Disconnect();
            _newDatabasePath = false;
         }
         // A null or empty path throws InvalidDatabasePathException before any file work is done.
         if (String.IsNullOrEmpty(DatabasePath))
            throw new InvalidDatabasePathException(ResourceFetcher.GetResourceString("InvalidDatabasePathException"));

         // A missing file is created by CreateNewDatabase before the connection tries to open it.
         if (!File.Exists(DatabasePath))
            CreateNewDatabase(DatabasePath);

         if (_connection == null)
            _connection = new SqlCeConnection(String.Format(ConnectionString, DatabasePath));
         if (!IsConnected)
            _connection.Open();
         // Tables are verified on every Connect, including the reconnects made inside the record
         // methods.
         if (IsConnected)
            VerifyTablesExist();
      }

      /// <summary>
      /// Calling this when already disconnected does nothing, because _connection is null.
      /// </summary>
      public void Disconnect()
      {
         if (_connection != null)
         {
            _connection.Close();
            _connection.Dispose();
            _connection = null;
         }
      }

      #endregion

      #region Map Info

      /// <summary>
      /// Fills all four MapInfo columns into a new record and inserts it. Name is the primary key
      /// (PK_MapInfo_Name), so a second map with the same name breaks that constraint.
      /// </summary>
      public void AddMapInfoRecord(MapInfo mapInfo)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, MapInfoTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record["Name"] = mapInfo.Name;
               record["CreationDate"] = mapInfo.CreationDate;
               record["Description"] = mapInfo.Description;
               record["Path"] = mapInfo.Path;
               InsertAndSeekToRecord(resultSet, record);
            }
         }
      }

      /// <summary>
      /// Returns null, not an exception, when no map has this name.
      /// </summary>
      public MapInfo ReadMapInfoRecord(string name)
      {
         using (SqlCeResultSet resultSet = ReadRecord(MapInfoTableName, MapInfoIndexName, name))
         {
            if (resultSet == null || !resultSet.ReadFirst())
               return null;
            return resultSet.ToMapInfoRecord();
         }
      }

      /// <summary>
      /// Looks the row up by its current name and writes the columns by ordinal. Ordinals 0 to 3
      /// follow the CREATE TABLE order Name, CreationDate, Description, Path, so a change to that
      /// order would misplace the values. A different mapInfo.Name renames the key, and a missing
      /// row throws RecordNotFoundException.
      /// </summary>
      public void UpdateMapInfoRecord(string name, MapInfo mapInfo)
      {
         using (SqlCeResultSet resultSet = ReadRecord(MapInfoTableName, MapInfoIndexName, name))
         {
            if ((resultSet == null) || (!resultSet.ReadFirst()))
               throw new RecordNotFoundException("No record found.");
            resultSet.SetString(0, mapInfo.Name);
            resultSet.SetSqlDateTime(1, mapInfo.CreationDate);
            resultSet.SetString(2, mapInfo.Description);
            resultSet.SetString(3, mapInfo.Path);
            UpdateResultSet(resultSet);
         }
      }

      public void DeleteMapInfoRecord(string name)
      {
         DeleteRecord(MapInfoTableName, MapInfoIndexName, name);
      }

      #endregion

      #region Master Traits

      /// <summary>
      /// After the insert, reads the TraitID column of the set and returns it as the new trait's
      /// id. TraitId is IDENTITY(1,1), so the first trait added to a new database gets 1.
      /// </summary>
      public int AddTraitRecord(Trait trait)
      {
         if (!IsConnected)
            Connect(DatabasePath);

         Int32 databaseId;
         using (SqlCeCommand cmd = CreateCommand(_connection))
         {
            using (SqlCeResultSet resultSet = GetResultSet(cmd, MasterTraitsTableName))
            {
               SqlCeUpdatableRecord record = CreateUpdatableRecord(resultSet);
               record.Fill(trait);
               InsertAndSeekToRecord(resultSet, record);
               databaseId = (Int32)resultSet["TraitID"];
            }
         }
         return databaseId;
      }

      /// <summary>
      /// Converts every row of MasterTraits; an empty table gives an empty list.
      /// </summary>
      public List<Trait> GetMasterTraitRecordsAsList()
      {
         var list = new List<Trait>();
         using (SqlCeResultSet resultSet = ReadAll(MasterTraitsTableName))
         {
            while (resultSet.Read())
               list.Add(resultSet.ToTraitRecord());
         }
         return list;
      }

      /// <summary>
      /// Returns null when no trait has this id.
      /// </summary>
      public Trait ReadMasterTraitById(int traitId)
      {
         using (SqlCeResultSet resultSet = ReadRecord(MasterTraitsTableName, MasterTraitsIndexTraitId, traitId))
         {
            if (resultSet == null || !resultSet.ReadFirst())
               return null;
            return resultSet.ToTraitRecord();
         }
      }

      /// <summary>
      /// TemplateDetails references TraitId with ON DELETE CASCADE, so deleting a master trait also
      /// removes its rows from every template.
      /// </summary>
      public void DeleteMasterTraitsRecord(int traitId)
      {
         DeleteRecord(MasterTraitsTableName, MasterTraitsIndexTraitId, traitId);
      }

      #endregion

      #region Master Templates

      /// <summary>
      /// Converts every row of MasterTemplates; an empty table gives an empty list.
      /// </summary>
      public List<MasterTemplates> GetMasterTemplateRecordsAsList()
      {
         var list = new List<MasterTemplates>();
         using (SqlCeResultSet resultSet = ReadAll(MasterTemplatesTableName))
         {
            while (resultSet.Read())
               list.Add(resultSet.ToMasterTemplateRecord());
         }
         return list;
      }

      public MasterTemplates ReadMasterTemplateById(int templateId)
      {
         using (SqlCeResultSet resultSet = ReadRecord(MasterTemplatesTableName, MasterTemplatesIndexTemplateId, templateId))
         {
            if (resultSet == null || !resultSet.ReadFirst())
               return null;
            return resultSet.ToMasterTemplateRecord();
         }
      }

      /// <summary>
      /// The cascade on TemplateDetails.TemplateId removes the template's detail rows along with
      /// it.
      /// </summary>
      public void DeleteMasterTemplatesRecord(int templateId)
      {
         DeleteRecord(MasterTemplatesTableName, MasterTemplatesIndexTemplateId, templateId);
      }

      /// <summary>
      /// Reads the rows of a master template (TemplateId, TraitId, SortOrder) in their sort order.
      /// </summary>
      /// <param name="templateId">The ID of the master template.</param>
      /// <returns>A result set of the template's rows.</returns>
      public SqlCeResultSet ReadTemplateDetails(int templateId)
      {
         // The index covers (TemplateId, SortOrder) and the key matches only TemplateId, so all of
         // the template's rows come back ordered by SortOrder. The caller must dispose the
         // returned set.
         return ReadRecord(TemplateDetailsTableName, TemplateDetailsIndexTemplateId, templateId);
      }

      #endregion
   }
}
