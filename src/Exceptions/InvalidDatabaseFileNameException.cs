using System;

namespace Velviza.Frs.Database.Exceptions {
    /// <summary>
    /// Represents an error that is thrown when a database file name is created does not meet the naming standard.
    /// </summary>
    /// <remarks>
    /// File names should be in the format name; where ; is the separator.
    /// <para>ex. Monroe County Tennessee; July 2nd, 2010 11:23:54+EST</para>
    /// </remarks>
    public class InvalidDatabaseFileNameException : DatabaseException {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDatabaseFileNameException"/> class.
        /// </summary>
        public InvalidDatabaseFileNameException ( string message )
            : base ( message ) {
            // ExceptionName is a fixed literal rather than taken from the type. Both constructors
            // must set the same string, or the reported name depends on which overload was used.
            ExceptionName = "InvalidDatabaseFileNameException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDatabaseFileNameException"/> class.
        /// </summary>
        public InvalidDatabaseFileNameException ( string message, Exception innerExcetion )
            : base ( message, innerExcetion ) {
            // Keep this in step with the literal in the other constructor.
            ExceptionName = "InvalidDatabaseFileNameException";
        }
    }
}
