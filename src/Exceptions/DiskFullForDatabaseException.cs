using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when the disk holding a database is full.
    /// </summary>
    public class DiskFullForDatabaseException : DatabaseException
    {
        /// <summary>
        /// Constructs a new instance of DiskFullForDatabaseException.
        /// </summary>
        public DiskFullForDatabaseException(string message)
            : base(message)
        {
            // This string matches the class name, so keep the two in step if the class is renamed.
            // It is set after the base constructor has run.
            ExceptionName = "DiskFullForDatabaseException";
        }

        /// <summary>
        /// Constructs a new instance of DiskFullForDatabaseException.
        /// </summary>
        public DiskFullForDatabaseException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // This uses the same name as the message-only constructor, so both paths report alike.
            ExceptionName = "DiskFullForDatabaseException";
        }
    }
}
