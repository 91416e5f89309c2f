// Stands in for SQL Server Compact's SqlCeException (System.Data.SqlServerCe), handing the work to SQLite (Microsoft.Data.Sqlite).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace System.Data.SqlServerCe;

/// <summary>An error of the database engine (SQLite's), numbered as SQL Server Compact numbers it.</summary>
public sealed class SqlCeException : DbException
{
    internal const int GeneralFailure = unchecked((int)0x80004005);
    internal const int TableDoesNotExist = unchecked((int)0x80040E37);
    internal const int TableAlreadyExists = unchecked((int)0x80040E3F);

    /// <summary>SQL Server Compact's native error for a SQLite (extended, else primary) result code.</summary>
    private static readonly Dictionary<int, int> NativeErrors = new Dictionary<int, int>
    {
        [raw.SQLITE_CONSTRAINT_UNIQUE] = 25016, [raw.SQLITE_CONSTRAINT_PRIMARYKEY] = 25016,
        [raw.SQLITE_CONSTRAINT_NOTNULL] = 25005, [raw.SQLITE_NOTADB] = 25011, [raw.SQLITE_BUSY] = 25035,
        [raw.SQLITE_LOCKED] = 25035, [raw.SQLITE_FULL] = 25037, [raw.SQLITE_CANTOPEN] = 25046
    };

    internal SqlCeException(string message, int nativeError, int hresult = GeneralFailure, Exception innerException = null)
        : base(message, innerException)
    {
        HResult = hresult;
        Errors = new SqlCeErrorCollection(new SqlCeError(message, nativeError, hresult));
    }

    /// <summary>Gets the native error number of the first error.</summary>
    public int NativeError => Errors[0].NativeError;

    /// <summary>Gets the errors.</summary>
    public SqlCeErrorCollection Errors { get; }

    /// <summary>Numbers a SQLite error; one SQL Server Compact has no number for keeps SQLite's code.</summary>
    internal static SqlCeException From(SqliteException e)
    {
        if (e.Message.Contains("no such table"))
            return new SqlCeException(e.Message, 0, TableDoesNotExist, e);
        if (e.Message.Contains("already exists"))
            return new SqlCeException(e.Message, 0, TableAlreadyExists, e);
        if (!NativeErrors.TryGetValue(e.SqliteExtendedErrorCode, out int native) && !NativeErrors.TryGetValue(e.SqliteErrorCode, out native))
            native = e.SqliteExtendedErrorCode;
        return new SqlCeException(e.Message, native, GeneralFailure, e);
    }
}

/// <summary>One error of a SqlCeException.</summary>
public sealed class SqlCeError
{
    internal SqlCeError(string message, int nativeError, int hresult)
    {
        Message = message;
        NativeError = nativeError;
        HResult = hresult;
    }

    public int HResult { get; }

    public string Message { get; }

    public int NativeError { get; }

    public string Source => "SQLite";

    public int[] NumericErrorParameters { get; } = new int[3];

    public string[] ErrorParameters { get; } = { string.Empty, string.Empty, string.Empty };
}

/// <summary>The errors of a SqlCeException.</summary>
public sealed class SqlCeErrorCollection : IEnumerable
{
    private readonly SqlCeError[] _errors;

    internal SqlCeErrorCollection(params SqlCeError[] errors)
    {
        _errors = errors;
    }

    public SqlCeError this[int index] => _errors[index];

    public IEnumerator GetEnumerator() => _errors.GetEnumerator();
}
