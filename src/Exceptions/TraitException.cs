using System;

namespace Velviza.Frs.Database.Exceptions {
    /// <summary>
    /// Represents a library exception that occurred while setting Trait data variables.
    /// Look at the <see cref="Exception.Message"/> to see the reason.
    /// </summary>
    public class TraitException : FrsException {
        /// <summary>
        /// Initializes a new instance of the <see cref="TraitException"/> class.
        /// </summary>
        public TraitException (string message)
            : base (message) {
            // A fixed literal independent of the type name. Both constructors must set the same
            // string.
            ExceptionName = "TraitException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TraitException"/> class.
        /// </summary>
        public TraitException (string message, Exception innerException)
            : base (message, innerException) {
            ExceptionName = "TraitException";
        }
    }
}
