using System;

namespace Velviza.FRS.Database.Exceptions {
    /// <summary>
    /// Represents a FRS exception that occurred while trying to get the version.
    /// </summary>
    public class DatabaseVersionException : Exception {
        /// <summary>
        /// Creates a instance of the <see cref="DatabaseVersionException"/> class.
        /// </summary>
        public DatabaseVersionException ( ) { }

        /// <summary>
        /// Creates a instance of the <see cref="DatabaseVersionException"/> class with the message.
        /// </summary>
        public DatabaseVersionException ( string message )
            : base ( message ) { }

        /// <summary>
        /// Creates a instance of the <see cref="DatabaseVersionException"/> class with the message
        /// and inner exception.
        /// </summary>
        public DatabaseVersionException ( string message, Exception innerException )
            : base ( message, innerException ) { }
    }
}
