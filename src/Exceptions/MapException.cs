using System;

namespace Velviza.Frs.Database.Exceptions
{
	/// <summary>
	/// Raised by the MapInfo setters when a name, description or path fails validation. The message
	/// comes from a resource string.
	/// </summary>
	public class MapException : FrsException
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="MapException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public MapException(string message)
			: base(message)
		{
			// Both constructors set the same ExceptionName.
			this.ExceptionName = "MapException";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MapException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public MapException(string message, Exception innerException)
			: base(message, innerException)
		{
			this.ExceptionName = "MapException";
		}

		#endregion
	}
}
