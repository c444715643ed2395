/*
 * Static helpers for the main SQLite database. Each call opens a fresh connection, runs one
 * statement and disposes everything before returning. ExecuteNonQuery, ExecuteScalar and
 * GetDataTable build their connection string through CreateConnectionString and let exceptions
 * reach the caller. GetFirstRowAsArray and ClearTable use connStr instead and swallow any failure.
 * Both connection strings point at Constant.MainDbFilePath.
 */
using System;
using System.Data;
using System.Data.SQLite;
using WelriVan.Infrastructure.Commons;

namespace WelriVan.Infrastructure.Services.SQLite
{
    public class SQLiteHelper
    {
        // 数据库连接字符串
        public static string connStr = Constant.MainDbConnectionString;

        /// <summary>
        /// Create connection string
        /// </summary>
        public static string CreateConnectionString()
        {
            // The builder formats the file path as a proper Data Source entry.
            SQLiteConnectionStringBuilder connectionStringBuilder = new SQLiteConnectionStringBuilder();
            connectionStringBuilder.DataSource = Constant.MainDbFilePath;
            return connectionStringBuilder.ToString();
        }

        /// <summary>
        /// Convert null value to DBNull
        /// </summary>
        public static object ToDbValue(object value)
        {
            // Use this when assigning parameter values, since ADO.NET treats a null Value
            // differently from DBNull.
            return value == null ? DBNull.Value : value;
        }

        /// <summary>
        /// Convert DBNull to null
        /// </summary>
        public static object FromDbValue(object value)
        {
            // Use this when reading column values, so callers can test for null instead of DBNull.
            return value == DBNull.Value ? null : value;
        }

        /// <summary>
        /// Execute SQL command (returns affected row count)
        /// </summary>
        public static int ExecuteNonQuery(string sqlString, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(CreateConnectionString()))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sqlString;
                    // With params, a call that passes no parameters gets an empty array, so the
                    // loop adds nothing.
                    foreach (SQLiteParameter parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Execute scalar and return first column of first row
        /// </summary>
        public static object ExecuteScalar(string sqlString, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(CreateConnectionString()))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sqlString;
                    foreach (var parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }

                    // Yields null when the query returns no rows and DBNull.Value when the first
                    // cell is NULL; FromDbValue turns the latter into null.
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Get data table
        /// </summary>
        public static DataTable GetDataTable(string sqlString, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(CreateConnectionString()))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sqlString;
                    foreach (var parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }

                    DataSet data = new DataSet();
                    // Fill loads each result set of the command into its own DataTable; only the
                    // first one is returned, so later result sets of a multi-statement query are
                    // dropped.
                    new SQLiteDataAdapter(cmd).Fill(data);
                    conn.Close();
                    return data.Tables[0];
                }
            }
        }

        /// <summary>
        /// Get first row as array
        /// Returns: null if no data, otherwise object[]
        /// </summary>
        public static object[] GetFirstRowAsArray(string sql)
        {
            try
            {
                DataTable dt = new DataTable();

                // Takes no parameters and uses connStr, so any values must already be inside the
                // SQL text.
                using (SQLiteConnection conn = new SQLiteConnection(connStr))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Load reads every row, not only the first; ItemArray below lists the
                            // columns in SELECT order, so "SELECT equipmentId, orgId" gives
                            // [equipmentId, orgId].
                            dt.Load(reader);
                        }
                    }
                }

                return dt.Rows.Count > 0 ? dt.Rows[0].ItemArray : null;
            }
            catch (Exception)
            {
                // Failures such as a missing table or database file come back as null, the same as
                // an empty result.
                return null;
            }
        }

        /// <summary>
        /// Clear specified table data by table name
        /// </summary>
        public static void ClearTable(string tableName)
        {
            try
            {
                // A null, empty or blank name deletes nothing.
                if (string.IsNullOrWhiteSpace(tableName))
                    return;

                // Doubling closing brackets keeps the whole name inside the brackets: a]b becomes
                // DELETE FROM [a]]b].
                string deleteSql = "DELETE FROM [" + tableName.Replace("]", "]]") + "]";

                using (SQLiteConnection conn = new SQLiteConnection(connStr))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(deleteSql, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                // Don't throw, to ensure main flow is not blocked
            }
        }
    }
}
