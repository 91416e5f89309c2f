using System;

namespace Velviza.Frs.Database.Exceptions
{
	/// <summary>
	/// Exception class for Navigation error exceptions.
	/// </summary>
	public class NavigationException : FrsException
	{		
		/// <summary>
		/// Constructor for the Navigation Exception class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		public NavigationException(string message)
			//Base class
			: base(message)
		{
			// This runs after the base constructor and replaces "FrsException". Both constructors
			// must set the same name.
			ExceptionName = "NavigationException";
		}

		/// <summary>
		/// Constructor for the Navigation Exception class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public NavigationException(string message, Exception innerException)
			: base(message, innerException)
		{
			ExceptionName = "NavigationException";
		}
	}
}
