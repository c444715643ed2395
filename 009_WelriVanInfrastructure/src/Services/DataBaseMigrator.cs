using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Utils;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// 数据库升级管理器
    /// 功能：确保主数据库与代码期望的模板结构保持同步
    /// 策略：以模板库为准，对比现有业务数据库，进行增量补充
    /// </summary>
    public static class DatabaseMigrator
    {
        private static readonly object _syncLock = new object();
        private const string LogPrefix = "[数据库升级] ";

        /// <summary>
        /// 记录数据库迁移相关日志
        /// </summary>
        private static void Log(string message, Exception ex = null, bool isError = false)
        {
            string detail = LogPrefix + message;
            string formatted = ex == null ? detail : $"{detail} | Exception: {ex.Message}\n{ex.StackTrace}";

            bool isActuallyError = isError || ex != null;
            if (DevModeHelper.IsDevMode)
            {
                Debug.WriteLine($"[{DateTime.Now:HH:mm:ss}] {(isActuallyError ? "[ERROR]" : "[INFO]")} {formatted}\n");
            }
            else
            {
                if (isActuallyError) LogerHelper.Error(formatted, null);
                else LogerHelper.Info(formatted);
            }
        }

        /// <summary>
        /// 核心入口：检查并确保数据库与当前代码结构一致
        /// </summary>
        public static void EnsureDatabaseUpToDate()
        {
            lock (_syncLock)
            {
                try
                {
                    // 1. 验证模板数据库必须存在 (部署包基准)
                    if (!File.Exists(Constant.TemplateDbFilePath))
                    {
                        Log($"致命错误: 找不到模板数据库 {Constant.TemplateDbFilePath}", isError: true);
                        return;
                    }

                    // 2. 判断主数据库是否存在，如果不存在则直接拷贝模板
                    if (!File.Exists(Constant.MainDbFilePath))
                    {
                        Directory.CreateDirectory(Constant.PcjkDataDir);

                        File.Copy(Constant.TemplateDbFilePath, Constant.MainDbFilePath, false);
                        Log("首次运行或数据盘重置，已通过模板库完成主数据库初始化。");
                        return;
                    }

                    // 3. 执行增量结构同步
                    SyncSchema();
                }
                catch (Exception ex)
                {
                    Log("数据库初始化/升级流程失败", ex);
                }
            }
        }

        /// <summary>
        /// 内部实现：结构对比与增量同步
        /// </summary>
        private static void SyncSchema()
        {
            using (var mainConn = new SQLiteConnection(Constant.MainDbConnectionString))
            using (var templateConn = new SQLiteConnection(Constant.TemplateDbConnectionString))
            {
                mainConn.Open();
                templateConn.Open();

                using (var transaction = mainConn.BeginTransaction())
                {
                    try
                    {
                        // 1. 获取模板库中的所有业务表
                        var templateTables = GetTables(templateConn);
                        var mainTables = GetTables(mainConn);

                        foreach (var tableName in templateTables)
                        {
                            if (!mainTables.Contains(tableName))
                            {
                                // 缺失的业务表，整表移植
                                string createSql = GetTableCreateSql(templateConn, tableName);
                                ExecuteNonQuery(mainConn, createSql);
                                Log($"增加新表 [{tableName}]");
                            }
                            else
                            {
                                // 表存在，对比列 (Column)
                                var templateCols = GetColumns(templateConn, tableName);
                                var mainCols = GetColumns(mainConn, tableName);

                                foreach (var col in templateCols)
                                {
                                    if (!mainCols.Any(m => m.Name.Equals(col.Name, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        // SQLite 补充列必须带默认值或允许为空；模板列的默认值一并带上（轮询按 isFinish='NO' 等默认值取行）
                                        string addColSql = $"{QuoteIdentifier(col.Name)} {col.Type}";
                                        if (col.NotNull) addColSql += " NOT NULL";
                                        if (col.NotNull || col.Default != null) addColSql += " DEFAULT " + (col.Default ?? "''");
                                        
                                        string sql = $"ALTER TABLE {QuoteIdentifier(tableName)} ADD COLUMN {addColSql}";
                                        ExecuteNonQuery(mainConn, sql);
                                        Log($"表 [{tableName}] 增加新列 [{col.Name}]");
                                    }
                                }
                            }
                        }
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        Log("SyncSchema 事务执行异常，为保证数据一致性已触发回滚", ex);
                        throw;
                    }
                }
            }
        }

        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        private static HashSet<string> GetTables(SQLiteConnection conn)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string sql = "SELECT name FROM sqlite_master WHERE type='table' AND name != 'sqlite_sequence';";
            using (var cmd = new SQLiteCommand(sql, conn))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read()) result.Add(reader.GetString(0));
            }
            return result;
        }

        private static string GetTableCreateSql(SQLiteConnection conn, string tableName)
        {
            string sql = "SELECT sql FROM sqlite_master WHERE type='table' AND name=@name;";
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@name", tableName);
                return cmd.ExecuteScalar()?.ToString();
            }
        }

        private class ColumnInfo { public string Name { get; set; } public string Type { get; set; } public bool NotNull { get; set; } public string Default { get; set; } }

        private static List<ColumnInfo> GetColumns(SQLiteConnection conn, string tableName)
        {
            var list = new List<ColumnInfo>();
            string sql = $"PRAGMA table_info({QuoteIdentifier(tableName)});";
            using (var cmd = new SQLiteCommand(sql, conn))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(new ColumnInfo
                    {
                        Name = reader["name"].ToString(),
                        Type = reader["type"].ToString(),
                        NotNull = Convert.ToInt32(reader["notnull"]) == 1,
                        Default = reader["dflt_value"] as string
                    });
                }
            }
            return list;
        }

        private static void EnsureDeviceActivationTable(SQLiteConnection conn)
        {
            string sql = @"
                CREATE TABLE IF NOT EXISTS DeviceActivation (
                    id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE DEFAULT (1),
                    equipmentName TEXT DEFAULT '',
                    orgCode TEXT DEFAULT '',
                    equipmentId TEXT DEFAULT '',
                    orgId TEXT DEFAULT '',
                    orgIdArr TEXT DEFAULT '',
                    mac1 TEXT DEFAULT '',
                    mac2 TEXT DEFAULT '',
                    mac3 TEXT DEFAULT '',
                    status INTEGER DEFAULT 0,
                    isLive INTEGER DEFAULT 0,
                    updateTime TEXT DEFAULT ''
                );";
            ExecuteNonQuery(conn, sql);
        }

        private static void ExecuteNonQuery(SQLiteConnection conn, string sql)
        {
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
