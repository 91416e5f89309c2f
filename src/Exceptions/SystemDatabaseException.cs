using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Exception thrown when dealing with the system database
    /// </summary>
    /// <seealso cref="Velviza.Frs.Database.Exceptions.FrsException" />
    public class SystemDatabaseException : FrsException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDatabaseException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public SystemDatabaseException(string message) : base(message)
        {
            // Set after the FrsException constructor has run, so this literal is what an instance
            // reports.
            ExceptionName = "SystemDatabaseException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDatabaseException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public SystemDatabaseException(string message, Exception innerException) : base(message, innerException)
        {
            // Keep in step with the other constructor, so the reported name is the same whichever
            // overload is used.
            ExceptionName = "SystemDatabaseException";
        }
    }
}
