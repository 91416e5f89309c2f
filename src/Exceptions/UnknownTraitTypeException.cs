using System;

namespace Velviza.Frs.Database.Exceptions
{
    // These exceptions can be thrown by the database API when it has encountered an error while accessing information
    // from the database.
    public class UnknownTraitTypeException : FrsException
    {
        #region Constructors and Destructors

        /// <summary>
        /// Each exception in this file sets its own ExceptionName in both constructors, so handlers
        /// reading the name get the same value whether or not an inner exception was passed.
        /// </summary>
        public UnknownTraitTypeException(string message)
            : base(message)
        {
            ExceptionName = "UnknownTraitTypeException";
        }

        public UnknownTraitTypeException(string message, Exception innerExcetion)
            : base(message, innerExcetion)
        {
            ExceptionName = "UnknownTraitTypeException";
        }

        #endregion Constructors and Destructors
    }

    /// <summary>
    /// Error that describes an condition that caused a template to fail.
    /// </summary>
    public class TemplateException : FrsException
    {
        #region Constructors and Destructors

        /// <summary>
        /// Carries the condition that made a template fail in its message.
        /// </summary>
        public TemplateException(string message)
            : base(message)
        {
            ExceptionName = "TemplateException";
        }

        public TemplateException(string message, Exception innerException)
            : base(message, innerException)
        {
            ExceptionName = "TemplateException";
        }

        #endregion Constructors and Destructors
    }

    /// <summary>
    /// Follows the same constructor pattern as the other exceptions here.
    /// </summary>
    public class EmptyStringValueException : FrsException
    {
        #region Constructors and Destructors

        public EmptyStringValueException(string message)
            : base(message)
        {
            ExceptionName = "EmptyStringValueException";
        }

        public EmptyStringValueException(string message, Exception innerException)
            : base(message, innerException)
        {
            ExceptionName = "EmptyStringValueException";
        }

        #endregion Constructors and Destructors
    }
}
