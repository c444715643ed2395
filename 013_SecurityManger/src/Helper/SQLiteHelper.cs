/*
 * Gives the rest of the program static access to one SQLite database at a fixed path. Each query
 * method builds the connection string through CreateConnectionString, opens its own connection,
 * binds the parameters in array order, runs the command and disposes everything before returning.
 * Nothing is shared between calls, so several calls are not grouped into one transaction. Failures
 * are logged through LogerHelper and become a neutral value (0 or null) rather than an exception.
 * GetOrganizationName builds on ExecuteScalar, and the two converters map between null and DBNull.
 */
using WelriVan.Infrastructure.Services;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace SecurityManger.Helper
{
    /// <summary>
    /// SQLite数据库访问类
    /// </summary>
    public class SQLiteHelper
    {
        //连接字符串
        public static string connStr = "data source=C:\\MG\\PCJK\\Data\\QuaveTroGuanLi.db";

        /// <summary>
        ///  创建数据库文件，如果目标数据库存在则不创建
        /// </summary>
        /// <param name="fileName">文件名</param>
        public static void CreateDBFile(string fileName)
        {
            // The folder is resolved against the process working directory, while the query
            // methods connect to the path in CreateConnectionString, so they use this file only
            // when both point to the same place.
            var dataDir = Environment.CurrentDirectory + "/Data/";
            if (!Directory.Exists(dataDir))
            {
                Directory.CreateDirectory(dataDir);
            }

            var dbpath = dataDir + fileName;
            // An existing file is left untouched, so repeated calls never wipe data;
            // SQLiteConnection.CreateFile makes an empty database file with no tables.
            if (!File.Exists(dbpath))
            {
                SQLiteConnection.CreateFile(dbpath);
            }
        }

        /// <summary>
        /// 创建 SQLite 连接
        /// </summary>
        public static string CreateConnectionString()
        {


            // Each call builds a fresh string from the fixed DataSource path; the query methods
            // use this rather than the connStr field.
            var sqlConn = new SQLiteConnectionStringBuilder
            {
                DataSource = @"C:\MG\PCJK\Data\QuaveTroGuanLi.db"
            };

            var connStr = sqlConn.ToString();
            return connStr;
        }

        // 方法：将null转换为DBNull
        public static object ToDbValue(object value)
        {
            // 如果值为null，返回DBNull.Value，否则返回原始值
            return value == null ? DBNull.Value : value;
        }

        // 方法：将DBNull转换为null
        public static object FromDbValue(object value)
        {
            // 如果值为DBNull.Value，返回null，否则返回原始值
            return value == DBNull.Value ? null : value;
        }



        /// <summary>
        /// 对 SQLite 数据库执行增删改操作，返回受影响的行数。
        /// </summary>
        /// <param name="sqlString">要执行的增删改的 SQL 语句。</param>
        /// <param name="parameters">执行增删改语句所需要的参数，参数必须以它们在 SQL 语句中的顺序为准。</param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sqlString, params SQLiteParameter[] parameters)
        {
            // Any failure, from opening the connection to running the statement, is logged and
            // returned as 0, which a caller cannot tell apart from a statement that changed no
            // rows.
            try
            {
                var connStr = SQLiteHelper.CreateConnectionString();
                using (var connection = new SQLiteConnection(connStr))
                {
                    connection.Open();
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = sqlString;
                        foreach (var temp in parameters)
                        {
                            cmd.Parameters.Add(temp);
                        }

                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
            LogerHelper.Error("执行非查询的数据库操作错误" + ex, null);
                return 0;
            }
        }

        /// <summary>
        /// 执行一个查询，并返回查询所返回的结果集中第一行的第一列。忽略额外的的列或行。
        /// </summary>
        /// <param name="sqlString">一个查询语句。</param>
        /// <param name="parameters">执行查询语句所需要的参数，参数必须以它们在 SQL 语句中的顺序为准。</param>
        /// <returns></returns>
        public static object ExecuteScalar(string sqlString, params SQLiteParameter[] parameters)
        {
            // Null comes back both when the query yields no row and when it fails; a NULL column
            // value arrives as DBNull.Value, which FromDbValue turns into null.
            try
            {
                var connStr = SQLiteHelper.CreateConnectionString();
                using (var connection = new SQLiteConnection(connStr))
                {
                    connection.Open();
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = sqlString;
                        foreach (var temp in parameters)
                        {
                            cmd.Parameters.Add(temp);
                        }

                        return cmd.ExecuteScalar();
                    }
                }
             }
            catch (Exception ex)
            {
                LogerHelper.Error("执行查询并返回查询结果其中一行一列错误" + ex, null);
                return null;
            }
        }

        /// <summary>
        /// 查询数据库多条数据
        /// </summary>
        /// <param name="sqlString"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataTable GetDataTable(string sqlString, params SQLiteParameter[] parameters)
        {
            try
            {
                var connStr = SQLiteHelper.CreateConnectionString();
                using (var connection = new SQLiteConnection(connStr))
                {
                    connection.Open();
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = sqlString;
                        foreach (var temp in parameters)
                        {
                            cmd.Parameters.Add(temp);
                        }

                        // The adapter copies the rows into memory, so the table stays usable after
                        // the connection closes; only the first result set is returned, and a
                        // statement yielding none leaves no Tables[0], which ends in the catch and
                        // a null result.
                        var ds = new DataSet();
                        var db = new SQLiteDataAdapter(cmd);
                        db.Fill(ds);
                        connection.Close();
                        return ds.Tables[0];
                    }
                }
              }
            catch (Exception ex)
            {
                LogerHelper.Error("查询多条数据错误" + ex, null);
                return null;
            }
        }
        /// <summary>
        /// 获取模板组织名称
        /// </summary>
        /// <returns></returns>
        public static string GetOrganizationName()
        {
            // Reads schoolName from the first row of PCUptimeCard; the placeholder "xx学校" and an
            // empty name both come back as an empty string.
            try
            {
                string sql = $"SELECT schoolName FROM PCUptimeCard LIMIT 1 OFFSET 0;";

                var result = SQLiteHelper.ExecuteScalar(sql);
                if (Equals(result, "xx学校") || Equals(result, ""))
                {
                    return "";
                }
                else
                {
                    // A null result (no row or a failed query) throws on ToString here, and the
                    // catch below turns that into an empty string too.
                    return result.ToString();
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("学校信息错误" + ex, null);
                return "";
            }
        }
    }
}
