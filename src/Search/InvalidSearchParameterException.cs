using System;

namespace Velviza.Frs.Database.Search
{
	/// <summary>
	/// Exception object used when the user searches on a trait or identifier that does not exist in the database.
	/// </summary>
	public class InvalidSearchParameterException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public InvalidSearchParameterException() {}

		///<summary>
		/// Constructor forwards the message to the <see cref="Exception"/> constructor.
		///</summary>
		///<param name="message">The message encapsulated by this object.</param>
		public InvalidSearchParameterException(string message) : base(message) {}

		///<summary>
		/// Constructor forwards the message and inner exception to the <see cref="Exception"/> constructor.
		///</summary>
		///<param name="message">The message encapsulated by this object.</param>
		///<param name="innerException">The inner exception that triggered <i>this</i> exception to be thrown.</param>
		public InvalidSearchParameterException(string message, Exception innerException) : base(message, innerException) {}
	}
}
