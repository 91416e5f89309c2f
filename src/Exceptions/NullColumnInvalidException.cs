/*
 * Defines two database error types that differ only in the name they record. Each constructor
 * passes the message, and optionally the inner exception, to DatabaseException, then sets
 * ExceptionName to its own class name.
 */
using System;

namespace Velviza.Frs.Database.Exceptions
{
    public class NullColumnInvalidException : DatabaseException
    {
        public NullColumnInvalidException(string message)
            : base(message)
        {
            ExceptionName = "NullColumnInvalidException";
        }

        public NullColumnInvalidException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            ExceptionName = "NullColumnInvalidException";
        }
    }

    /// <summary>
    /// Kept as a separate type so callers can catch it apart from the null-column error.
    /// </summary>
    public class DatabaseFileSharingException : DatabaseException
    {
        public DatabaseFileSharingException(string message)
            : base(message)
        {
            ExceptionName = "DatabaseFileSharingException";
        }

        public DatabaseFileSharingException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            ExceptionName = "DatabaseFileSharingException";
        }
    }
}
