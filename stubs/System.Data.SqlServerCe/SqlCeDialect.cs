// Stands in for SQL Server Compact's SQL dialect and types (System.Data.SqlServerCe), handing the work to SQLite (Microsoft.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe;

/// <summary>Translates SQL Server Compact's SQL into SQLite's and converts values both ways.</summary>
internal static class SqlCeDialect
{
    /// <summary>How DATETIME values are stored, so that they compare as text.</summary>
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    private static readonly Regex Literal = new Regex(@"'((?:[^']|'')*)'");
    private static readonly Regex Identity = new Regex(@"\bINT(?:EGER)?\s+IDENTITY\b(?:\s*\(\s*\d+\s*,\s*\d+\s*\))?", Options);
    private static readonly Regex AddKey = new Regex(
        @"^\s*ALTER\s+TABLE\s+\[?(?<table>\w+)\]?\s+ADD\s+CONSTRAINT\s+\[?(?<index>\w+)\]?\s+(?:PRIMARY\s+KEY|UNIQUE)\s*\((?<columns>[^)]*)\)\s*$", Options);
    private static readonly Regex UniqueIndex = new Regex(
        @"^\s*CREATE\s+UNIQUE\s+INDEX\s+\[?(?<index>\w+)\]?\s+ON\s+\[?(?<table>\w+)\]?\s*\((?<columns>[^)]*)\)\s*$", Options);

    private static readonly Dictionary<string, Type> ClrTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
    {
        ["INT"] = typeof(int), ["INTEGER"] = typeof(int), ["SMALLINT"] = typeof(short), ["BIT"] = typeof(bool),
        ["FLOAT"] = typeof(double), ["DATETIME"] = typeof(DateTime), ["NVARCHAR"] = typeof(string)
    };

    /// <summary>Matches a SELECT over one table, whose rows can be written back.</summary>
    internal static readonly Regex SingleTable = new Regex(
        @"^\s*SELECT\s+(?!DISTINCT\b)(?<list>.+?)\s+FROM\s+\[?(?<table>\w+)\]?\s*(?<rest>(?:WHERE|ORDER)\b.*)?$", Options);

    /// <summary>Rewrites one statement of SQL Server Compact's dialect into SQLite's.</summary>
    internal static string Translate(string sql, SqlCeConnection connection)
    {
        sql = Literal.Replace(sql, DateLiteral);
        sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
        sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\s*\.\s*COLUMNS\b", "(SELECT m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE " +
                            "AS COLUMN_NAME FROM sqlite_master AS m JOIN pragma_table_info(m.name) AS p WHERE m.type = 'table')", Options);

        Match match = AddKey.Match(sql);
        if (match.Success)
            sql = $"CREATE UNIQUE INDEX [{match.Groups["index"]}] ON [{match.Groups["table"]}] ({match.Groups["columns"]})";
        match = UniqueIndex.Match(sql);
        if (match.Success)
            sql += NullsEqualIndex(connection, match.Groups["index"].Value, match.Groups["table"].Value, match.Groups["columns"].Value);
        return sql;
    }

    internal static int Ordinal(string[] names, string name)
    {
        int ordinal = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        return ordinal >= 0 ? ordinal : throw new IndexOutOfRangeException(name);
    }

    /// <summary>Gives the type SQL Server Compact returns for a declared type ("NVARCHAR(50)"); null if unknown.</summary>
    internal static Type ClrType(string declaredType) =>
        ClrTypes.TryGetValue((declaredType ?? string.Empty).Split('(')[0].Trim(), out Type type) ? type : null;

    /// <summary>Converts a value (plain, SqlTypes or as stored) to the type of a declared column type.</summary>
    internal static object ToClr(object value, string declaredType)
    {
        value = Unwrap(value);
        Type type = ClrType(declaredType);
        if (value is DBNull)
            return value;
        if (type == null)
            return value is long number && number >= int.MinValue && number <= int.MaxValue ? (int)number : value;
        if (type == typeof(DateTime) && value is string text)
            return DateTime.TryParseExact(text, new[] { DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" }, CultureInfo.InvariantCulture,
                                          DateTimeStyles.None, out DateTime date) ? date : DateTime.Parse(text, CultureInfo.CurrentCulture);
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    internal static object ToDb(object value)
    {
        value = Unwrap(value);
        if (value is DateTime date)
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        return value is Enum ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : value;
    }

    private static object Unwrap(object value)
    {
        if (value is INullable nullable)
            return nullable.IsNull ? DBNull.Value : value.GetType().GetProperty("Value").GetValue(value);
        return value ?? DBNull.Value;
    }

    /// <summary>Rewrites a date literal in the current culture's short form ('12/10/2026') into the stored form.</summary>
    private static string DateLiteral(Match match)
    {
        return DateTime.TryParseExact(match.Groups[1].Value, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                                      CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date)
            ? "'" + date.ToString(DateFormat, CultureInfo.InvariantCulture) + "'"
            : match.Value;
    }

    /// <summary>
    /// SQL Server Compact's unique indexes take NULLs as equal, SQLite's do not: a second unique index over the
    /// columns with NULL replaced (x'' never equals a stored value) refuses those duplicates.
    /// </summary>
    private static string NullsEqualIndex(SqlCeConnection connection, string index, string tableName, string columnList)
    {
        SqlCeTableSchema table = connection.GetTable(tableName);
        string[] columns = columnList.Split(',').Select(c => c.Trim().Trim('[', ']')).ToArray();
        if (table == null || columns.All(c => table.NotNull[Ordinal(table.Names, c)]))
            return string.Empty;
        return $"; CREATE UNIQUE INDEX [{index}__nulls] ON [{tableName}] ({string.Join(", ", columns.Select(c => "ifnull([" + c + "], x'')"))})";
    }
}
