/*
 * Defines a DatabaseException subtype whose two constructors pass the message, and optionally an
 * inner exception, to the base and record its type name.
 */
using System;

namespace Velviza.Frs.Database.Exceptions
{
	public class DatabaseFileAlreadyExistsException : DatabaseException
	{
		public DatabaseFileAlreadyExistsException(string message)
			: base(message)
		{
			// Runs after the base constructor, so this name replaces any ExceptionName the base
			// set.
			this.ExceptionName = "DatabaseFileAlreadyExistsException";
		}

		public DatabaseFileAlreadyExistsException(string message, Exception innerExcetion)
			: base(message, innerExcetion)
		{
			ExceptionName = "DatabaseFileAlreadyExistsException";
		}
	}
}
