using System;

namespace Velviza.Frs.Database.Exceptions
{
    /// <summary>
    /// Exception thrown when the database utility has problems performing operations with plots
    /// </summary>
    /// <seealso cref="Velviza.Frs.Database.Exceptions.FrsException" />
    public class PlotException : FrsException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlotException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PlotException(string message) : base(message)
        {
            // Set after the base constructor, so this value is what a caught PlotException
            // reports.
            ExceptionName = "PlotException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public PlotException(string message, Exception innerException) : base(message, innerException)
        {
            // Same literal as the message-only constructor, so both overloads report one name.
            ExceptionName = "PlotException";
        }
    }
}
