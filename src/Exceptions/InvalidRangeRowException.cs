using System;

namespace Velviza.Frs.Database.Exceptions
{
	/// <summary>
	/// Sets ExceptionName to the class name in both constructors, so code that handles FrsException
	/// can tell this error apart without a type check.
	/// </summary>
	public class InvalidRangeRowException : FrsException
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidRangeRowException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public InvalidRangeRowException(string message)
			: base(message)
		{
			// This string must stay in step with the class name.
			this.ExceptionName = "InvalidRangeRowException";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidRangeRowException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public InvalidRangeRowException(string message, Exception innerException)
			: base(message, innerException)
		{
			this.ExceptionName = "InvalidRangeRowException";
		}

		#endregion
	}
}
