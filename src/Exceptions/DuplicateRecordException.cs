using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// An exception thrown when a duplicate database record is detected.
    /// </summary>
    public class DuplicateRecordException : DatabaseException
    {
        /// <summary>
        /// Creates a new instance of the DuplicateRecordException.
        /// </summary>
        /// <param name="message">
        /// The message to be displayed to the user.
        /// </param>
        public DuplicateRecordException(string message) : base(message)
        {
            // The literal must match the class name. It is assigned after the base constructor, so
            // any value the base sets is overwritten.
            this.ExceptionName = "DuplicateRecordException";
        }

        /// <summary>
        /// Creates a new instance of the DuplicateRecordException.
        /// </summary>
        /// <param name="message">
        /// The message to be displayed to the user.
        /// </param>
        /// <param name="innerExcetion">
        /// The exception that caused this exception to be thrown.
        /// </param>
        public DuplicateRecordException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // Sets the same name as the other constructor, so the name does not change when an
            // inner exception is supplied.
            this.ExceptionName = "DuplicateRecordException";
        }
    }
}
