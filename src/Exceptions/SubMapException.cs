using System;

namespace Velviza.Frs.Database.Exceptions
{
	/// <summary>
	/// SubMap Exception class.
	/// </summary>
	public class SubMapException : FrsException
	{		
		/// <summary>
		/// SubMap Exception constructor
		/// </summary>
		/// <param name="message">The exception message.</param>
		public SubMapException(string message)
			//Base class
			: base(message)
		{
			// This replaces the "FrsException" set by the base constructor, and it matches the
			// other constructor.
			ExceptionName = "SubMapException";
		}

		/// <summary>
		/// SubMap Exception constructor
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public SubMapException(string message, Exception innerException)
			: base(message, innerException)
		{
			ExceptionName = "SubMapException";
		}
	}
}
