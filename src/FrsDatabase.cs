using Velviza.Frs.Database;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;
using Velviza.FRS.Logger;
using Velviza.FRS.Database;

namespace Velviza.Frs.Database
{
    using System;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Data.SqlTypes;
    using System.IO;

    /// <summary>
    /// A single reference to the underlying FRS databases.
    /// </summary>
    /// <remarks>Controls the connections to the FRS Database.</remarks>
    public class FrsDatabase : IDisposable
    {
        /// <summary>
        /// Holds the shared instance. It is created on first access of Instance and cleared by
        /// DisposeInstance or Dispose.
        /// </summary>
        private static FrsDatabase _frsDatabase;

        /// <summary>
        /// Default navigation data used for newly created map templates.
        /// </summary>
        public static readonly NavigationData DefaultNavigationData = new NavigationData
        {
            Type = NavigationPattern.Serpentine,
            NumberOfObservors = 1,
            CurrentPlotId = 1,
            CurrentPrimaryObserverPlotId = 1,
            CurrentPrimaryDirection = Direction.Up,
            CurrentSecondaryDirection = Direction.Right,
            StartingPlotId = 1,
            StartingPrimaryDirection = Direction.Up,
            StartingSecondaryDirection = Direction.Right
        };

        #region Private Constructor
        /// <summary>
        /// Private instance initializing constructor.
        /// </summary>
        private FrsDatabase()
        {
            System = new SystemDatabase();
            Map = new MapDatabase();
        }

        #endregion

        #region Static Properties

        /// <summary>
        /// Gets whether the FrsDatabase instance is currently active.
        /// </summary>
        public static bool IsInstanceActive
        {
            get { return !(_frsDatabase == null); }
        }

        /// <summary>
        /// Allows only a single instance of this class.
        /// </summary>
        public static FrsDatabase Instance
        {
            get
            {
                // don't allow more than one instance.
                if (_frsDatabase == null)
                {
                    _frsDatabase = new FrsDatabase();
                }

                return _frsDatabase;
            }
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Path to save logs to.
        /// </summary>
        public string LogPath
        {
            // The path lives in a static on DatabaseErrorHandler. It is therefore shared and
            // outlives this instance.
            get { return DatabaseErrorHandler.LogPath; }
            set { DatabaseErrorHandler.LogPath = value; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Interacts with the map level database.
        /// </summary>
        public MapDatabase Map { get; private set; }

        /// <summary>
        /// Gets the System database.
        /// </summary>
        public SystemDatabase System { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Used to dispose of the frsDatabase.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // Take this object off the finalization queue so the finalizer does not get called.
        }

        /// <summary>
        /// Disposes of the instance of the FRS database.
        /// </summary>
        public static void DisposeInstance()
        {
            // This only drops the static reference and disconnects nothing. The next Instance call
            // builds a new object while the old one's connections stay as they were.
            _frsDatabase = null;
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Disposes of the resources placed on this method.
        /// </summary>
        /// <param name="disposing">Indicates whether to start the disposing process.</param>
        protected void Dispose(bool disposing)
        {
            //Dispose of any managed objects held in the member properties of this class
            if (disposing)
            {
                // The reference is cleared before disconnecting. Instance therefore hands out a
                // fresh object even if a Disconnect call below throws.
                DisposeInstance();

                //Make sure to disconnect the connections to the databases.
                System.Disconnect();
                Map.Disconnect();
            }
        }
        #endregion

        #region New Map Creation

        /// <summary>
        /// Creates a new FRS Map database and adds the map info record to the system database if specified.
        /// </summary>
        /// <param name="mapPath">The local or network path to the directory to contain the database.</param>
        /// <param name="mapSettings">The new map information to use in database creation.</param>
        /// <param name="addToSystemDb">Whether or not to add the map information to the system database.</param>
        /// <exception cref="InvalidDatabasePathException">Thrown if the file path is not a valid.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="mapSettings"/> is set to null.</exception>
        public void CreateNewMap(string mapPath, Map mapSettings, bool addToSystemDb)
        {
            //check that map Name is valid
            if (mapPath == string.Empty || mapPath.Length < 0 || !ResourceFetcher.IsValidFilePath(mapPath))
            {
                throw new InvalidDatabasePathException(
                    ResourceFetcher.GetResourceString("InvalidDatabasePathException"), null);
            }

            //check that map Settings is valid
            if(mapSettings == null)
            {
                throw new ArgumentNullException("mapSettings", "Can not be null");
            }

            //if the path does not exist create it
            if (!Directory.Exists(Path.GetDirectoryName(mapPath)))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(mapPath));
                }
                catch (IOException exception)
                {
                    throw new InvalidDatabasePathException(ResourceFetcher.GetResourceString("MapPathCreationError"), exception);
                }
            }

            // The map info record is written before the map file is created. If CreateMap fails
            // afterwards, the record remains.
            if(addToSystemDb)
            {
                // add map info record
                MapInfo mapInfo = new MapInfo
                                      {
                                          Name = mapSettings.Name,
                                          Description =
                                              mapSettings.Description ?? string.Empty,
                                          CreationDate = DateTime.Now,
                                          Path = mapPath
                                      };
            
                // if there is already a map in the system db
                // verify that the description and path are up to date.
                MapInfo duplicateMapInfo;
                try
                {
                    // add new map info record to system db.
                    System.AddMapInfoRecord(mapInfo);
                }
                catch (DuplicateRecordException)
                {
                    duplicateMapInfo = System.ReadMapInfoRecord(mapInfo.Name);

                    if (duplicateMapInfo.Path != mapInfo.Path)
                    {
                        // The update passes the whole new record, including its fresh
                        // CreationDate, not just the field that differed.
                        System.UpdateMapInfoRecord(mapInfo.Name, mapInfo);
                    }
                    else if (duplicateMapInfo.Description != mapInfo.Description)
                    {
                        System.UpdateMapInfoRecord(mapInfo.Name, mapInfo);
                    }
                }                
            }

            // If the file already exists, the code connects to it instead of creating it. In that
            // case mapSettings are not applied to the existing file.
            try
            {
                // create the map
                Map.CreateMap(mapPath, mapSettings);
            }
            catch (DatabaseFileAlreadyExistsException)
            {
                // db already exists just connect to it
                Map.Connect(mapPath);
            }
        }

        /// <summary>
        /// Creates a duplicate of the traits in a system template in a map template.
        /// </summary>
        /// <param name="templateId">The ID of the system template.</param>
        /// <returns>Whether the template already existed in the map.</returns>
        /// <exception cref="DatabaseException">Thrown if any unexpected database exception occurs.</exception>
        public bool CopyMasterTemplateToMapDatabase(int templateId)
        {
            // This is true only when a map template with the system template's name already
            // existed. If the system template reads as null, nothing is copied and false is
            // returned.
            bool rtn = false;

            // check out master template Id
            if (templateId <= 0)
            {
                throw new ArgumentOutOfRangeException("templateId", "must be greater than zero.");
            }
            
            // -1 marks that no map template ID has been read yet, and it is checked below.
            int mapTemplateId = -1;
            MasterTemplates systemTemplate = null;

            // get template name associated with master template Id.
            try
            {            
                systemTemplate = System.ReadMasterTemplateById(templateId);
            }
            catch (DatabaseException e)
            {
                ErrorLogger.WriteErrorToLog("Unable to read master template by id {0}", templateId);
                ErrorLogger.WriteErrorToLog(e.ExceptionName, e.Message, e.StackTrace);                
                throw;
            }
            if (systemTemplate != null)
            {
                // check to see if it already exists
                try
                {
                    // The map template is matched by name, not by ID. Column 0 of the result set
                    // is taken as the template ID.
                    using (SqlCeResultSet templateResultSet = Map.ReadTemplate(systemTemplate.Name))
                    {
                        rtn = templateResultSet.ReadFirst();

                        if (rtn)
                        {
                            mapTemplateId = templateResultSet.GetInt32(0);
                        }
                    }
                }
                catch (RecordNotFoundException)
                {
                    // didn't exist just continue.
                    rtn = false;
                }

                // if the thing actually existed it already had the traits associated with it.
                if (rtn)
                {
                    // get the id of the pre existing template.
                    if (mapTemplateId != -1)
                    {
                        // Traits are copied again even for an existing template. Duplicates are
                        // absorbed inside CopyAllTraits, so the copy can be repeated.
                        CopyAllTraits(systemTemplate.TemplateId, mapTemplateId);
                    }
                    else
                    {
                        ErrorLogger.WriteErrorToLog("Existing map template id did not get filled in properly.Still -1");
                        throw new DatabaseException("Unable to read template record id properly. Did the template record schema change?");
                    }
                }
                else
                {
                    // add navigation data
                    var navigationId = Map.AddNavigationDataRecord(DefaultNavigationData);


                    // add template record.
                    var template = new Template
                                        {
                                            CurrentNavigationId = navigationId, 
                                            Description = systemTemplate.Description, 
                                            Name = systemTemplate.Name,
                                            NextSequenceNumber = 1
                                        };

                    // The navigation record is already stored at this point. If adding the
                    // template fails, that navigation record is left behind.
                    try
                    {
                        mapTemplateId = Map.AddTemplateRecord(template);
                    }
                    catch (DatabaseException)
                    {
                        ErrorLogger.WriteErrorToLog("Error adding template Record to database.");
                        throw;
                    }

                    // mapTemplateId is the ID just returned by AddTemplateRecord, so the traits
                    // are linked to the new template.
                    CopyAllTraits(systemTemplate.TemplateId, mapTemplateId);
                }
            }
            return rtn;
        }
        #endregion
        #region Delete Map

        /// <summary>
        /// Deletes a map and the associated records from the system database.
        /// </summary>
        /// <param name="mapName">The name of the map to delete.</param>
        /// <returns>True if the map was successfully deleted, otherwise false.</returns>
        public bool DeleteMap(string mapName)
        {
            //get map info regarding the map to delete.
            MapInfo mapInfo;
            try
            {
                // A missing record comes back as null and is handled below. Only DatabaseException
                // is logged here.
                mapInfo = System.ReadMapInfoRecord(mapName);

            }
            catch (DatabaseException)
            {
                ErrorLogger.WriteErrorToLog("Unable to read Map info for '{0}' from system database.", mapName);
                throw;
            }

            // No record found in datatable.
            if (mapInfo == null)
            {
                // A map with no info record counts as already deleted.
                return true;
            }

            //close connection to the map to be deleted.
            try
            {

                // If the file is already gone, file deletion is skipped and only the info record
                // is removed.
                if (File.Exists(mapInfo.Path))
                {
                    //close connection to map database to allow it to be deleted.
                    Map.Disconnect();

                    // Delete the map
                    File.Delete(mapInfo.Path);

                    // Delete the related log file
                    string logFile = mapInfo.Path.Replace(".sdf", ".log");
                    // The log path swaps every ".sdf" in the path, so "C:\Maps\plot.sdf" gives
                    // "C:\Maps\plot.log". File.Delete does not throw when that file is absent.
                    File.Delete(logFile);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                ErrorLogger.WriteErrorToLog("Unauthorized Access Exception deleting file '{0}'", mapInfo.Path);
                ErrorLogger.WriteErrorToLog("UnauthorizedAccessException", ex.Message, ex.StackTrace);
                // Some failures are rewrapped with a localized message and no inner exception,
                // while others are rethrown as they are.
                throw new DatabaseException(ResourceFetcher.GetResourceString("UnauthorizedAccessException"));
            }
            catch (ArgumentNullException ex)
            {
                // ArgumentNullException derives from ArgumentException, so its catch must come
                // first. C# rejects the reverse order.
                ErrorLogger.WriteErrorToLog("ArgumentNullException deleting file '{0}'", mapInfo.Path);
                ErrorLogger.WriteErrorToLog("ArgumentNullException", ex.Message, ex.StackTrace);
                throw;
            }
            catch (ArgumentException ex)
            {
                ErrorLogger.WriteErrorToLog("ArgumentException deleting file '{0}'", mapInfo.Path);
                ErrorLogger.WriteErrorToLog("ArgumentException", ex.Message, ex.StackTrace);
                throw;
            }
            catch (DirectoryNotFoundException ex)
            {
                // DirectoryNotFoundException and PathTooLongException derive from IOException, so
                // both catches must stay above the IOException catch.
                ErrorLogger.WriteErrorToLog("DirectoryNotFoundException deleting file '{0}'", mapInfo.Path);
                ErrorLogger.WriteErrorToLog("DirectoryNotFoundException", ex.Message, ex.StackTrace);
                throw new DatabaseException(ResourceFetcher.GetResourceString("DirectoryNotFoundException"));
            }
            catch (PathTooLongException ex)
            {
                ErrorLogger.WriteErrorToLog("PathTooLongException deleting file '{0}'", mapInfo.Path);
                ErrorLogger.WriteErrorToLog("PathTooLongException", ex.Message, ex.StackTrace);
                throw new DatabaseException(ResourceFetcher.GetResourceString("PathTooLongException"));
            }
            catch (IOException ex)
            {
                ErrorLogger.WriteErrorToLog("IOException deleting file '{0}'", mapInfo.Path);
                ErrorLogger.WriteErrorToLog("IOException", ex.Message, ex.StackTrace);
                throw;
            }
            catch (NotSupportedException ex)
            {
                ErrorLogger.WriteErrorToLog("NotSupportedException deleting file '{0}'", mapInfo.Path);
                ErrorLogger.WriteErrorToLog("NotSupportedException", ex.Message, ex.StackTrace);
                throw;
            }

            // Remove the map's info record
            try
            {
                // The record is removed only after the file deletion succeeded. A failed deletion
                // leaves the record in place so the delete can be retried.
                System.DeleteMapInfoRecord(mapName);
            }
            catch (DatabaseException)
            {
                ErrorLogger.WriteErrorToLog("Unable to delete map info record '{0}'", mapName);
                throw;
            }
            // This always returns true; every failure is reported by throwing.
            return true;
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Will create trait and trait template records equal to those on the specified system template.
        /// </summary>
        /// <param name="systemTemplateId">The system template ID.</param>
        /// <param name="mapTemplateId">The map template ID.</param>
        private void CopyAllTraits(int systemTemplateId, int mapTemplateId)
        {
            // get traits
            using (SqlCeResultSet traitResultSet = System.ReadTemplateDetails(systemTemplateId))
            {
                while(traitResultSet.Read())
                {
                    // Column 1 of the template details is the master trait ID, and column 2 (used
                    // below) is its sort order.
                    var trait = System.ReadMasterTraitById(traitResultSet.GetInt32(1));
                    var newTrait = new Trait
                                    {
                                        DataSource = trait.DataSource,
                                        Length = trait.Length,
                                        DefaultValue = trait.DefaultValue,
                                        Description = trait.Description,
                                        Name = trait.Name,
                                        Precision = trait.Precision,
                                        Repetitive = trait.Repetitive,
                                        SystemTrait = trait.SystemTrait,
                                        Type = trait.Type
                                    };
                    try
                    {
                        newTrait.TraitId = Map.AddTraitRecord(newTrait);
                    }
                    catch (DuplicateRecordException)
                    {
                        // When a trait of the same name is already in the map, that existing trait
                        // and its ID are reused. Its stored properties take precedence over the
                        // master copy.
                        newTrait = Map.ReadTraitRecord(newTrait.Name);
                    }

                    //construct trait template data
                    TraitTemplates traitTemplate = new TraitTemplates();
                    if (newTrait.Repetitive)
                    {
                        // Repetitive traits are keyed by today's date at local midnight;
                        // non-repetitive traits get a null RepId.
                        traitTemplate.RepId = DateTime.Now.Date;
                    }
                    else
                    {
                        traitTemplate.RepId = SqlDateTime.Null;
                    }

                    traitTemplate.TemplateId = mapTemplateId;
                    traitTemplate.TraitId = newTrait.TraitId;
                    traitTemplate.SortOrder = traitResultSet.GetInt32(2);
                    traitTemplate.Visible = true;
                    traitTemplate.Editable = true;

                    //add trait template record to map
                    try
                    {
                        // A DuplicateRecordException means the link already exists and is ignored.
                        // In that case the other repetitive dates are not disabled.
                        Map.AddTraitTemplateRecord(traitTemplate);

                        if (newTrait.Repetitive)
                        {
                            DisableAllOtherRepetitiveDates(traitTemplate);
                        }
                    }
                    catch (DuplicateRecordException)
                    {                    
                    }
                }
            }
        }

        /// <summary>
        /// Disables all the reps for the trait in the specified template.
        /// </summary>
        /// <param name="template">The trait template to disable the rep for.</param>
        private void DisableAllOtherRepetitiveDates(TraitTemplates template)
        {
            // Rows whose rep ID differs from today's date have column 4 set to false. The row just
            // added for today is left untouched.
            using(var resultSet = Map.ReadTraitTemplate(template.TemplateId, template.TraitId, SqlDateTime.Null))
            {
                if (resultSet != null && resultSet.ReadFirst())
                {
                    do
                    {
                        var repId = resultSet.GetSqlDateTime(2);
                        var now = DateTime.Now;
                        // Comparing SqlDateTime gives a SqlBoolean. A null rep ID yields
                        // SqlBoolean.Null, which counts as false, so rows with a null rep ID are
                        // left unchanged.
                        if (repId != now.Date)
                        {
                            resultSet.SetBoolean(4, false);
                            // Update writes the changed row back through the result set and must
                            // follow each Set call.
                            resultSet.Update();
                        }
                    } while (resultSet.Read());

                    resultSet.Close();
                }
            }
        }
        #endregion
    }
}
