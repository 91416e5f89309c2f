using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Exception thrown when invalid database parameters are supplied to the 
    /// Database class.
    /// </summary>
    public class InvalidDatabaseParameterException : DatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDatabaseParameterException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public InvalidDatabaseParameterException(string message)
            : base(message)
        {
            // Assigned after the DatabaseException constructor has run, so this literal is the
            // name an instance reports.
            ExceptionName = "InvalidDatabaseParameterException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidDatabaseParameterException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerExcetion">The inner excetion.</param>
        public InvalidDatabaseParameterException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            // Must match the string in the other constructor. Renaming the class means changing
            // both literals by hand.
            ExceptionName = "InvalidDatabaseParameterException";
        }
    }
}
