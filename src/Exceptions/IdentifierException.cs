namespace Velviza.Frs.Database.Exceptions
{
    using System;

    /// <summary>
    /// Identifier exception.
    /// </summary>
    public class IdentifierException : FrsException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">The message.</param>
        public IdentifierException(string message) : base(message)
        {
            // This runs after the base constructor, so it replaces any ExceptionName set there.
            // Both constructors assign the same name.
            this.ExceptionName = "IdentifierException";
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public IdentifierException(string message, Exception innerException)
            : base(message, innerException)
        {
            this.ExceptionName = "IdentifierException";
        }
    }
}
