/*
 * Runs SQL against the SQLite database named by Constant.MainDbConnectionString, opening a new
 * connection for each call and closing it when the call ends. Each method binds the given
 * parameters and executes once. Any failure is wrapped in an Exception whose message starts with
 * the helper's prefix and whose InnerException holds the original error.
 */
using System;
using System.Data;
using System.Data.SQLite;
using WelriVan.Infrastructure.Commons;

namespace WelriVan.Infrastructure.Utils
{
    public class NewSqlHelper
    {
        // 使用 MainDbConnectionString
        public static readonly string ConnectionString = Constant.MainDbConnectionString;

        public static DataTable ExecuteQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                try
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(sql, conn))
                    {
                        // An explicit null array skips binding; a call with no parameters passes
                        // an empty array, which adds nothing.
                        if (parameters != null) cmd.Parameters.AddRange(parameters);
                        using (var adapter = new SQLiteDataAdapter(cmd))
                        {
                            var dt = new DataTable();
                            // Fill reads every row into memory, so the table stays usable after
                            // the connection is disposed.
                            adapter.Fill(dt);
                            return dt;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("[NewSqlHelper] Query Error: " + ex.Message, ex);
                }
            }
        }

        public static int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                try
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(sql, conn))
                    {
                        if (parameters != null) cmd.Parameters.AddRange(parameters);
                        // Returns the number of rows the statement changed.
                        return cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("[NewSqlHelper] NonQuery Error: " + ex.Message, ex);
                }
            }
        }

        public static object ExecuteScalar(string sql, params SQLiteParameter[] parameters)
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                try
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(sql, conn))
                    {
                        if (parameters != null)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }
                        // Returns the first column of the first row, null when there are no rows,
                        // or DBNull.Value when that cell is NULL.
                        return cmd.ExecuteScalar();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("[NewSqlHelper] Scalar Error: " + ex.Message, ex);
                }
            }
        }
    }
}
