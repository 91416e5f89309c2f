using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a database file is not found.
    /// </summary>
    public class DatabaseFileNotFoundException : DatabaseException
    {
        /// <summary>
        /// Constructs a new instance of DatabaseFileNotFoundException.
        /// </summary>
        public DatabaseFileNotFoundException(string message)
            : base(message)
        {
            // This string matches the class name, so keep the two in step if the class is renamed.
            // It is set after the base constructor has run.
            ExceptionName = "DatabaseFileNotFoundException";
        }

        /// <summary>
        /// Constructs a new instance of DatabaseFileNotFoundException.
        /// </summary>
        public DatabaseFileNotFoundException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // This uses the same name as the message-only constructor, so both paths report alike.
            ExceptionName = "DatabaseFileNotFoundException";
        }
    }
}
