/*
 * An FrsException that sets its name to StringDataException. One constructor takes a message
 * alone, and the other also keeps the inner exception.
 */
using System;

namespace Velviza.Frs.Database.Exceptions
{
    public class StringDataException : FrsException
    {
        public StringDataException(string message)
            : base(message)
        {
            this.ExceptionName = "StringDataException";
        }

        public StringDataException(string message, Exception innerException)
            : base(message, innerException)
        {
            this.ExceptionName = "StringDataException";
        }
    }
}
