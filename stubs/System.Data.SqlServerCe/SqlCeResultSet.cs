// Stands in for SQL Server Compact's SqlCeResultSet (System.Data.SqlServerCe), handing the work to SQLite (Microsoft.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace System.Data.SqlServerCe;

/// <summary>
/// Rows that scroll and, from one table, can be updated, deleted and inserted: held in memory with their rowid,
/// changes are written by rowid.
/// </summary>
public sealed class SqlCeResultSet : SqlCeDataReader
{
    private readonly SqlCeConnection _connection;
    private readonly SqlCeTableSchema _table;
    private readonly string _selectList;

    /// <summary>Creates a result set; with a table it is updatable, its rows read by selectList with their rowid.</summary>
    internal SqlCeResultSet(SqlCeConnection connection, SqlCeTableSchema table, string selectList, SqlCeRows rows,
                            Func<List<SqlCeRow>> load = null)
        : base(rows.Names, rows.Types, rows.Rows, load)
    {
        _connection = connection;
        _table = table;
        _selectList = selectList;
    }

    /// <summary>Moves to the first row; false if there is none.</summary>
    public bool ReadFirst()
    {
        Position = -1;
        return Read();
    }

    public void SetInt16(int ordinal, short value) => SetValue(ordinal, value);

    public void SetInt32(int ordinal, int value) => SetValue(ordinal, value);

    public void SetString(int ordinal, string value) => SetValue(ordinal, value);

    public void SetBoolean(int ordinal, bool value) => SetValue(ordinal, value);

    public void SetDouble(int ordinal, double value) => SetValue(ordinal, value);

    public void SetSqlDouble(int ordinal, SqlDouble value) => SetValue(ordinal, value);

    public void SetSqlDateTime(int ordinal, SqlDateTime value) => SetValue(ordinal, value);

    /// <summary>Writes the changed values of the current row.</summary>
    public void Update()
    {
        SqlCeRow row = WritableRow;
        int[] changed = Enumerable.Range(0, FieldCount).Where(i => row.Changed[i]).ToArray();
        if (changed.Length == 0)
            return;
        _connection.Execute($"UPDATE [{_table.Name}] SET {string.Join(", ", changed.Select((c, i) => $"[{Names[c]}] = @p{i}"))} " +
                            $"WHERE rowid = @p{changed.Length}",
                            SqlCeConnection.Positional(changed.Select(c => row.Values[c]).Append(row.Id)));
        Array.Clear(row.Changed, 0, row.Changed.Length);
    }

    /// <summary>Deletes the current row; the next Read moves to the row after it.</summary>
    public void Delete()
    {
        SqlCeRow row = WritableRow;
        _connection.Execute($"DELETE FROM [{_table.Name}] WHERE rowid = @p0", SqlCeConnection.Positional(new object[] { row.Id }));
        int index = LoadedRows?.IndexOf(row) ?? -1;
        if (index >= 0)
            LoadedRows.RemoveAt(index);
        if (index >= 0 && index <= Position)
            Position--;
        Current = null;
    }

    public SqlCeUpdatableRecord CreateRecord() => new SqlCeUpdatableRecord(Names, Types);

    /// <summary>Inserts a record, keeping the current position.</summary>
    public void Insert(SqlCeUpdatableRecord record) => Insert(record, DbInsertOptions.KeepCurrentPosition);

    /// <summary>Inserts a record; with PositionOnInsertedRow the set then stands on the new row, identity filled in.</summary>
    public void Insert(SqlCeUpdatableRecord record, DbInsertOptions options)
    {
        CheckUpdatable();
        int[] set = Enumerable.Range(0, FieldCount).Where(i => record.Assigned[i]).ToArray();
        _connection.Execute(set.Length == 0
                                ? $"INSERT INTO [{_table.Name}] DEFAULT VALUES"
                                : $"INSERT INTO [{_table.Name}] ({string.Join(", ", set.Select(c => "[" + Names[c] + "]"))}) " +
                                  $"VALUES ({string.Join(", ", set.Select((c, i) => "@p" + i))})",
                            SqlCeConnection.Positional(set.Select(c => record.Values[c])));
        if (options != DbInsertOptions.PositionOnInsertedRow)
            return;
        Current = _connection.Query($"SELECT rowid AS [__rowid], {_selectList} FROM [{_table.Name}] WHERE rowid = @p0",
                                    SqlCeConnection.Positional(new object[] { _connection.LastRowId() }), true).Rows[0];
        if (LoadedRows == null)
            return;
        LoadedRows.Add(Current);
        Position = LoadedRows.Count - 1;
    }

    private SqlCeRow WritableRow
    {
        get
        {
            CheckUpdatable();
            return CurrentRow;
        }
    }

    private void SetValue(int ordinal, object value)
    {
        SqlCeRow row = WritableRow;
        row.Values[ordinal] = SqlCeDialect.ToClr(value, Types[ordinal]);
        row.Changed[ordinal] = true;
    }

    private void CheckUpdatable()
    {
        if (_table == null)
            throw new InvalidOperationException("The result set is not updatable.");
    }
}

/// <summary>A new row for SqlCeResultSet.Insert, set by column name; unset columns take their default.</summary>
public sealed class SqlCeUpdatableRecord
{
    private readonly string[] _names;
    private readonly string[] _types;

    internal SqlCeUpdatableRecord(string[] names, string[] types)
    {
        _names = names;
        _types = types;
        Values = new object[names.Length];
        Assigned = new bool[names.Length];
    }

    internal object[] Values { get; }

    internal bool[] Assigned { get; }

    /// <summary>Sets a column's value, plain or SqlTypes.</summary>
    public object this[string name]
    {
        set
        {
            int ordinal = SqlCeDialect.Ordinal(_names, name);
            Values[ordinal] = SqlCeDialect.ToClr(value, _types[ordinal]);
            Assigned[ordinal] = true;
        }
    }
}
