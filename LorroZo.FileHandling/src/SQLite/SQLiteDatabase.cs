/*
 * Wraps one SQLite database file behind string-based helpers that each open a fresh connection
 * from the stored connection string, run one statement and dispose the connection, so no
 * connection or transaction is shared between calls. Insert and Update build their SQL from a
 * dictionary of column names to values. The values are passed as numbered @p parameters, while the
 * table name, the column names and the where text go into the SQL as given. Writes go through the
 * private ExecuteNonQuery, which turns SQLite error code 8 into a message about workspace
 * permissions. LastInsertedID reads SQLite's sqlite_sequence table, so it only answers for tables
 * declared with AUTOINCREMENT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Reflection;

namespace LorroZo.FileHandling.SQLite
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SQLiteDatabase
    {
        /// <summary>
        /// Holds the connection string built in the constructor, not an open connection; each
        /// method creates its own SQLiteConnection from it.
        /// </summary>
        public string dbConnection { get; internal set; }

        public SQLiteDatabase(string inputFile)
        {

            // WAL journaling and a 4096-byte page size go into the connection string, so they
            // apply to every connection this class later opens.
            var connectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = inputFile,
                JournalMode = SQLiteJournalModeEnum.Wal,
                PageSize = 4096,
            };
            dbConnection = connectionStringBuilder.ConnectionString;
        }

        public DataTable GetDataTable(string sql)
        {
            var dt = new DataTable();
            using (var cnn = new SQLiteConnection(dbConnection, true))
            {
                cnn.Open();
                using (var mycommand = new SQLiteCommand(cnn) { CommandText = sql })
                {
                    using (var reader = mycommand.ExecuteReader())
                    {
                        // Load reads every row before the reader and connection are disposed, so
                        // the returned table stays usable after the connection closes.
                        dt.Load(reader);
                    }

                    return dt;
                }
            }
        }

        public int ExecuteNonQuery(string sql, bool suppressErrors = false)
        {
            // Routes to the private overload with no parameters, so the SQL must be complete as
            // given.
            return ExecuteNonQuery(sql, null);
        }

        private int ExecuteNonQuery(string sql, Dictionary<string, string> parameters)
        {
            try
            {
                using (var cnn = new SQLiteConnection(dbConnection, true))
                {
                    cnn.Open();
                    using (var mycommand = new SQLiteCommand(cnn))
                    {
                        mycommand.CommandText = sql;
                        // A null dictionary means the SQL runs as given; otherwise each key, such
                        // as "@p0", binds its string value.
                        if (parameters != null)
                        {
                            foreach (var parameter in parameters)
                            {
                                mycommand.Parameters.AddWithValue(parameter.Key, parameter.Value);
                            }
                        }
                        var rowsUpdated = mycommand.ExecuteNonQuery();
                        return rowsUpdated;
                    }
                }
            }
            catch (SQLiteException e)
            {
                // SQLite result code 8 is the read-only error; it is rethrown as a plain Exception
                // carrying a permission hint, while any other SQLiteException is rethrown.
                if (e.ErrorCode == 8)
                {
                    throw new Exception("You do not have permission to write to the current workspace. Try running LorroZo as an administrator (right-click, 'Run as administrator') or modifying the secrity attributes of the workspace .rmdb file");
                }
                throw e;
            }
        }

        public string ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, null);
        }

        private string ExecuteScalar(string sql, Dictionary<string, string> parameters)
        {
            using (var cnn = new SQLiteConnection(dbConnection, true))
            {
                cnn.Open();
                using (var mycommand = new SQLiteCommand(sql, cnn))
                {
                    if (parameters != null)
                    {
                        foreach (var parameter in parameters)
                        {
                            mycommand.Parameters.AddWithValue(parameter.Key, parameter.Value);
                        }
                    }
                    // ExecuteScalar gives null when the query returns no row, and a SQL NULL comes
                    // back as DBNull, whose ToString is empty, so both cases return the empty
                    // string.
                    var value = mycommand.ExecuteScalar();
                    if (value != null) return value.ToString();
                }
            }
            return "";
        }

        public bool Update(string tableName, Dictionary<string, string> data, string where)
        {
            string vals = "";
            bool returnCode = true;
            var parameters = new Dictionary<string, string>();
            // Each pair becomes " column = @pN,", numbered by how many parameters exist so far;
            // for {name: "a", depth: "3"} the trailing comma is cut to give " name = @p0, depth =
            // @p1". With an empty dictionary the set clause stays empty, the statement fails
            // inside the try, and Update returns false.
            if (data.Count >= 1)
            {
                foreach (var val in data)
                {
                    var paramName = "@p" + parameters.Count;
                    vals += " " + val.Key.ToString() + " = " + paramName + ",";
                    parameters[paramName] = val.Value;
                }
                vals = vals.Substring(0, vals.Length - 1);
            }
            try
            {
                this.ExecuteNonQuery(string.Format("update {0} set {1} where {2};", tableName, vals, where), parameters);
            }
            catch
            {
                // Any failure, including the permission exception from ExecuteNonQuery, is
                // reported only as false.
                returnCode = false;
            }
            return returnCode;
        }

        public bool Delete(string tableName, string where)
        {
            bool returnCode = true;
            try
            {
                // As in Update, a failure of any kind yields false instead of an exception; the
                // rows-affected count is discarded, so deleting zero rows still returns true.
                this.ExecuteNonQuery(string.Format("delete from {0} where {1};", tableName, where), false);
            }
            catch (Exception)
            {
                returnCode = false;
            }
            return returnCode;
        }

        public bool Insert(string tableName, Dictionary<string, string> data)
        {
            string columns = "";
            string values = "";
            bool returnCode = true;
            var parameters = new Dictionary<string, string>();
            foreach (var val in data)
            {
                var paramName = "@p" + parameters.Count;
                columns += " " + val.Key.ToString() + ",";
                values += " " + paramName + ",";
                // Null values are stored as empty strings rather than SQL NULL.
                parameters[paramName] = val.Value ?? "";
            }
            // Both lists end with a comma that is cut here; an empty data dictionary makes
            // Substring throw before any SQL runs.
            columns = columns.Substring(0, columns.Length - 1);
            values = values.Substring(0, values.Length - 1);
            try
            {
                this.ExecuteNonQuery(string.Format("insert into {0}({1}) values({2});", tableName, columns, values), parameters);
            }
            catch (Exception ex)
            {
                // Unlike Update and Delete, Insert lets failures propagate, so it either returns
                // true or throws.
                throw ex;
            }
            return returnCode;
        }

        public int LastInsertedID(string table_name)
        {
            // sqlite_sequence keeps the largest rowid handed out for each AUTOINCREMENT table; a
            // table with no row there gives the empty string and so -1.
            string sql = "select seq from sqlite_sequence where name=@name";
            string query = this.ExecuteScalar(sql, new Dictionary<string, string> { ["@name"] = table_name });
            if (query != "")
                return int.Parse(query);
            else
                return -1;
        }
    }
}
