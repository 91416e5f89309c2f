using System;

namespace Velviza.Frs.Database.DataCollections
{
    /// <summary>
    /// The exception that is thrown when the sort key given to a sortable collection is invalid.
    /// </summary>
    public class InvalidSortKeyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the Velviza.Frs.Database.DataCollections.InvalidSortKeyException
        /// class.
        /// </summary>
        public InvalidSortKeyException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Velviza.Frs.Database.DataCollections.InvalidSortKeyException
        /// class with a user defined message.
        /// </summary>
        /// <param name="message">
        /// A System.String to use as this instance's message.
        /// </param>
        public InvalidSortKeyException(string message)
            : base(message) {
        }

        /// <summary>
        /// Initializes a new instance of the Velviza.Frs.Database.DataCollections.InvalidSortKeyException
        /// class with a user defined message and inner exception.
        /// </summary>
        /// <param name="message">
        /// A System.String to use as this instance's message.
        /// </param>
        /// <param name="innerException">
        /// A System.Exception that caused this exception.
        /// </param>
        public InvalidSortKeyException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
