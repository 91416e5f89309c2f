// Stands in for SQL Server Compact's SqlCeCommand (System.Data.SqlServerCe), handing the work to SQLite (Microsoft.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe;

/// <summary>A SQL statement, or with CommandType.TableDirect a table read in the order of an index.</summary>
public sealed class SqlCeCommand : IDisposable
{
    private readonly SqlCeConnection _connection;
    private object[] _range;

    internal SqlCeCommand(SqlCeConnection connection)
    {
        _connection = connection;
    }

    public CommandType CommandType { get; set; } = CommandType.Text;

    /// <summary>Gets or sets the SQL, or the table of a table-direct command.</summary>
    public string CommandText { get; set; }

    /// <summary>Gets or sets the index a table-direct command reads in order of and ranges over.</summary>
    public string IndexName { get; set; }

    public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

    /// <summary>Limits a table-direct command to the rows whose leading index columns equal the values (NULL matches NULL).</summary>
    public void SetRange(DbRangeOptions dbRangeOptions, object[] startData, object[] endData)
    {
        _range = startData;
    }

    /// <summary>Runs the SQL and gives the number of rows changed.</summary>
    public int ExecuteNonQuery()
    {
        return _connection.Execute(SqlCeDialect.Translate(CommandText, _connection), Parameters.Items);
    }

    public SqlCeDataReader ExecuteReader()
    {
        SqlCeRows rows = _connection.Query(SqlCeDialect.Translate(CommandText, _connection), Parameters.Items, false);
        return new SqlCeDataReader(rows.Names, rows.Types, rows.Rows, null);
    }

    /// <summary>
    /// Runs the command into a scrollable result set, updatable if asked for a table-direct command or a SELECT over
    /// one table. Another statement (a DELETE) just runs, giving an empty set.
    /// </summary>
    public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
    {
        bool updatable = (options & ResultSetOptions.Updatable) != 0;
        if (CommandType == CommandType.TableDirect)
            return ExecuteTableDirect(updatable);

        string sql = SqlCeDialect.Translate(CommandText, _connection);
        Match single = SqlCeDialect.SingleTable.Match(sql);
        SqlCeTableSchema table = single.Success && updatable ? _connection.GetTable(single.Groups["table"].Value) : null;
        if (table == null)
            return new SqlCeResultSet(_connection, null, null, _connection.Query(sql, Parameters.Items, false));
        string list = single.Groups["list"].Value;
        sql = $"SELECT rowid AS [__rowid], {list} FROM [{table.Name}] {single.Groups["rest"]}";
        return new SqlCeResultSet(_connection, table, list, _connection.Query(sql, Parameters.Items, true));
    }

    public void Dispose()
    {
    }

    /// <summary>Reads a table on the first move (so a set only inserted into reads nothing), in index order and range.</summary>
    private SqlCeResultSet ExecuteTableDirect(bool updatable)
    {
        SqlCeTableSchema table = _connection.GetTable(CommandText)
            ?? throw new SqlCeException("The specified table does not exist. [ " + CommandText + " ]", 0, SqlCeException.TableDoesNotExist);
        string[] columns = string.IsNullOrEmpty(IndexName) ? new string[0] : _connection.GetIndexColumns(IndexName);
        object[] values = (_range ?? new object[0]).Take(columns.Length)
            .Select((v, i) => SqlCeDialect.ToClr(v, table.Types[SqlCeDialect.Ordinal(table.Names, columns[i])])).ToArray();
        string sql = $"SELECT rowid AS [__rowid], * FROM [{table.Name}]" +
                     (values.Length == 0 ? "" : " WHERE " + string.Join(" AND ", values.Select((v, i) => $"[{columns[i]}] IS @p{i}"))) +
                     " ORDER BY " + string.Join(", ", columns.Select(c => "[" + c + "]").Concat(new[] { "rowid" }));
        return new SqlCeResultSet(_connection, updatable ? table : null, "*", new SqlCeRows(table.Names, table.Types, null),
                                  () => _connection.Query(sql, SqlCeConnection.Positional(values), true).Rows);
    }
}

/// <summary>The parameters of a command, by name.</summary>
public sealed class SqlCeParameterCollection
{
    private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

    /// <summary>Adds a parameter ("@name") with its value, plain or SqlTypes.</summary>
    public void Add(string parameterName, object value) => _items.Add(new KeyValuePair<string, object>(parameterName, value));

    internal IEnumerable<KeyValuePair<string, object>> Items => _items;
}
