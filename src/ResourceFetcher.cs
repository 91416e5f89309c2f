using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

namespace Velviza.Frs.Database {
    /// <summary>
    /// Wrapper class for the <see cref="ResourceManager" />.
    /// </summary>
    public static class ResourceFetcher {
        /// <summary>
        /// The base name must match the embedded resource's full name; if it does not, GetString
        /// throws MissingManifestResourceException rather than returning null.
        /// </summary>
        private static readonly ResourceManager ResourceManager = new ResourceManager ( "Velviza.Frs.Database.Localization.Localization", Assembly.GetExecutingAssembly ( ) );

        /// <summary>
        /// Gets or sets a value indicating if the current user interface culture.
        /// </summary>
        public static CultureInfo CurrentUICulture { get; set; }

        /// <summary>
        /// Returns the resource language specific string.
        /// </summary>
        /// <param name="resourceName">The key whose value to get.</param>
        /// <returns>The value of the resource localized for the current culture or <see langword="null"/> if the resource cannot be found.</returns>
        public static string GetResourceString ( string resourceName ) {
            // With no culture set, ResourceManager uses the calling thread's CurrentUICulture. A
            // key missing from every culture gives null.
            if( CurrentUICulture == null ) {
                return ResourceManager.GetString ( resourceName );
            }
            else {
                return ResourceManager.GetString( resourceName, CurrentUICulture );
            }
        }

        /// <summary>
        /// Checks to see if the string is a valid folder path on the OS.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns><see langword="true"/> if the folder path is valid on the current operating system or <see langword="false"/> otherwise.</returns>
        public static bool IsValidFolderPath ( string path ) {
            // Only the form of the path is checked and nothing on disk is read. A null path makes
            // IsMatch throw ArgumentNullException.
            if ( Environment.OSVersion.Platform == PlatformID.WinCE ) {
                // Windows CE has no drive letters: "\Storage Card\Data" matches, but a trailing
                // backslash fails unless the path is just "\".
                var regex = new Regex ( @"^(\\{1}|((\\{1})[^\\]([^/:*?<>""|]*))+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled );
                return regex.IsMatch ( path );
            }
            else if ( Environment.OSVersion.Platform == PlatformID.Unix ) {
                // Unix paths must start with "/"; one trailing slash is allowed, so "/home/user/"
                // matches.
                var regex = new Regex ( @"^(/{1}|((/{1})[^/\0]+)+/?)$", RegexOptions.Compiled );
                return regex.IsMatch ( path );
            }
            else {
                // Desktop paths need a drive letter or a leading backslash: "C:\Data" matches,
                // "C:" alone does not.
                var regex = new Regex ( @"^(([a-zA-Z]\:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>""|]*))+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled );
                return regex.IsMatch ( path );
            }
        }

        /// <summary>
        /// Checks to see if the string is a valid file path on the OS.
        /// </summary>
        /// <param name="filePath">The path to check</param>
        /// <returns><see langword="true"/> if the file exists on the current operating system or <see langword="false"/> otherwise.</returns>
        public static bool IsValidFilePath ( string filePath ) {
            if ( IsValidFolderPath ( filePath ) ) {
                // The last segment needs a dot followed by at least one character: "\a\b.txt"
                // passes, "\a\b." and "\a\b" fail.
                if ( Path.HasExtension ( filePath ) ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the current executing directory.
        /// </summary>
        /// <returns>A <see cref="string"/> of the current executing directory path.</returns>
        public static string GetCurrentExecutingPath ( ) {
            // CodeBase is a URI, not a path, so Uri.LocalPath converts it before the directory is
            // taken.
            string appPath = Path.GetDirectoryName ( new Uri ( Assembly.GetExecutingAssembly ( ).GetName ( ).CodeBase ).LocalPath );
            // The trailing separator lets callers append a file name directly.
            appPath = appPath + Path.DirectorySeparatorChar;
            return appPath;
        }
    }
}
