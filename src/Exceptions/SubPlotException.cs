/*
 * Thrown by SubPlot's id setters; both constructors call FrsException and then replace
 * ExceptionName with "SubPlotException".
 */
using System;

namespace Velviza.Frs.Database.Exceptions
{
	public class SubPlotException : FrsException
	{
		public SubPlotException(string message)
			//Base class
			: base(message)
		{
			ExceptionName = "SubPlotException";
		}

		public SubPlotException(string message, Exception innerException)
			: base(message, innerException)
		{
			ExceptionName = "SubPlotException";
		}
	}
}
