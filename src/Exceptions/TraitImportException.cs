/*
 * Declares an exception type that adds nothing to Exception; each constructor passes its arguments
 * to the matching base constructor.
 */
using System;
namespace Velviza.Frs.Database.Exceptions
{
    public class TraitImportException : Exception
    {
        public TraitImportException() { }
        public TraitImportException(string message) : base(message) { }
        /// <summary>
        /// The wrapped exception stays reachable through InnerException.
        /// </summary>
        public TraitImportException(string message, Exception innerException) : base(message, innerException) { }
    }
}
