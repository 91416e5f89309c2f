using System;


namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// An exception thrown when a database table is accessed that does not exist.
    /// </summary>
    public class DatabaseTableDoesNotExistException : DatabaseException
    {
        /// <summary>
        /// Creates a new instance of the DatabaseTableDoesNotExistException.
        /// </summary>
        /// <param name="message">
        /// The message to be displayed to the user.
        /// </param>
        public DatabaseTableDoesNotExistException(string message) : base(message)
        {
            // The name is a string literal. It has to be kept in step with the class name by hand,
            // and set after the base constructor runs.
            this.ExceptionName = "DatabaseTableDoesNotExistException";
        }

        /// <summary>
        /// Creates a new instance of the DatabaseTableDoesNotExistException.
        /// </summary>
        /// <param name="message">
        /// The message to be displayed to the user.
        /// </param>
        /// <param name="innerExcetion">
        /// The exception that caused this exception to be thrown.
        /// </param>
        public DatabaseTableDoesNotExistException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // Sets the same literal as the single-argument constructor, so the reported name does
            // not depend on whether an inner exception is present.
            this.ExceptionName = "DatabaseTableDoesNotExistException";
        }
    }
}
