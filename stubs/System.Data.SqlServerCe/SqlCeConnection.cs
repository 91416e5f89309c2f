// Stands in for SQL Server Compact's SqlCeConnection (System.Data.SqlServerCe), handing the work to SQLite (Microsoft.Data.Sqlite):
// one database is one SQLite file, under the name it is given (.sdf).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe;

/// <summary>A connection to a database file.</summary>
public sealed class SqlCeConnection : IDisposable
{
    private static readonly Regex DataSource = new Regex(
        @"data\s+source\s*=\s*(?:'(?<path>[^']*)'|""(?<path>[^""]*)""|(?<path>[^;]*))", RegexOptions.IgnoreCase);

    private readonly string _path;
    private SqliteConnection _sqlite;

    /// <summary>Creates a connection from a SQL Server Compact connection string; only Data Source is used.</summary>
    public SqlCeConnection(string connectionString)
    {
        _path = GetDataSource(connectionString);
    }

    public ConnectionState State => _sqlite == null ? ConnectionState.Closed : ConnectionState.Open;

    /// <exception cref="SqlCeException">If the file is missing, locked or not a database.</exception>
    public void Open()
    {
        _sqlite = _sqlite ?? OpenFile(_path, SqliteOpenMode.ReadWrite);
    }

    public void Close()
    {
        _sqlite?.Dispose();
        _sqlite = null;
    }

    public void Dispose() => Close();

    public SqlCeCommand CreateCommand() => new SqlCeCommand(this);

    internal static string GetDataSource(string connectionString)
    {
        Match match = DataSource.Match(connectionString ?? string.Empty);
        return match.Success ? match.Groups["path"].Value.Trim() : throw new ArgumentException("No Data Source.", nameof(connectionString));
    }

    /// <summary>Opens a SQLite file unpooled (so closing releases it) with foreign keys enforced, and checks it is a database.</summary>
    internal static SqliteConnection OpenFile(string path, SqliteOpenMode mode)
    {
        if (mode != SqliteOpenMode.ReadWriteCreate && !File.Exists(path))
            throw new SqlCeException("The database file cannot be found. [ Data Source = " + path + " ]", 25046);
        var sqlite = new SqliteConnection(new SqliteConnectionStringBuilder
            { DataSource = path, Mode = mode, Pooling = false, ForeignKeys = true, DefaultTimeout = 5 }.ToString());
        try
        {
            Guard(() => { sqlite.Open(); return 0; });
            Scalar(sqlite, "SELECT count(*) FROM sqlite_master");
            return sqlite;
        }
        catch (SqlCeException)
        {
            sqlite.Dispose();
            throw;
        }
    }

    internal static object Scalar(SqliteConnection sqlite, string sql, params object[] args) =>
        Guard(() => { using (SqliteCommand command = Prepare(sqlite, sql, Positional(args))) return command.ExecuteScalar(); });

    /// <summary>Names values @p0, @p1, ... in order.</summary>
    internal static IEnumerable<KeyValuePair<string, object>> Positional(IEnumerable<object> args) =>
        args.Select((value, i) => new KeyValuePair<string, object>("@p" + i, value));

    /// <summary>Runs a statement.</summary>
    internal int Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters) =>
        Guard(() => { using (SqliteCommand command = Prepare(Sqlite, sql, parameters)) return command.ExecuteNonQuery(); });

    internal long LastRowId() => (long)Scalar(Sqlite, "SELECT last_insert_rowid()");

    /// <summary>Reads all rows of a query at once (no statement stays open), typed by declared type; first column the rowid if asked.</summary>
    internal SqlCeRows Query(string sql, IEnumerable<KeyValuePair<string, object>> parameters, bool withRowId) =>
        Guard(() =>
        {
            using (SqliteCommand command = Prepare(Sqlite, sql, parameters))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                int skip = withRowId ? 1 : 0;
                IEnumerable<int> columns = Enumerable.Range(skip, reader.FieldCount - skip);
                var rows = new SqlCeRows(columns.Select(reader.GetName).ToArray(), columns.Select(reader.GetDataTypeName).ToArray(),
                                         new List<SqlCeRow>());
                while (reader.Read())
                {
                    var row = new SqlCeRow(rows.Names.Length) { Id = withRowId && !reader.IsDBNull(0) ? reader.GetInt64(0) : (long?)null };
                    for (int i = 0; i < row.Values.Length; i++)
                        row.Values[i] = SqlCeDialect.ToClr(reader.GetValue(i + skip), rows.Types[i]);
                    rows.Rows.Add(row);
                }
                return rows;
            }
        });

    /// <summary>Gives a table's columns, or null if there is no such table.</summary>
    internal SqlCeTableSchema GetTable(string name)
    {
        name = name.Trim().Trim('[', ']');
        List<object[]> columns = Query("SELECT name, type, \"notnull\" OR pk FROM pragma_table_info(@p0)", Positional(new[] { name }), false)
            .Rows.Select(r => r.Values).ToList();
        if (columns.Count == 0)
            return null;
        return new SqlCeTableSchema
        {
            Name = name,
            Names = columns.Select(c => (string)c[0]).ToArray(),
            Types = columns.Select(c => (string)c[1]).ToArray(),
            NotNull = columns.Select(c => (int)c[2] != 0).ToArray()
        };
    }

    /// <summary>Gives the columns of an index in order.</summary>
    internal string[] GetIndexColumns(string index)
    {
        string[] columns = Query("SELECT name FROM pragma_index_info(@p0) ORDER BY seqno", Positional(new[] { index }), false)
            .Rows.Select(r => (string)r.Values[0]).ToArray();
        return columns.Length > 0 ? columns : throw new SqlCeException("The specified index does not exist. [ " + index + " ]", 0);
    }

    private SqliteConnection Sqlite => _sqlite ?? throw new InvalidOperationException("The connection is not open.");

    private static T Guard<T>(Func<T> action)
    {
        try
        {
            return action();
        }
        catch (SqliteException e)
        {
            throw SqlCeException.From(e);
        }
    }

    private static SqliteCommand Prepare(SqliteConnection sqlite, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
    {
        SqliteCommand command = sqlite.CreateCommand();
        command.CommandText = sql;
        foreach (KeyValuePair<string, object> parameter in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
            command.Parameters.AddWithValue(parameter.Key, SqlCeDialect.ToDb(parameter.Value));
        return command;
    }
}

/// <summary>The columns of a table.</summary>
internal sealed class SqlCeTableSchema
{
    internal string Name;
    internal string[] Names;
    internal string[] Types;
    internal bool[] NotNull;
}
