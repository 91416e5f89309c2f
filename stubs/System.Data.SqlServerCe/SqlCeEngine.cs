// Stands in for SQL Server Compact's SqlCeEngine (System.Data.SqlServerCe), handing the work to SQLite (Microsoft.Data.Sqlite).
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace System.Data.SqlServerCe;

/// <summary>Creates, verifies and repairs a database file.</summary>
public sealed class SqlCeEngine : IDisposable
{
    private readonly string _path;

    /// <summary>Creates an engine for the file a SQL Server Compact connection string names.</summary>
    public SqlCeEngine(string connectionString)
    {
        _path = SqlCeConnection.GetDataSource(connectionString);
    }

    /// <summary>Creates an empty database file.</summary>
    /// <exception cref="SqlCeException">If the file already exists.</exception>
    public void CreateDatabase()
    {
        if (File.Exists(_path))
            throw new SqlCeException("The database file already exists. [ Data Source = " + _path + " ]", 25114);
        using (SqliteConnection sqlite = SqlCeConnection.OpenFile(_path, SqliteOpenMode.ReadWriteCreate))
            SqlCeConnection.Scalar(sqlite, "PRAGMA user_version = 1");
    }

    /// <summary>Checks the integrity of the file.</summary>
    public bool Verify()
    {
        try
        {
            using (SqliteConnection sqlite = SqlCeConnection.OpenFile(_path, SqliteOpenMode.ReadWrite))
                return "ok".Equals(SqlCeConnection.Scalar(sqlite, "PRAGMA integrity_check"));
        }
        catch (SqlCeException e) when ((e.NativeError & 0xFF) == raw.SQLITE_CORRUPT)
        {
            return false;
        }
    }

    /// <summary>Repairs the file in place: rebuilds its indexes, then its pages.</summary>
    public void Repair(string connectionString, RepairOption options)
    {
        using (SqliteConnection sqlite = SqlCeConnection.OpenFile(_path, SqliteOpenMode.ReadWrite))
        {
            SqlCeConnection.Scalar(sqlite, "REINDEX");
            SqlCeConnection.Scalar(sqlite, "VACUUM");
        }
    }

    public void Dispose()
    {
    }
}
