/*
 * Base exception with a settable ExceptionName; both constructors set it to "FrsException", and
 * subclass constructors then overwrite it.
 */
using System;
using System.Data.SqlTypes;

namespace Velviza.Frs.Database.Exceptions
{
	public class FrsException :  Exception
	{
		public String ExceptionName {get; set;}

		public FrsException(String message) : base(message)
		{
			ExceptionName = "FrsException";
		}

		public FrsException(String message, Exception innerException)
			: base(message, innerException)
		{
			ExceptionName = "FrsException";
		}
	}
}
