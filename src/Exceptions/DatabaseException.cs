using System;

namespace Velviza.Frs.Database.Exceptions
{
	/// <summary>
	/// This is the base of the mapped SQL CE exceptions. Each constructor sets ExceptionName after
	/// the base constructor runs, so the most derived class's name wins.
	/// </summary>
	public class DatabaseException : FrsException
	{
		#region Exceptions

		/// <summary>
		/// Constructor for the parent FRS exception class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		public DatabaseException(string message)
			//Base Class.
			: base(message)
		{
			// This replaces the "FrsException" set by the base constructor.
			ExceptionName = "DatabaseException";
		}

		/// <summary>
		/// Constructor for the parent FRS exception class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="innerExcetion">The exception that caused this one.</param>
		public DatabaseException(string message, Exception innerExcetion)
			: base(message, innerExcetion)
		{
			ExceptionName = "DatabaseException";
		}
		#endregion
	}

	/// <summary>
	/// ProcessSqlError throws this for native error 25009.
	/// </summary>
	public class InvalidDatabasePathException : DatabaseException
	{
		#region Exceptions

		/// <summary>
		/// Constructor for the invalid database path exception class
		/// SQLCE_INVALID_PATH
		/// </summary>
		/// <param name="message">The exception message.</param>
		public InvalidDatabasePathException(string message)
			//Base Class.
			: base(message)
		{
			// This sets the same name as the two-argument constructor, so the name does not depend
			// on which constructor was used.
			ExceptionName = "InvalidDatabasePathException";
		}

		/// <summary>
		/// Constructor for the invalid database path exception class
		/// SQLCE_INVALID_PATH
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="innerExcetion">The exception that caused this one.</param>
		public InvalidDatabasePathException(string message, Exception innerExcetion)
			: base(message, innerExcetion)
		{
			ExceptionName = "InvalidDatabasePathException";
		}
		#endregion
	}
}
