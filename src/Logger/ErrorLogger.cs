using System;
using System.Globalization;
using System.IO;

namespace Velviza.FRS.Logger
{
    /// <summary>
    /// Writes dated error entries to the library's error log.
    /// </summary>
    public static class ErrorLogger
    {
        /// <summary>
        /// The kinds of error log.
        /// </summary>
        public enum FileType
        {
            /// <summary>
            /// The FRS database library's own error log.
            /// </summary>
            FrsSpecific
        }

        private const string FrsSpecificFileName = "FrsErrors.log";
        private static readonly object Padlock = new object();
        private static string _logFilePath = Path.Combine(AppContext.BaseDirectory, FrsSpecificFileName);
        private static long _maxBytes = 5242880;

        /// <summary>
        /// Opens the error log in the given folder.
        /// </summary>
        /// <param name="fileType">The kind of error log.</param>
        /// <param name="folder">The folder of the log, created when missing.</param>
        /// <param name="maxBytes">The size the log is kept under.</param>
        public static void CreateLog(FileType fileType, string folder, long maxBytes)
        {
            Directory.CreateDirectory(folder);
            lock (Padlock)
            {
                _logFilePath = Path.Combine(folder, FrsSpecificFileName);
                _maxBytes = maxBytes;
            }
        }

        /// <summary>
        /// Writes a message to the error log.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void WriteErrorToLog(string message)
        {
            Write(message);
        }

        /// <summary>
        /// Writes a formatted message to the error log.
        /// </summary>
        /// <param name="format">The format of the message.</param>
        /// <param name="args">The values of the format.</param>
        public static void WriteErrorToLog(string format, params object[] args)
        {
            Write(string.Format(CultureInfo.CurrentCulture, format, args));
        }

        /// <summary>
        /// Writes an exception to the error log.
        /// </summary>
        /// <param name="exceptionName">The name of the exception.</param>
        /// <param name="message">The message of the exception.</param>
        /// <param name="stackTrace">The stack trace of the exception.</param>
        public static void WriteErrorToLog(string exceptionName, string message, string stackTrace)
        {
            Write(exceptionName + ": " + message + Environment.NewLine + stackTrace);
        }

        private static void Write(string text)
        {
            string entry = DateTime.Now.ToString(CultureInfo.InvariantCulture) + " " + text + Environment.NewLine;
            lock (Padlock)
            {
                // Start the log anew, keeping the previous one, before it grows past its size.
                var logFile = new FileInfo(_logFilePath);
                if (logFile.Exists && logFile.Length + entry.Length > _maxBytes)
                {
                    File.Copy(_logFilePath, _logFilePath + ".old", true);
                    File.Delete(_logFilePath);
                }
                File.AppendAllText(_logFilePath, entry);
            }
        }
    }
}
