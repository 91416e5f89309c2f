using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data {
    /// <summary>
    /// Class <see cref="SystemData"/> encapsulates Global System State data variables.
    /// The class is serialized to an xml file that is linked to the current user on the device.
    /// </summary>
    /// <remarks>
    /// If the xml file cannot be deserialized a default set of values are set.
    /// </remarks>
    [XmlRoot ( ElementName = "SystemData", Namespace = "urn:examplemaker:frs:systemdata", IsNullable = false )]
    [Serializable]
    public class SystemData {
        private const string DefaultBackupDirectory = @"My FRS Backups";
        private const string MyDocumentsPath = @"\My Documents";
        private const CollectionLevels DefaultCurrentCollectionLevel = CollectionLevels.PlotLevel;
        private const DateFormat DefaultCurrentDateFormat = DateFormat.MonthDayYear;
        private const Language DefaultCurrentLanguage = Language.English;
        private const string DefaultCurrentMapName = "Test";
        private const string DefaultCurrentTemplateName = "Disease";
        private const Unit DefaultCurrentUnit = Unit.English;

        // default directory paths
        private const string DefaultExportDirectory = @"My FRS Exports";
        private const string DefaultImportDirectory = @"My FRS Imports";
        private const string DefaultMapDirectory = @"My FRS Maps";
        private const int MaximumNameLength = 50;
        private readonly object _padlock;

        /// <summary>
        /// Gets or sets the activation code.
        /// </summary>
        /// <remarks>
        /// Should always be encrypted before it is stored.
        /// </remarks>
        private string _noteTakingActivationCode;

        private string _backupDirectory;
        private CollectionLevels _currentCollectionLevel;
        private DateFormat _currentDateFormat;
        private Language _currentLanguage;
        private string _currentMapName;
        private string _currentPlotLevelTemplateName;
        private string _currentSubPlotLevelTemplateName;
        private Unit _currentUnit;
        private string _exportDirectory;
        private string _filePath;
        private string _importDirectory;
        private string _noteTakingInstallDirectory;
        private string _fieldLayoutInstallDirectory;
        private string _mapDirectory;

        /// <summary>
        /// Gets or sets the registration number.
        /// </summary>
        /// <remarks>
        /// This value is the registation number for the user to activate the application.
        /// </remarks>
        private string _noteTakingRegistrationNumber;

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <remarks>
        /// This value is needed to boost the application from an evaluation to a licensed version.
        /// </remarks>
        private string _noteTakingSerialNumber;

        private string _fieldLayoutRegistrationNumber;
        private string _fieldLayoutSerialNumber;
        private string _fieldLayoutActivationCode;
        public string DefaultTraitsFileName = "MyTraits";

        /// <summary>
        /// Prevents a default instance of the <see cref="SystemData"/> class from being created.
        /// </summary>
        /// <remarks>
        /// The system data is saved to the public data directory on the mobile device. The same directory the FRS and Note Taking applications store their data in.
        /// <para><see href="http://msdn.microsoft.com/en-us/library/system.environment.specialfolder.aspx">Here</see> is a link on the special folders and their path on the Compact Framework.</para>
        /// </remarks>
        /// <exception cref="IOException">Thrown when the system data file cannot be saved to the mobile device.</exception>
        private SystemData ( ) {
            _padlock = new object ( );
            // ApplicationData resolves per user, so each user on the device gets a separate file.
            var pathToProgramData = Environment.GetFolderPath ( Environment.SpecialFolder.ApplicationData );
            _filePath = Path.Combine ( pathToProgramData, SystemDataFilePath );

            // check to see if the directory does not exists and if not create it.
            if( !Directory.Exists ( Path.GetDirectoryName ( _filePath ) ) ) {
                try {
                    Directory.CreateDirectory ( Path.GetDirectoryName ( _filePath ) );
                }
                catch( IOException ex ) {
                    throw new Velviza.Frs.Database.Exceptions.SystemDataException ( ResourceFetcher.GetResourceString ( "SystemDataDirectoryCreationError" ), ex );
                }
            }
        }

        /// <summary>
        /// Gets the file path of the system data file.
        /// </summary>
        public string FilePath {
            get { return _filePath; }
        }

        /// <summary>
        /// Gets or sets the FRS' collection level.
        /// </summary>
        public CollectionLevels CollectionLevel {
            get {
                CollectionLevels returnResults;
                // Each property locks for a single field, so while Load assigns them one by one a
                // reader can see a mix of old and new values.
                lock ( _padlock ) {
                    returnResults = this._currentCollectionLevel;
                }
                return returnResults;
            }
            set {
                lock ( _padlock ) {
                    this._currentCollectionLevel = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the current map.
        /// </summary>
        /// <exception cref="SystemDataException">Thrown when the setting the map name to a string greater than 50 characters.</exception>
        public string CurrentMapName {
            get {
                string returnResults;
                lock ( _padlock ) {
                    returnResults = this._currentMapName;
                }
                return returnResults;
            }
            set {
                // Only the upper bound is checked here, so an empty name is accepted, unlike
                // SubMap.Name.
                if( value.Length > MaximumNameLength ) {
                    throw new SystemDataException ( ResourceFetcher.GetResourceString ( "NameLengthError" ) );
                }
                lock ( _padlock ) {
                    this._currentMapName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the plot level collection template this device will use.
        /// </summary>
        /// <exception cref="SystemDataException">Thrown when the setting the map name to a string greater than 50 characters.</exception>
        public string CurrentPlotLevelTemplateName {
            get {
                string returnResults;
                lock ( _padlock ) {
                    returnResults = this._currentPlotLevelTemplateName;
                }
                return returnResults;
            }
            set {
                if( value.Length > MaximumNameLength ) {
                    throw new SystemDataException ( ResourceFetcher.GetResourceString ( "NameLengthError" ) );
                }
                lock ( _padlock ) {
                    this._currentPlotLevelTemplateName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the sub plot level collection template this device will use.
        /// </summary>
        /// <exception cref="SystemDataException">Thrown when the setting the map name to a string greater than 50 characters.</exception>
        public string CurrentSubPlotTemplateName {
            get {
                string returnResults;
                lock ( _padlock ) {
                    returnResults = this._currentSubPlotLevelTemplateName;
                }
                return returnResults;
            }
            set {
                if( value.Length > MaximumNameLength ) {
                    throw new SystemDataException ( ResourceFetcher.GetResourceString ( "NameLengthError" ) );
                }
                lock ( _padlock ) {
                    this._currentSubPlotLevelTemplateName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current system language (culture info).
        /// </summary>
        public Language CurrentLanguage {
            get {
                Language returnValue;
                lock ( _padlock ) {
                    returnValue = this._currentLanguage;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._currentLanguage = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the registration number.
        /// </summary>
        public string NoteTakingRegistrationNumber {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._noteTakingRegistrationNumber;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._noteTakingRegistrationNumber = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the activation code.
        /// </summary>
        public string NoteTakingActivationCode {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._noteTakingActivationCode;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._noteTakingActivationCode = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the file path of the map directory.
        /// </summary>
        /// <exception cref="SystemDataException">
        /// Thrown when the file path being set is has an invalid character in it.
        /// </exception>
        /// <remarks>
        /// The default directory is set if this is thrown during setting.
        /// 
        /// Valid characters are the <see href="http://msdn.microsoft.com/en-us/library/system.io.path.getinvalidpathchars.aspx">valid</see> characters for the Compact Framework 3.5.
        /// </remarks>
        public string MapDirectory {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._mapDirectory;
                }
                return returnValue;
            }
            set {
                // The setter catches the SystemDataException and stores the default folder instead
                // of rethrowing, so the getter never returns a rejected path.
                try {
                    ValidatePath ( value );
                    lock ( _padlock ) {
                        this._mapDirectory = value;
                    }
                }
                catch( SystemDataException ) {
                    this._mapDirectory = Path.Combine( MyDocumentsPath, DefaultMapDirectory );
                }
            }
        }

        /// <summary>
        /// Gets or sets the file path of the export directory.
        /// </summary>
        /// <exception cref="SystemDataException">
        /// Thrown when the file path being set is has an invalid character in it.
        /// </exception>
        /// <remarks>
        /// The default directory is set if this is thrown during setting.
        /// 
        /// Valid characters are the <see href="http://msdn.microsoft.com/en-us/library/system.io.path.getinvalidpathchars.aspx">valid</see> characters for the Compact Framework 3.5.
        /// </remarks>
        public string ExportDirectory {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._exportDirectory;
                }
                return returnValue;
            }
            set {
                // On an invalid value this falls back the same way as MapDirectory, using the
                // export default.
                try {
                    ValidatePath ( value );
                    lock ( _padlock ) {
                        this._exportDirectory = value;
                    }
                }
                catch( SystemDataException ) {
                    this._exportDirectory = Path.Combine( MyDocumentsPath, DefaultExportDirectory );
                }
            }
        }

        /// <summary>
        /// Gets or sets the file path of the Import directory.
        /// </summary>
        /// <exception cref="SystemDataException">
        /// Thrown when the file path being set is has an invalid character in it.
        /// </exception>
        /// <remarks>
        /// The default directory is set if this is thrown during setting.
        /// 
        /// Valid characters are the <see href="http://msdn.microsoft.com/en-us/library/system.io.path.getinvalidpathchars.aspx">valid</see> characters for the Compact Framework 3.5.
        /// </remarks>
        public string ImportDirectory {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._importDirectory;
                }
                return returnValue;
            }
            set {
                // On an invalid value this falls back the same way as MapDirectory, using the
                // import default.
                try {
                    ValidatePath ( value );
                    lock ( _padlock ) {
                        this._importDirectory = value;
                    }
                }
                catch( SystemDataException ) {
                    this._importDirectory = Path.Combine( MyDocumentsPath, DefaultImportDirectory );
                }
            }
        }

        /// <summary>
        /// Gets or sets the file path of the backup directory.
        /// </summary>
        /// <exception cref="SystemDataException">
        /// Thrown when the file path being set is has an invalid character in it.
        /// </exception>
        /// <remarks>
        /// The default directory is set if this is thrown during setting.
        /// 
        /// Valid characters are the <see href="http://msdn.microsoft.com/en-us/library/system.io.path.getinvalidpathchars.aspx">valid</see> characters for the Compact Framework 3.5.
        /// </remarks>
        public string BackupDirectory {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._backupDirectory;
                }
                return returnValue;
            }
            set {
                // On an invalid value this falls back the same way as MapDirectory, using the
                // backup default.
                try {
                    ValidatePath ( value );
                    lock ( _padlock ) {
                        this._backupDirectory = value;
                    }
                }
                catch( SystemDataException ) {
                    this._backupDirectory = Path.Combine( MyDocumentsPath, DefaultBackupDirectory );
                }
            }
        }

        /// <summary>
        /// Gets or sets the format the system uses the format the system uses for dates.
        /// </summary>
        public DateFormat CurrentDateFormat {
            get {
                DateFormat returnValue;
                lock ( _padlock ) {
                    returnValue = this._currentDateFormat;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._currentDateFormat = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Unit that the FRS should use.
        /// </summary>
        public Unit CurrentUnits {
            get {
                Unit returnValue;
                lock ( _padlock ) {
                    returnValue = this._currentUnit;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    _currentUnit = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the installation directory of Note Taking.
        /// </summary>
        public string NoteTakingInstallDirectory {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._noteTakingInstallDirectory;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._noteTakingInstallDirectory = value;
                }
            }
        }

        public string FieldLayoutInstallDirectory {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._fieldLayoutInstallDirectory;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._fieldLayoutInstallDirectory = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string NoteTakingSerialNumber {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._noteTakingSerialNumber;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._noteTakingSerialNumber = value;
                }
            }
        }

        public string FieldLayoutSerialNumber {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._fieldLayoutSerialNumber;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._fieldLayoutSerialNumber = value;
                }
            }
        }

        public string FieldLayoutRegistrationNumber {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._fieldLayoutRegistrationNumber;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._fieldLayoutRegistrationNumber = value;
                }
            }
        }

        public string FieldLayoutActivationCode {
            get {
                string returnValue;
                lock ( _padlock ) {
                    returnValue = this._fieldLayoutActivationCode;
                }
                return returnValue;
            }
            set {
                lock ( _padlock ) {
                    this._fieldLayoutActivationCode = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if the system data has been loaded.
        /// </summary>
        [XmlIgnore]
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Gets a value indicating if the application has an instance active.
        /// </summary>
        /// <value>True if an instance is active, false otherwise.</value>
        [XmlIgnore]
        public static bool IsInstanceActive {
            get {
                // Reading this first runs SingletonCreator's static initializer, which creates an
                // instance, so it stays true from then until DisposeInstance.
                return SingletonCreator.IsInstantiated;
            }
        }

        /// <summary>
        /// Gets the culture info for the current language the user is using.
        /// </summary>
        /// <returns>the current language culture.</returns>
        [XmlIgnore]
        public CultureInfo CurrentLanguageCulture {
            get {
                CultureInfo returnValue;
                lock ( _padlock ) {
                    switch( _currentLanguage ) {
                        case Language.French: {
                                // useUserOverride is false, so the culture uses its standard
                                // settings and ignores user customisations on the device. A new
                                // CultureInfo is built on each read.
                                returnValue = new CultureInfo ( "fr-FR", false );
                                break;
                            }
                        case Language.German: {
                                returnValue = new CultureInfo ( "de-DE", false );
                                break;
                            }
                        case Language.Italian: {
                                returnValue = new CultureInfo ( "it-IT", false );
                                break;
                            }
                        case Language.Spanish: {
                                returnValue = new CultureInfo ( "es-ES", false );
                                break;
                            }
                        // English, and any value outside the enum, map to en-US.
                        default: {
                                returnValue = new CultureInfo ( "en-US", false );
                                break;
                            }
                    }
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Creates an instance of the SystemData class providing it is not already instantiated.
        /// </summary>
        public static SystemData Instance {
            get {
                return SingletonCreator.Instance;
            }
        }

        /// <summary>
        /// Dispose any instance that is not already disposed.
        /// </summary>
        /// <remarks>Use this method only if the instance is not going to be used anymore.</remarks>
        public static void DisposeInstance ( ) {
            SingletonCreator.Dispose ( );
        }

        #region Instance Methods-IO

        /// <summary>
        /// Load the state from the xml file.
        /// </summary>
        /// <param name="remote">If there is an xml file on the remote system the remote xml file will be loaded</param>
        public void Load ( bool remote ) {
            var pathToProgramData = Environment.GetFolderPath ( Environment.SpecialFolder.ApplicationData );
            var fullPath = Path.Combine ( pathToProgramData, SystemDataFilePath );
            // A missing file is handled like an unreadable one: defaults are applied and written
            // out.
            if( File.Exists ( fullPath ) ) {
                try {
                    using( Stream s = new FileStream ( fullPath, FileMode.Open ) ) {
                        var serializer = new XmlSerializer ( typeof ( SystemData ) );
                        // Deserialize wraps malformed XML and unknown enum names in
                        // InvalidOperationException, which is why that exception also falls back
                        // to defaults below.
                        var systemData = ( SystemData )serializer.Deserialize ( s );

                        //assign the properties with the Default's instead of the backing variables because the properties validate and the backing variables do not.
                        CollectionLevel = systemData.CollectionLevel;
                        // A stored name longer than 50 characters throws SystemDataException here.
                        // The catches below do not handle it, so it leaves Load with IsLoaded
                        // still false.
                        CurrentMapName = systemData.CurrentMapName;
                        CurrentPlotLevelTemplateName = systemData.CurrentPlotLevelTemplateName;
                        CurrentSubPlotTemplateName = systemData.CurrentSubPlotTemplateName;
                        CurrentDateFormat = systemData.CurrentDateFormat;
                        CurrentLanguage = systemData.CurrentLanguage;
                        CurrentUnits = systemData.CurrentUnits;
                        NoteTakingRegistrationNumber = systemData.NoteTakingRegistrationNumber;
                        NoteTakingActivationCode = systemData.NoteTakingActivationCode;
                        // A missing or blank directory element comes back as null or whitespace,
                        // which ValidatePath rejects, so the setter stores the default folder
                        // instead.
                        MapDirectory = systemData.MapDirectory;
                        ExportDirectory = systemData.ExportDirectory;
                        ImportDirectory = systemData.ImportDirectory;
                        BackupDirectory = systemData.BackupDirectory;
                        // The install directories have no validation, so their fields are copied
                        // directly.
                        _noteTakingInstallDirectory = systemData._noteTakingInstallDirectory;
                        _fieldLayoutInstallDirectory = systemData._fieldLayoutInstallDirectory;
                        // Later saves go back to the same file that was read.
                        _filePath = fullPath;
                        //NTL Values
                        NoteTakingSerialNumber = systemData.NoteTakingSerialNumber;
                        NoteTakingRegistrationNumber = systemData.NoteTakingRegistrationNumber;
                        NoteTakingActivationCode = systemData.NoteTakingActivationCode;

                        //FL values
                        FieldLayoutActivationCode = systemData.FieldLayoutActivationCode;
                        FieldLayoutRegistrationNumber = systemData.FieldLayoutRegistrationNumber;
                        FieldLayoutSerialNumber = systemData.FieldLayoutSerialNumber;
                    }
                }
                catch ( XmlException ) {
                    SetDefault ( );
                }
                catch ( InvalidOperationException ) {
                    SetDefault ( );
                }
                catch ( IOException ) {
                    SetDefault ( );
                }
            }
            else {
                SetDefault ( );
            }
            // This is set even after falling back to defaults, so Instance does not reload on
            // every access.
            IsLoaded = true;
        }

        /// <summary>
        /// Saves the file state to the entity file.
        /// </summary>
        public void Save ( ) {
            try {
                // If the field is empty, this recomputes the same path the constructor uses.
                if( string.IsNullOrEmpty ( _filePath ) ) {
                    _filePath = Path.Combine ( Environment.GetFolderPath ( Environment.SpecialFolder.ApplicationData ), SystemDataFilePath );
                }
                // FileMode.Create replaces any existing file in full.
                using( Stream s = new FileStream ( _filePath, FileMode.Create ) ) {
                    var namespaces = new XmlSerializerNamespaces ( );
                    // Mapping the empty prefix to the root namespace writes it as the default
                    // namespace and leaves out the xsi and xsd declarations.
                    namespaces.Add ( "", "urn:examplemaker:frs:systemdata" );
                    // XmlSerializer writes public read/write properties and public fields,
                    // including DefaultTraitsFileName. Get-only FilePath and the XmlIgnore members
                    // are not stored. Enums are written by member name, so renaming a member makes
                    // old files fall back to defaults on Load.
                    var serializer = new XmlSerializer ( typeof ( SystemData ) );
                    serializer.Serialize ( s, this, namespaces );
                }
            }
            catch ( IOException e ) {
                throw new SystemDataException ( ResourceFetcher.GetResourceString ( "SystemDataSerializeError" ), e );
            }
            catch ( XmlException e ) {
                throw new SystemDataException ( ResourceFetcher.GetResourceString ( "SystemDataSerializeError" ), e );
            }
        }

        #endregion Instance Methods-IO

        /// <summary>
        /// Sets the system data to the default values.
        /// </summary>
        private void SetDefault ( ) {
            CollectionLevel = DefaultCurrentCollectionLevel;
            CurrentMapName = DefaultCurrentMapName;
            CurrentPlotLevelTemplateName = DefaultCurrentTemplateName;
            CurrentSubPlotTemplateName = DefaultCurrentTemplateName;
            CurrentDateFormat = DefaultCurrentDateFormat;
            CurrentLanguage = DefaultCurrentLanguage;
            CurrentUnits = DefaultCurrentUnit;
            // Licence values are reset to empty strings rather than null, so the saved file keeps
            // their elements.
            NoteTakingRegistrationNumber = string.Empty;
            NoteTakingActivationCode = string.Empty;
            NoteTakingSerialNumber = string.Empty;
            FieldLayoutActivationCode = string.Empty;
            FieldLayoutSerialNumber = string.Empty;
            FieldLayoutRegistrationNumber = string.Empty;

            // The defaults are fixed valid paths, so they bypass the setters. For example,
            // Path.Combine(@"\My Documents", "My FRS Maps") gives @"\My Documents\My FRS Maps".
            _mapDirectory = Path.Combine ( MyDocumentsPath, DefaultMapDirectory );
            _exportDirectory = Path.Combine ( MyDocumentsPath, DefaultExportDirectory );
            _importDirectory = Path.Combine ( MyDocumentsPath, DefaultImportDirectory );
            _backupDirectory = Path.Combine ( MyDocumentsPath, DefaultBackupDirectory );
            // Saving here replaces a missing or unreadable file with defaults on disk. A
            // SystemDataException from Save propagates out of Load.
            Save ( );
        }

        /// <summary>
        /// Validate the file path contains any invalid characters.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <exception cref="Velviza.Frs.Database.Exceptions.SystemDataException">Thrown when the file path being set has an invalid character in it.</exception>
        /// <remarks>
        /// Valid characters are the <see href="http://msdn.microsoft.com/en-us/library/system.io.path.getinvalidpathchars.aspx">valid</see> characters for the Compact Framework 3.5.
        /// </remarks>
        private static void ValidatePath ( string path ) {
            // Whitespace-only input is rejected the same as null or empty, so "   " trims to empty
            // and fails here.
            if( path == null || string.IsNullOrEmpty ( path.Trim ( ) ) ) {
                throw new Velviza.Frs.Database.Exceptions.SystemDataException ( ResourceFetcher.GetResourceString ( "FilePathEmpty" ) );
            }
            try {
                // Only the root portion, such as a drive or a leading backslash, is checked for
                // invalid characters. GetPathRoot itself throws ArgumentException for some
                // malformed paths, and that is mapped to the same SystemDataException below.
                var pathRoot = Path.GetPathRoot ( path );
                if( pathRoot.IndexOfAny ( Path.GetInvalidPathChars ( ) ) >= 0 ) {
                    throw new Velviza.Frs.Database.Exceptions.SystemDataException ( ResourceFetcher.GetResourceString ( "FilePathInvalid" ) );
                }
            }
            catch ( ArgumentException ) {
                throw new Velviza.Frs.Database.Exceptions.SystemDataException ( ResourceFetcher.GetResourceString ( "FilePathInvalid" ) );
            }
        }

        /// <summary>
        /// Gets the DateTime string in the <see cref="DateFormat"/> style.
        /// </summary>
        /// <param name="dateTime"></param>
        public string GetDateTimeString ( DateTime dateTime ) {
            // The "/" in these custom formats is replaced by the current thread culture's date
            // separator, not that of CurrentLanguageCulture.
            switch( CurrentDateFormat ) {
                case DateFormat.DayMonthYear: {
                    return dateTime.ToString ( "dd/MM/yyyy" );
                }
                case DateFormat.MonthDayYear: {
                    return dateTime.ToString ( "MM/dd/yyyy" );
                }
                // This branch is reached only for values outside DateFormat, since both members
                // are handled above.
                default: {
                    return dateTime.ToString ( CurrentLanguageCulture );
                }
            }
        }

        /// <summary>
        /// Enumerator for the CollectionLevel
        /// </summary>
        public enum CollectionLevels {
            /// <summary>
            /// These member names are what the XML file stores, so renaming them breaks reading
            /// existing files.
            /// </summary>
            PlotLevel = 0,
            SubPlotLevel = 1,
            Both = 2
        }

        /// <summary>
        /// Enumerator for the year format.
        /// </summary>
        public enum DateFormat {
            DayMonthYear = 0,
            MonthDayYear = 1
        }

        /// <summary>
        /// Enumerator for the language.
        /// </summary>
        public enum Language {
            English = 0,
            French = 1,
            German = 2,
            Italian = 3,
            Spanish = 4
        }

        /// <summary>
        /// Enumerator for the unit.
        /// </summary>
        public enum Unit {
            English = 0,
            Metric = 1
        }

        private class SingletonCreator {
            /// <summary>
            /// The static initializer constructs an instance without loading it. An exception from
            /// the constructor surfaces as a TypeInitializationException on first use of
            /// SingletonCreator.
            /// </summary>
            private static SystemData _instance = new SystemData ( );

            public static bool IsInstantiated {
                get { return !( _instance == null ); }
            }

            /// <summary>
            /// Returns the active instance of the class if there is one and creates it if it is not active.
            /// </summary>
            /// <exception cref="SystemDataException">Thrown when there is a problem loading the system data type and defaults have been loaded.</exception>
            internal static SystemData Instance {
                get {
                    if( _instance == null ) {
                        _instance = new SystemData ( );
                    }
                    // Loading happens on the first Instance access rather than at construction.
                    if( !_instance.IsLoaded ) {
                        try {
                            _instance.Load ( false );
                        }
                        catch ( SystemDataException ) {
                            // Dropping the instance makes the next access construct and load again
                            // instead of returning an unloaded one. SystemDataException reaches
                            // here when SetDefault cannot save, or when a stored name exceeds 50
                            // characters.
                            _instance = null;
                            throw;
                        }
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// Disposes an instance if it is not already disposed.
            /// </summary>
            public static void Dispose ( ) {
                // Only the reference is dropped. The next Instance access builds and loads a new
                // one from disk, so unsaved changes are lost.
                if( _instance != null ) {
                    _instance = null;
                }
            }
        }

        /// <summary>
        /// The path is relative to ApplicationData. The doubled backslashes are C# escapes for
        /// single separators.
        /// </summary>
        private const string SystemDataFilePath = "Example Maker\\FRS\\SystemData.xml";
        private const string SystemDataRemoteFilePath = "Example Maker\\FRS\\remoteFiles\\SystemData.xml";
    }
}
