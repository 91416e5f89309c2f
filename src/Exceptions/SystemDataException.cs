using System;

namespace Velviza.Frs.Database.Exceptions {
    /// <summary>
    /// Represents a library exception that occurred while setting System State data variables.
    /// Look at the <see cref="Exception.Message"/> to see the reason.
    /// </summary>
    public class SystemDataException : FrsException {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDataException"/> class.
        /// </summary>
        public SystemDataException ( string message )
            : base ( message ) {
            // A fixed literal, so renaming the class does not change it. Keep it the same as in
            // the other constructor.
            ExceptionName = "SystemDataException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDataException"/> class.
        /// </summary>
        public SystemDataException ( string message, Exception innerException )
            : base ( message, innerException ) {
            ExceptionName = "SystemDataException";
        }
    }
}
