using System;

namespace Velviza.Frs.Database.Exceptions
{

    /// <summary>
    /// Exception thrown when a file exists and should toasted
    /// </summary>
    /// <seealso cref="Velviza.Frs.Database.Exceptions.FrsException" />
    public class FileExistsException : FrsException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public FileExistsException(string message) : base(message)
        {
            // Assigned after the FrsException constructor has run, so this literal is the name an
            // instance reports.
            ExceptionName = "FileExistsException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public FileExistsException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Kept identical to the other constructor, so the name does not depend on which
            // overload built the instance.
            ExceptionName = "FileExistsException";
        }
    }
}
