using System;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.FRS.Base.Exceptions
{
	///<summary>
	/// Exception thrown when a position cannot be found.
	///</summary>
	public class PositionNotFoundException : FrsException
	{
		///<summary>
		/// Constructor for the position not found exception class.
		///</summary>
		///<param name="message">The exception message.</param>
		public PositionNotFoundException(string message) : base(message)
		{
			// This class lives in a different namespace from the other exceptions but still
			// derives from FrsException. The name set here replaces "FrsException".
			ExceptionName = "PositionNotFoundException";
		}

		///<summary>
		/// Constructor for the position not found exception class.
		///</summary>
		///<param name="message">The exception message.</param>
		///<param name="innerExcetion">The exception that caused this one.</param>
		public PositionNotFoundException(string message, Exception innerExcetion)
			: base(message, innerExcetion)
		{
			ExceptionName = "PositionNotFoundException";
		}
	}
}
