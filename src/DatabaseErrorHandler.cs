/*
 * Turns SQL Server Compact errors into the library's typed exceptions and writes error details to
 * a shared log. ProcessSqlError switches on the native error number. A native number of 0 passes
 * the exception to ProcessSqlHResultError, which switches on a number derived from HResult
 * instead. Every branch of both methods throws, and only codes that match no case are logged
 * before the throw. The static logger is connected on first use through ConnectLogger, which reads
 * LogPath, so LogPath only takes effect if it is set before the first error is logged.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.DataCollections;
using Velviza.Frs.Database.Exceptions;
using Velviza.FRS.Logger;

namespace Velviza.Frs.Database
{
	/// <summary>
	/// Global database error logging class.
	/// </summary>
	internal class DatabaseErrorHandler
	{
      /// <summary>
      /// Shared by LogError and LogSqlCeException. It is set only after CreateLog returns, so a
      /// connection that fails is tried again on the next log call.
      /// </summary>
      private static bool _loggerConnected;

      public static string LogPath { get; set; }

	   /// <summary>
	   /// Connects the logger on first use, then writes one entry from the given name, message and
	   /// trace.
	   /// </summary>
	   public static void LogError(string exceptionName, string message, string stackTrace)
	   {
	      if (!_loggerConnected)
	         ConnectLogger();

	      ErrorLogger.WriteErrorToLog(exceptionName, message, stackTrace);
	   }

		/// <summary>
		/// Log the sql compact exceptions
		/// </summary>
		/// <param name="ex"></param>
		/// <exception cref="DiskFullForDatabaseException"></exception>
		/// <exception cref="DatabaseFileAlreadyExistsException"></exception>
		/// <exception cref="DatabaseFileNotFoundException"></exception>
		/// <exception cref="UnknownDatabaseFileFormatException"></exception>
		/// <exception cref="NullColumnInvalidException"></exception>
		/// <exception cref="InvalidDatabaseParameterException"></exception>
		/// <exception cref="InvalidDatabasePathException"></exception>
		/// <exception cref="InvalidDatabaseFileNameException"></exception>
		/// <exception cref="DuplicateRecordException"></exception>
		/// <exception cref="DatabaseFileSharingException"></exception>
		/// <exception cref="DatabaseException"></exception>
		public static void ProcessSqlError(SqlCeException ex)
		{
			// A native number of 0 sends the exception to the HResult-based mapping below instead.
			int errorNumber = ex.NativeError;

			switch (errorNumber)
			{
				case 0:
					ProcessSqlHResultError(ex);
					break;
					//SQLCE_NULL_NOT_ALLOWED 25005
				case 25005:
					throw new NullColumnInvalidException(ResourceFetcher.GetResourceString("NullColumnInvalidException"), ex);
					//SQLCE_INVALID_ARGUMENT 25008
				case 25008:
					throw new InvalidDatabaseParameterException(ResourceFetcher.GetResourceString("InvalidDatabaseParameterException"), ex);
					//SQLCE_INVALID_PATH 25009
				case 25009:
					throw new InvalidDatabasePathException(ResourceFetcher.GetResourceString("InvalidDatabasePathException"), ex);
					//SQLCE_INVALID_FILE_NAME 25010
				case 25010:
					throw new InvalidDatabaseFileNameException(ResourceFetcher.GetResourceString("InvalidDatabaseFileNameException"), ex);
					//SQLCE_UNKNOWN_FILE_FORMAT 25011
				case 25011:
					throw new UnknownDatabaseFileFormatException(ResourceFetcher.GetResourceString("UnknownDatabaseFileFormatException"), ex);
					//SQLCE_UNIQUE_CONSTRAINT
				case 25016:
					throw new DuplicateRecordException(ResourceFetcher.GetResourceString("DuplicateRecordException"), ex);

					//SQLCE_DATABASE_FILE_SHARING_VIOLATION 25035
				case 25035:
					throw new DatabaseFileSharingException(ResourceFetcher.GetResourceString("DatabaseFileSharingException"), ex);
					//SQLCE_DISK_FULL 25037
				case 25037:
					throw new DiskFullForDatabaseException(ResourceFetcher.GetResourceString("DiskFullForDatabaseException"), ex);
					//SQLCE_FILE_NOT_FOUND 25046
				case 25046:
					throw new DatabaseFileNotFoundException(ResourceFetcher.GetResourceString("DatabaseFileNotFoundException"), ex);
					//SQLCE_FILE_ALREADY_EXISTS_ERROR 25114
				case 25114:
					throw new DatabaseFileAlreadyExistsException(ResourceFetcher.GetResourceString("DatabaseFileAlreadyExistsException"), ex);
				// Codes not listed are logged in full before a generic DatabaseException is
				// thrown. Listed codes are thrown without being logged here, and each new
				// exception keeps the original as its inner exception.
				default:
					LogSqlCeException(ex);
					throw new DatabaseException(ResourceFetcher.GetResourceString("UnhandledSqlDatabaseException"), ex);
			}
		}

		/// <summary>
		/// Log the details of the <paramref name="ex"/> and throw a more specific
		/// exception where appropriate
		/// </summary>
		/// <param name="ex">The <see cref="SqlCeException"/> which should be logged</param>
		/// <exception cref="DatabaseTableDoesNotExistException"></exception>
		/// <exception cref="DatabaseTableAlreadyExistsException"></exception>
		/// <exception cref="DatabaseException"></exception>
		public static void ProcessSqlHResultError(SqlCeException ex)
		{
			// HResults greater than 0x80040000 when read as unsigned have that base removed; the
			// subtraction is done in long and cut back to int. For example, 0x80040000 + n gives
			// n, and a smaller value such as 0x00040000 + n also gives n.
			int hresultErrorNumber = (uint)ex.HResult > 0x80040000
												 ? (int)(ex.HResult - 0x80040000L)
												 : ex.HResult - 0x00040000;
			
			switch (hresultErrorNumber)
			{
				//SQLCE_tABLE_DOES_NOT_EXISTS 3639
				case 3639:
					throw new DatabaseTableDoesNotExistException(ResourceFetcher.GetResourceString("DatabaseTableDoesNotExistException"), ex);
				//SQLCE_TABLE_ALREADY_EXISTS 3647
				case 3647:
					throw new DatabaseTableAlreadyExistsException(ResourceFetcher.GetResourceString("DatabaseTableAlreadyExistsException"), ex);
				// Same handling as an unlisted native code: log the full details, then throw the
				// generic exception.
				default:
					LogSqlCeException(ex);
					throw new DatabaseException(ResourceFetcher.GetResourceString("UnhandledSqlDatabaseException"), ex);
			}
		}

	   private static void ConnectLogger()
	   {
	      // When LogPath was never set, ResourceFetcher's current executing path is stored in it
	      // and used.
	      if (LogPath == null)
	         LogPath = ResourceFetcher.GetCurrentExecutingPath();

	      ErrorLogger.CreateLog(ErrorLogger.FileType.FrsSpecific, LogPath, 5242880);
	   _loggerConnected = true;
	   }

		/// <summary>
		/// Log a <see cref="SqlCeException"/>. This class's own logging method.
		/// </summary>
		/// <param name="e">The <see cref="SqlCeException"/> to be logged.</param>
		private static void LogSqlCeException(SqlCeException e)
		{
			SqlCeErrorCollection errors = e.Errors;
			StringBuilder message = new StringBuilder();
			Exception innerException = e.InnerException;

			// Connects lazily, the same way LogError does.
			if (!_loggerConnected)
				ConnectLogger();

         // The inner exception is written as its own entry, before the per-error entries.
         if (innerException != null)
            ErrorLogger.WriteErrorToLog("SqlCeException", "InnerException:", innerException.ToString());

			// Writes one log entry per SqlCeError. The builder is cleared after each write, so
			// each entry holds only its own error's text.
			foreach (SqlCeError sqlCeError in errors)
			{
				// The HResult is written in hexadecimal.
				message.Append("\n Error Code: " + sqlCeError.HResult.ToString("X"));
				message.Append("\n Message   : " + sqlCeError.Message);
				message.Append("\n Minor Err.: " + sqlCeError.NativeError);
				message.Append("\n Source    : " + sqlCeError.Source);

				foreach (int numPar in sqlCeError.NumericErrorParameters)
				{
					// Zero numeric parameters and empty string parameters are left out of the
					// entry.
					if (numPar != 0)
						message.Append("\n Num. Par. : " + numPar);
				}

				foreach (string errPar in sqlCeError.ErrorParameters)
				{
					if (string.Empty != errPar)
						message.Append("\n Err. Par. : " + errPar);
				}

				// The outer exception's stack trace is repeated in every per-error entry.
				message.Append("\n Stack Trace: " + e.StackTrace);
            ErrorLogger.WriteErrorToLog("SqlCeException", message.ToString(), "");
				message.Remove(0, message.Length);
			}
		}
	}
}
