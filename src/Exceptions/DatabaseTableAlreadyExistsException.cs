using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a database table already exists.
    /// </summary>
    public class DatabaseTableAlreadyExistsException : DatabaseException
    {
        /// <summary>
        /// Constructs a new instance of DatabaseTableAlreadyExistsException.
        /// </summary>
        public DatabaseTableAlreadyExistsException(string message)
            : base(message)
        {
            // This string matches the class name, so keep the two in step if the class is renamed.
            // It is assigned only after the base constructor has finished.
            ExceptionName = "DatabaseTableAlreadyExistsException";
        }

        /// <summary>
        /// Constructs a new instance of DatabaseTableAlreadyExistsException.
        /// </summary>
        public DatabaseTableAlreadyExistsException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // This must stay identical to the name in the message-only constructor, so that either
            // path reports the same name.
            ExceptionName = "DatabaseTableAlreadyExistsException";            
        }
    }
}
