/*
 * Wraps access to the main SQLite database in static helpers, each of which opens a fresh
 * connection, runs one statement and disposes the connection before returning. Most helpers build
 * their connection string from Constant.MainDbFilePath through CreateConnectionString, while
 * GetFirstRowAsArray uses connStr. The query helpers catch their own failures and return 0, -1 or
 * null instead, so callers must check the result.
 */
using WelriVan.Infrastructure.Commons;
using System;
using System.Data;
using System.Data.SQLite;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    public class SQLiteHelper
    {
        /// <summary>
        /// Set from Constant.MainDbConnectionString at type initialization and read only by
        /// GetFirstRowAsArray; being public and static, any code can replace it.
        /// </summary>
        public static string connStr = Constant.MainDbConnectionString;

        /// <summary>
        /// Sets only the Data Source, so every other option keeps the provider's default; a new
        /// string is built on each call.
        /// </summary>
        public static string CreateConnectionString()
        {
            SQLiteConnectionStringBuilder connStrBuilder = new SQLiteConnectionStringBuilder();
            connStrBuilder.DataSource = Constant.MainDbFilePath;
            string connectString = connStrBuilder.ToString();
            return connectString;
        }

        /// <summary>
        /// 执行对数据库的非查询型操作
        /// </summary>
        /// <param name="sqlString">要执行的非查询的SQL语句</param>
        /// <param name="parameters">参数</param>
        /// <returns>返回数据库受影响的行数</returns>
        public static int ExecuteNonQuery(string sqlString, params SQLiteParameter[] parameters)
        {
            // Any failure, from opening the file to a bad statement, is logged and turned into 0,
            // the same value a statement that touches no rows returns.
            try
            {
                string connectString = CreateConnectionString();
                using (SQLiteConnection connection = new SQLiteConnection(connectString))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = sqlString;
                        // If null is passed explicitly as the parameter array, this loop throws
                        // and the catch turns it into 0; ExecuteNonQuery2 checks for null instead.
                        foreach (SQLiteParameter parameter in parameters)
                        {
                            command.Parameters.Add(parameter);
                        }
                        int affectedRows = command.ExecuteNonQuery();
                        return affectedRows;
                    }
                }
            }
            catch (Exception ex)
            {
               LogerHelper.Error("执行非查询的数据库操作错误" + ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns the first column of the first row: per ADO.NET that is null when no row comes
        /// back and DBNull.Value for a NULL cell, and errors also give null after logging.
        /// </summary>
        public static object ExecuteScalar(string sqlString, params SQLiteParameter[] parameters)
        {
            try
            {
                string connectString = CreateConnectionString();
                using (SQLiteConnection connection = new SQLiteConnection(connectString))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = sqlString;
                        foreach (SQLiteParameter parameter in parameters)
                        {
                            command.Parameters.Add(parameter);
                        }
                        return command.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("执行查询并返回查询结果其中一行一列错误" + ex);
                return null;
            }
        }

        /// <summary>
        /// Reads icePassword from the first SystemPassword row and falls back to the literal 888888
        /// when the value is missing, NULL or blank. For example, a DBNull result prints as an
        /// empty string and so takes the fallback.
        /// </summary>
        public static string GetFirstColumnData()
        {
            try
            {
                string sqlString = "SELECT icePassword FROM SystemPassword LIMIT 1";

                // ExecuteScalar already catches and logs database errors, so a failure arrives
                // here as null rather than reaching the catch below.
                object result = ExecuteScalar(sqlString);

                if (result != null && !string.IsNullOrWhiteSpace(result.ToString()))
                {
                    return result.ToString();
                }

                return "888888";
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取冰点密码错误" + ex);
                return "888888";
            }
            
        }

        /// <summary>
        /// Fills a DataSet through a SQLiteDataAdapter and returns its first table, or null after
        /// logging any error.
        /// </summary>
        public static DataTable GetDataTable(string sqlString, params SQLiteParameter[] parameters)
        {
            try
            {
                string connectString = CreateConnectionString();
                using (SQLiteConnection connection = new SQLiteConnection(connectString))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = sqlString;
                        foreach (SQLiteParameter parameter in parameters)
                        {
                            command.Parameters.Add(parameter);
                        }
                        DataSet dataSet = new DataSet();
                        SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                        adapter.Fill(dataSet);
                        connection.Close();
                        // Only the first result set is returned; tables filled by any later
                        // statements in sqlString are dropped.
                        return dataSet.Tables[0];
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("查询多条数据错误" + ex);
                return null;
            }
        }

        /// <summary>
        /// Runs sql without parameters on the connStr connection and returns the first row's values
        /// in column order, or null when there are no rows or an error occurs.
        /// </summary>
        public static object[] GetFirstRowAsArray(string sql)
        {
            try
            {
                DataTable dt = new DataTable();
                object lockObj = new object();
                lock (lockObj)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(connStr))
                    {
                        conn.Open();
                        using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                        {
                            using (SQLiteDataReader dr = cmd.ExecuteReader())
                            {
                                // Loads every row into the table, although only the first is used.
                                dt.Load(dr);
                            }
                        }
                    }
                }

                if (dt.Rows.Count > 0)
                {
                    return dt.Rows[0].ItemArray; 
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Errors here go only to the console, not to LogerHelper, and give the same null
                // as an empty result.
                Console.WriteLine("[GetFirstRowAsArray 异常] SQL: " + sql + "\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Like ExecuteNonQuery, but it accepts a null parameter array and returns -1 on failure,
        /// so a caller can tell an error from a statement that changed 0 rows.
        /// </summary>
        public static int ExecuteNonQuery2(string sqlString, params SQLiteParameter[] parameters)
        {
            // Built outside the try, so an exception while building the string reaches the caller
            // instead of becoming -1.
            string connectString = CreateConnectionString();
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection(connectString))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = sqlString;

                        if (parameters != null)
                        {
                            foreach (var param in parameters)
                            {
                                command.Parameters.Add(param);
                            }
                        }

                        return command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ExecuteNonQuery2 异常] SQL: " + sqlString + "\n" + ex.Message);
                LogerHelper.Error("[ExecuteNonQuery2 异常] SQL: " + sqlString + "\n" + ex.Message);
                return -1; // 返回错误码
            }
        }







    }
}
