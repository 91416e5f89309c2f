using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a file is not of the type expected.
    /// </summary>
    public class BadFileTypeException : FrsException
    {
        /// <summary>
        /// Constructs a new instance of BadFileTypeException.
        /// </summary>
        public BadFileTypeException(string message)
            : base(message)
        {
            ExceptionName = "BadFileTypeException";
        }

        /// <summary>
        /// Constructs a new instance of BadFileTypeException.
        /// </summary>
        public BadFileTypeException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            ExceptionName = "BadFileTypeException";
        }
    }
}
