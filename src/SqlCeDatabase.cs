using System;
using System.Data.SqlServerCe;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database
{
    /// <summary>
    /// Encapsulates microsoft sqlce connection and provides methods to manipulate data in the sqlce database.
    /// </summary>
    public class SqlCeDatabase
    {        
        /// <summary>
        /// Holds a command only for the length of one call; every method that sets it disposes it
        /// and resets it to null in its finally block.
        /// </summary>
        private SqlCeCommand _command;

        /// <summary>
        /// Provides a mechanism to create a command bound to a connection object.
        /// </summary>
        /// <param name="connection">The connection object bounding the command.</param>
        /// <returns>A microsoft sqlce command object.</returns>
        /// <exception cref="DatabaseConnectionNotOpenException">If the given connection object is not open.</exception>
        protected SqlCeCommand CreateCommand(SqlCeConnection connection)
        {
            // Stays null if CreateCommand throws a SqlCeException and the error handler returns
            // without throwing.
            SqlCeCommand command = null;

            // The state is checked before a command is created, so a closed connection always
            // fails here with DatabaseConnectionNotOpenException.
            if(connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            try
            {
                command = connection.CreateCommand();
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }

            return command;
        }

        /// <summary>
        /// Provides a mechanism to create a new database.
        /// </summary>
        /// <param name="path">The path where the database will be placed.</param>
        protected void CreateNewDatabase(string path)
        {
            // The path is quoted so it may contain spaces; "C:\My Maps\sys.sdf" gives "Data Source
            // = 'C:\My Maps\sys.sdf'; LCID=1033; ...". These options are fixed when the file is
            // created, and SystemDatabase opens it with the same ones.
            var connectionString = string.Format("Data Source = '{0}'; LCID=1033; Case Sensitive = TRUE;Max Database Size = 500", path);
            SqlCeEngine engine = null;
            try
            {
                engine = new SqlCeEngine(connectionString);
                engine.CreateDatabase();
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                // The engine is disposed even when CreateDatabase fails, so the file handle is not
                // held.
                if(engine != null)
                    engine.Dispose();
            }
        }

        /// <summary>
        /// Provides a mechanism to create an updatable record for the given result set.
        /// </summary>
        /// <param name="resultSet"></param>
        /// <returns></returns>
        protected SqlCeUpdatableRecord CreateUpdatableRecord(SqlCeResultSet resultSet)
        {
            SqlCeUpdatableRecord record = null;

            try
            {
                // The record takes its column layout from the result set, so the set must stay
                // open until the record is inserted.
                record = resultSet.CreateRecord();
            }
            catch(SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }

            return record;
        }

        /// <summary>
        /// Provides a mechanism to insert new data to a given table.
        /// </summary>
        /// <param name="connection">The database connection to execute the command to.</param>
        /// <param name="tableName">The name of the existing table where the new data will be inserted.</param>
        /// <param name="dataList">The array of data to be inserted to a given table.</param>
        protected void ExecuteInsertOnTable(SqlCeConnection connection, string tableName, params string[] dataList)
        {
            if(connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            // Each entry must be a complete parenthesized value list: table "MapInfo" with data
            // "('a', NULL, NULL, NULL)" becomes "INSERT INTO MapInfo VALUES ('a', NULL, NULL,
            // NULL)". An empty list inserts nothing.
            foreach(var data in dataList)
            {
                var command = string.Format("INSERT INTO {0} VALUES {1}", tableName, data);
                // Each row gets its own command and call, so a failure stops the loop and leaves
                // earlier rows inserted.
                ExecuteNonQueryOnDatabase(connection, command);
            }
        }

        /// <summary>
        /// Provides a mechanism to execute a non query database.
        /// </summary>
        /// <param name="connection">The database connection to execute the command to.</param>
        /// <param name="commandList">The list of commands to be executed.</param>
        protected void ExecuteNonQueryOnDatabase(SqlCeConnection connection, params string[] commandList)
        {
            if (connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            _command = CreateCommand(connection);
            _command.CommandType = System.Data.CommandType.Text;

            try
            {
                // Commands run in the given order on one command object. No transaction wraps
                // them, so a failure part way leaves the earlier commands applied and skips the
                // rest.
                foreach(string command in commandList)
                {
                    _command.CommandText = command;
                    _command.ExecuteNonQuery();
                }                
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                _command.Dispose();
                _command = null;
            }
        }

        /// <summary>
        /// Provides a mechanism to execute a database query.
        /// </summary>
        /// <param name="connection">The database connection to execute the command to.</param>
        /// <param name="commandList">The list of commands to be executed.</param>
        /// <returns>The result of the execution.</returns>
        protected SqlCeDataReader ExecuteQueryOnDatabase(SqlCeConnection connection, params string[] commandList)
        {
            if (connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            _command = CreateCommand(connection);
            _command.CommandType = System.Data.CommandType.Text;

            SqlCeDataReader reader = null;

            try
            {
                // Only the last command's reader is returned; each earlier reader is disposed
                // before the next command runs. The caller owns the returned reader and must
                // dispose it. An empty list returns null.
                foreach (string command in commandList)
                {
                    _command.CommandText = command;
                    if (reader != null)
                        reader.Dispose();
                    reader = _command.ExecuteReader();
                }
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                _command.Dispose();
                _command = null;
            }

            return reader;
        }

        /// <summary>
        /// Provides a mechanism to execute a database query.
        /// </summary>
        /// <param name="connection">The database connection to execute the command to.</param>
        /// <param name="commandList">The list of commands to be executed.</param>
        /// <returns>The result of the execution.</returns>
        protected SqlCeResultSet ExecuteQueryOnDatabaseResultSet(SqlCeConnection connection, params string[] commandList)
        {
            if (connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            _command = CreateCommand(connection);
            _command.CommandType = System.Data.CommandType.Text;

            SqlCeResultSet reader = null;

            try
            {
                // As with the reader variant, only the last command's set is returned. It is
                // updatable and scrollable, so callers may change rows and move back through them.
                foreach (string command in commandList)
                {
                    _command.CommandText = command;
                    if (reader != null)
                        reader.Dispose();
                    reader = _command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                }
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                _command.Dispose();
                _command = null;
            }

            return reader;
        }

        /// <summary>
        /// Provides a mechanism to execute a database query.
        /// </summary>
        /// <param name="connection">The database connection to execute the command to.</param>
        /// <param name="commandList">The list of commands to be executed.</param>
        /// <returns>The result of the execution.</returns>
        protected SqlCeResultSet ExecuteQueryOnDatabaseResultSetNonUpdateable(SqlCeConnection connection, params string[] commandList)
        {
            if (connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            _command = CreateCommand(connection);
            _command.CommandType = System.Data.CommandType.Text;

            SqlCeResultSet reader = null;

            try
            {
                foreach (string command in commandList)
                {
                    _command.CommandText = command;
                    if (reader != null)
                        reader.Dispose();
                    // Scrollable only: the caller can move freely through the set but cannot
                    // change it.
                    reader = _command.ExecuteResultSet(ResultSetOptions.Scrollable);
                }
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                _command.Dispose();
                _command = null;
            }

            return reader;
        }

        /// <summary>
        /// Provides a mechanism to delete a record by using table direct mode.
        /// </summary>
        /// <param name="resultSet">The result set to delete.</param>
        protected void ExecuteTableDirectDelete(SqlCeResultSet resultSet)
        {
             // The result set is disposed here whatever happens, so the caller must not use it
             // after this call.
             try
             {
                 // Only the first row is deleted. With an empty set nothing is deleted and no
                 // error is raised.
                 if(resultSet.ReadFirst())
                 {
                     resultSet.Delete();
                 }                 
             }
             catch(SqlCeException sqlCeException)
             {
                 DatabaseErrorHandler.ProcessSqlError(sqlCeException);
             }
             finally
             {
                resultSet.Dispose();
                resultSet = null;
             }
        }

        /// <summary>
        /// Provides a mechanism to insert a record with table direct mode.
        /// </summary>
        /// <param name="resultSet"></param>
        /// <param name="record"></param>
        protected void ExecuteTableDirectInsertUpdatableRecord(SqlCeResultSet resultSet, SqlCeUpdatableRecord record)
        {
            try
            {
                // Unlike InsertAndSeekToRecord, this disposes the result set after the insert, so
                // the set serves a single insert.
                resultSet.Insert(record);
            }
            catch(SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                resultSet.Dispose();
            }
        }

        /// <summary>
        /// Provides a mechanism to get a database result set using table direct mode.
        /// </summary>
        /// <param name="command">The command bounded to the database connection.</param>
        /// <param name="tableName">The name of the table to use the table direct mode on.</param>
        /// <returns>The microsoft sqlce result set.</returns>
        protected SqlCeResultSet GetResultSet(SqlCeCommand command, string tableName)
        {
            // This overwrites the caller's command type and text. The caller keeps ownership of
            // both the command and the returned set.
            command.CommandType = System.Data.CommandType.TableDirect;
            command.CommandText = tableName;

            try
            {
                return command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }

            // Reached only when the error handler returns without throwing.
            return null;
        }

        /// <summary>
        /// Provides a mechanism to get a database result set using table direct mode.
        /// </summary>
        /// <param name="connection">The database connection to use.</param>
        /// <param name="tableName">The name of the table to use the table direct mode on.</param>
        /// <returns>The microsoft sqlce result set.</returns>
        protected SqlCeResultSet ExecuteTableDirectResultSet(SqlCeConnection connection, string tableName)
        {
            if (connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            _command = CreateCommand(connection);
            _command.CommandType = System.Data.CommandType.TableDirect;
            _command.CommandText = tableName;

            SqlCeResultSet resultSet = null;

            try
            {
                // The whole table is opened through its base table without an index, so rows come
                // in no index order.
                resultSet = _command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                _command.Dispose();
                _command = null;
            }

            return resultSet;
        }

        /// <summary>
        /// Provides a mechanism to get a database result set using table direct mode with ranging.
        /// </summary>
        /// <param name="connection">The database connection to use.</param>
        /// <param name="tableName">The name of the table to use the table direct mode on.</param>
        /// <param name="indexName">The name of the index being searched.</param>
        /// <param name="rangeOptions">The range option being used - lowerbound, upperbound or both.</param>
        /// <param name="startData">The starting data in the search string.</param>
        /// <param name="endData">The ending data in the search string.</param>
        /// <returns>The microsoft sqlce result set.</returns>
        protected SqlCeResultSet ExecuteTableDirectResultSet(SqlCeConnection connection, string tableName, string indexName, DbRangeOptions rangeOptions, object[] startData, object[] endData = null)
        {
            if (connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            _command = CreateCommand(connection);
            _command.CommandType = System.Data.CommandType.TableDirect;
            _command.CommandText = tableName;
            _command.IndexName = indexName;
            // The range must be set before ExecuteResultSet, which reads it. endData stays null
            // for Match or for a one-sided bound.
            _command.SetRange(rangeOptions, startData, endData);

            SqlCeResultSet resultSet = null;

            try
            {
                resultSet = _command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                _command.Dispose();
                _command = null;
            }

            return resultSet;
        }

        /// <summary>
        /// Provides a mechanism to get a database result set using the specified index set using table direct mode.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="tableName"></param>
        /// <param name="indexName"></param>
        /// <param name="matchingData"></param>
        /// <returns></returns>
        protected SqlCeResultSet GetMatchingResultSet(SqlCeCommand command, string tableName, string indexName, params object[] matchingData)
        {
            command.CommandType = System.Data.CommandType.TableDirect;
            command.CommandText = tableName;
            command.IndexName = indexName;
            // Match takes only start values, so the end values are null.
            command.SetRange(DbRangeOptions.Match, matchingData, null);
            try
            {
                return command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }

            return null;
        }

        /// <summary>
        /// Provides a mechanism to change the data in the result set on a database.
        /// </summary>
        /// <param name="resultSet">The result set to update.</param>
        protected void UpdateResultSet(SqlCeResultSet resultSet)
        {
            try
            {
                // This writes the current row's pending Set* changes back to the table; the set
                // must be positioned on a row.
                resultSet.Update();
            }
            catch(SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
        }

        protected void InsertAndSeekToRecord(SqlCeResultSet resultSet, SqlCeUpdatableRecord record)
        {
            try
            {
                // The set is left positioned on the new row, so values the database generated,
                // such as identity columns, can be read back at once. The set is not disposed
                // here.
                resultSet.Insert(record, DbInsertOptions.PositionOnInsertedRow);
            }
            catch(SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
        }

        /// <summary>
        /// Provides a mechanism to retrieved the auto increment value of the recently inserted data from the database.
        /// </summary>
        /// <param name="connection">The connection bounded to the command.</param>
        /// <returns>The auto increment value of the recently inserted data from the database.</returns>
        protected int GetRowIdentity(SqlCeConnection connection)
        {
            // Stays 0 when the query returns no row or a NULL value.
            var id = 0;

            if (connection.State != System.Data.ConnectionState.Open)
                throw new DatabaseConnectionNotOpenException(ResourceFetcher.GetResourceString("ConnectionToDatabaseIsNotOpen"));

            // @@IDENTITY is kept per connection, so this must run on the same connection as the
            // insert it reports on.
            var reader = ExecuteQueryOnDatabase(connection, "SELECT @@IDENTITY");

            while(reader.Read())
            {
                var value = reader.GetValue(0);
                if(value != DBNull.Value)
                {
                    id = Convert.ToInt32(value);
                }
            } 
            // The reader returned by ExecuteQueryOnDatabase belongs to this method, so it is
            // disposed here.
            reader.Dispose();

            return id;
        }

        protected bool IsVerified(string path)
        {
            var connectionString = string.Format("Data Source = {0}", path);
            var sqlCeEngine = new SqlCeEngine(connectionString);
            var verify = false;
            try
            {
                // Stays false when Verify throws and the error handler returns without throwing.
                verify = sqlCeEngine.Verify();
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                sqlCeEngine.Dispose();
            }

            return verify;
        }

        protected void RepairDatabase(string path)
        {
            var connectionString = string.Format("Data Source = {0}", path);
            var sqlCeEngine = new SqlCeEngine(connectionString);

            try
            {
                // The repaired database is written back to the same path, because the source's
                // connection string is also given as the destination.
                sqlCeEngine.Repair(connectionString, RepairOption.RecoverAllPossibleRows);
            }
            catch (SqlCeException sqlCeException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlCeException);
            }
            finally
            {
                sqlCeEngine.Dispose();
            }
        }
    }
}
