using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// An exception thrown when a map database file couldn't be determined as either SQLCE or XML.
    /// </summary>
    public class UnknownDatabaseFileFormatException : DatabaseException
    {
        /// <summary>
        /// Creates a new instance of the UnknownDatabaseFileFormatException.
        /// </summary>
        /// <param name="message">
        /// The message to be displayed to the user.
        /// </param>
        public UnknownDatabaseFileFormatException(string message)
            : base(message)
        {
            // This literal is the reported exception name and must stay identical to the class
            // name. It overwrites anything the base constructor set.
            this.ExceptionName = "UnknownDatabaseFileFormatException";
        }

        /// <summary>
        /// Creates a new instance of the UnknownDatabaseFileFormatException.
        /// </summary>
        /// <param name="message">
        /// The message to be displayed to the user.
        /// </param>
        /// <param name="innerExcetion">
        /// The exception that caused this exception to be thrown.
        /// </param>
        public UnknownDatabaseFileFormatException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // Sets the same literal as the message-only constructor, so wrapping an inner
            // exception does not change the reported name.
            this.ExceptionName = "UnknownDatabaseFileFormatException";
        }
    }
}
