// Stands in for SQL Server Compact's SqlCeDataReader (System.Data.SqlServerCe), handing the work to SQLite (Microsoft.Data.Sqlite).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Globalization;

namespace System.Data.SqlServerCe;

/// <summary>
/// The rows of a command, typed as SQL Server Compact types them; read into memory at once, so that an open
/// reader holds nothing open on the file.
/// </summary>
public class SqlCeDataReader : DbDataReader
{
    private readonly Func<List<SqlCeRow>> _load;
    private List<SqlCeRow> _rows;
    private bool _closed;

    internal SqlCeDataReader(string[] names, string[] types, List<SqlCeRow> rows, Func<List<SqlCeRow>> load)
    {
        Names = names;
        Types = types;
        _rows = rows;
        _load = load;
    }

    internal string[] Names { get; }

    internal string[] Types { get; }

    internal List<SqlCeRow> LoadedRows => _rows;

    /// <summary>Gets the rows, reading them on first use (LoadedRows: null until then).</summary>
    internal List<SqlCeRow> Rows => _rows ?? (_rows = _load());

    /// <summary>Gets or sets the index of the current row; -1 before the first.</summary>
    internal int Position { get; set; } = -1;

    internal SqlCeRow Current { get; set; }

    /// <summary>Gets the current row.</summary>
    internal SqlCeRow CurrentRow => Current ?? throw new InvalidOperationException("No data exists for the row/column.");

    public override object this[int ordinal] => GetValue(ordinal);

    public override object this[string name] => GetValue(GetOrdinal(name));

    public override int Depth => 0;

    public override int FieldCount => Names.Length;

    public override bool HasRows => Rows.Count > 0;

    public override bool IsClosed => _closed;

    public override int RecordsAffected => -1;

    /// <summary>Moves to the next row; false past the last.</summary>
    public override bool Read()
    {
        if (Position < Rows.Count)
            Position++;
        Current = Position < Rows.Count ? Rows[Position] : null;
        return Current != null;
    }

    public override bool NextResult() => false;

    public override void Close() => _closed = true;

    public override object GetValue(int ordinal) => CurrentRow.Values[ordinal];

    public override int GetValues(object[] values)
    {
        int count = Math.Min(values.Length, FieldCount);
        Array.Copy(CurrentRow.Values, values, count);
        return count;
    }

    public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;

    public override string GetName(int ordinal) => Names[ordinal];

    public override int GetOrdinal(string name) => SqlCeDialect.Ordinal(Names, name);

    public override string GetDataTypeName(int ordinal) => Types[ordinal];

    public override Type GetFieldType(int ordinal) => SqlCeDialect.ClrType(Types[ordinal]) ?? typeof(object);

    public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);

    public override byte GetByte(int ordinal) => Get<byte>(ordinal);

    public override char GetChar(int ordinal) => Get<char>(ordinal);

    public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);

    public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);

    public override double GetDouble(int ordinal) => Get<double>(ordinal);

    public override float GetFloat(int ordinal) => Get<float>(ordinal);

    public override short GetInt16(int ordinal) => Get<short>(ordinal);

    public override int GetInt32(int ordinal) => Get<int>(ordinal);

    public override long GetInt64(int ordinal) => Get<long>(ordinal);

    public override string GetString(int ordinal) => Get<string>(ordinal);

    public override Guid GetGuid(int ordinal) => throw new NotSupportedException();

    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw new NotSupportedException();

    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();

    public override IEnumerator GetEnumerator() => new DbEnumerator(this);

    public SqlDateTime GetSqlDateTime(int ordinal) => IsDBNull(ordinal) ? SqlDateTime.Null : GetDateTime(ordinal);

    public SqlDouble GetSqlDouble(int ordinal) => IsDBNull(ordinal) ? SqlDouble.Null : GetDouble(ordinal);

    public SqlString GetSqlString(int ordinal) => IsDBNull(ordinal) ? SqlString.Null : GetString(ordinal);

    private T Get<T>(int ordinal)
    {
        object value = GetValue(ordinal);
        if (value is DBNull)
            throw new SqlNullValueException();
        return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}

/// <summary>One row, with its SQLite rowid when it can be written back.</summary>
internal sealed class SqlCeRow
{
    internal SqlCeRow(int columns)
    {
        Values = new object[columns];
        Changed = new bool[columns];
    }

    internal long? Id;
    internal readonly object[] Values;
    internal readonly bool[] Changed;
}

/// <summary>The columns (names, declared types) and rows of a query.</summary>
internal sealed class SqlCeRows
{
    internal SqlCeRows(string[] names, string[] types, List<SqlCeRow> rows)
    {
        Names = names;
        Types = types;
        Rows = rows;
    }

    internal readonly string[] Names;
    internal readonly string[] Types;
    internal readonly List<SqlCeRow> Rows;
}
