using System;

namespace Velviza.Frs.Database.Exceptions
{
	/// <summary>
	/// This class is sealed, so it cannot be subclassed. Both constructors set ExceptionName to the
	/// class name so handlers can identify it.
	/// </summary>
	public sealed class MapSizeException : FrsException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MapSizeException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public MapSizeException(string message)
			: base(message)
		{
			this.ExceptionName = "MapSizeException";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MapSizeException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public MapSizeException(string message, Exception innerException)
			: base(message, innerException)
		{
			this.ExceptionName = "MapSizeException";
		}
	}
}
