using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a database is used without an open connection.
    /// </summary>
    public class DatabaseConnectionNotOpenException : DatabaseException
    {
        /// <summary>
        /// Constructs a new instance of DatabaseConnectionNotOpenException.
        /// </summary>
        public DatabaseConnectionNotOpenException(string message)
            : base(message)
        {
            // The name is a plain string that does not follow renames of the class. Callers such
            // as FrsDatabase log ExceptionName, so keep it equal to the class name.
            ExceptionName = "DatabaseConnectionNotOpenException";
        }

        /// <summary>
        /// Constructs a new instance of DatabaseConnectionNotOpenException.
        /// </summary>
        public DatabaseConnectionNotOpenException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // Keep this literal the same as in the other constructor, so the logged name does not
            // depend on which constructor ran.
            ExceptionName = "DatabaseConnectionNotOpenException";
        }
    }
}
