// Stands in for SQL Server Compact's option enums (System.Data.SqlServerCe), handing the work to SQLite (Microsoft.Data.Sqlite).
using System;

namespace System.Data.SqlServerCe;

/// <summary>How a result set may be used.</summary>
[Flags]
public enum ResultSetOptions
{
    Updatable = 1,
    Scrollable = 2
}

/// <summary>How SqlCeCommand.SetRange limits a table-direct command.</summary>
public enum DbRangeOptions
{
    /// <summary>The rows whose leading index columns equal the values.</summary>
    Match
}

/// <summary>Where a result set stands after an insert.</summary>
public enum DbInsertOptions
{
    KeepCurrentPosition,
    PositionOnInsertedRow
}

/// <summary>What SqlCeEngine.Repair keeps.</summary>
public enum RepairOption
{
    RecoverAllPossibleRows
}
