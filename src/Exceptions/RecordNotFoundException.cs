using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a database record is not found.
    /// </summary>
    public class RecordNotFoundException : DatabaseException
    {
        /// <summary>
        /// Constructs a new instance of RecordNotFoundException.
        /// </summary>
        public RecordNotFoundException(string message)
            : base(message)
        {
            // The name is a plain string that does not follow renames. Callers log ExceptionName,
            // so keep it equal to the class name.
            ExceptionName = "RecordNotFoundException";
        }

        /// <summary>
        /// Constructs a new instance of RecordNotFoundException.
        /// </summary>
        public RecordNotFoundException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // Keep this literal the same as in the other constructor so both paths log the same
            // name.
            ExceptionName = "RecordNotFoundException";
        }
    }
}
