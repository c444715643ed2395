/*
 * Reads and writes the application's SQLite database through SQLiteHelper.connStr, and each method
 * opens its own connection. sqlwork maps a job name to a handler, so queued jobs can be routed by
 * string. Many handlers take several statements joined by '#': a first count query decides which
 * of the later statements runs. Reader methods fill shared static state consumed elsewhere, such
 * as GlobalQueue1/3/4, CheckCron's plan list, UrlManage's lists and Speedtest's models.
 * Getdownfileisexist queues its own follow-up writes on GlobalQueue2 under the job name
 * "Setsqldata", and CheckStartupEquipPlanFileDownStatus calls it once per required file.
 */
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Services.SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// Stateless static helpers; the only shared members are the lock below and the external static
    /// collections and queues the methods fill.
    /// </summary>
    public class SqlJobs
    {
        /// <summary>
        /// Process-wide lock taken only by Setsqldata, so it orders Setsqldata calls against each
        /// other and not against any other method here.
        /// </summary>
        private static readonly object _dbLock = new object();

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each quote, e.g. it's
        /// becomes it''s; null becomes an empty literal. The methods below wrap their string values
        /// in '...' with this helper.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Dispatches a queued job by exact, case-sensitive name, e.g. "getSqlSpeedDataToday" must
        /// keep its lowercase g. The sql argument is passed only to handlers that take one and is
        /// ignored by the rest. An unknown name returns false without touching the database.
        /// Handlers that catch their own errors report them as false; GetCommandPlanList and
        /// GetNetSpeed have no catch, so their exceptions reach the caller of sqlwork.
        /// </summary>
        public static bool sqlwork(string sql, string func)
        {
            // Each case only turns the handler's bool into the same bool, so the result is exactly
            // what the handler returned.
            switch (func)
            {
                case "Setsqldata":
                    if (SqlJobs.Setsqldata(sql)) { return true; }
                    return false;

                // Parameterless handlers read their own fixed queries, so any sql text sent with
                // these names is discarded.
                case "GetCommandsnow":
                    if (SqlJobs.GetCommandsnow()) { return true; }
                    return false;


                // InSertSql returns true even after a failed statement, so this job name never
                // yields false.
                case "InSertSql":
                    if (SqlJobs.InSertSql(sql)) { return true; }
                    return false;

                case "CheckTransferFiles":
                    if (SqlJobs.CheckTransferFiles()) { return true; }
                    return false;

                case "CheckCountDownIsOk":
                    if (SqlJobs.CheckCountDownIsOk()) { return true; }
                    return false;

                case "GetCommandPlanList":
                    if (SqlJobs.GetCommandPlanList()) { return true; }
                    return false;

                case "ClearTable":
                    if (SqlJobs.ClearTable(sql)) { return true; }
                    return false;

                // Runs outside any try/catch: a database or date-parsing error thrown inside
                // GetNetSpeed propagates out of sqlwork.
                case "GetNetSpeed":
                    if (SqlJobs.GetNetSpeed()) { return true; }
                    return false;

                case "getSqlSpeedDataToday":
                    if (SqlJobs.getSqlSpeedDataToday()) { return true; }
                    return false;

                case "IFInSertUpdateIsEquipmentAbnormal":
                    if (SqlJobs.IFInSertUpdateIsEquipmentAbnormal(sql)) { return true; }
                    return false;

                case "IFInSertSql":
                    if (SqlJobs.IFInSertSql(sql)) { return true; }
                    return false;

                // Expects a three-part '#' string; fewer parts make TryInsertOrUpdate return false
                // instead of throwing.
                case "TryInsertOrUpdate":
                    if (SqlJobs.TryInsertOrUpdate(sql)) { return true; }
                    return false;

                case "IFInSertUpdataNetData":
                    if (SqlJobs.IFInSertUpdataNetData(sql)) { return true; }
                    return false;

                case "IFInsertDataNetTotalSql":
                    if (SqlJobs.IFInsertDataNetTotalSql(sql)) { return true; }
                    return false;

                case "IFInSertOrUpdataNetData":
                    if (SqlJobs.IFInSertOrUpdataNetData(sql)) { return true; }
                    return false;

                case "GetNetUrllist":
                    if (SqlJobs.GetNetUrllist(sql)) { return true; }
                    return false;

                case "IFInSertOrUpdataEquipmentCard":
                    if (SqlJobs.IFInSertOrUpdataEquipmentCard(sql)) { return true; }
                    return false;

                case "IFInSertOrUpdataEquipmentCardSchoolName":
                    if (SqlJobs.IFInSertOrUpdataEquipmentCardSchoolName(sql)) { return true; }
                    return false;

                case "CheckStartupEquipPlanFileDownStatus":
                    if (SqlJobs.CheckStartupEquipPlanFileDownStatus()) { return true; }
                    return false;


                // Unmatched names fall here and report false.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Deletes every row of the table whose name is passed in sql; the name is concatenated as
        /// is, so it must be a bare table name. Returns true on success; exceptions from Open, the
        /// mutex or the DELETE propagate to the caller.
        /// </summary>
        public static bool ClearTable(string sql)
        {
            // A named mutex is shared by every thread and by any other process that opens the same
            // name, so concurrent ClearTable calls run one DELETE at a time.
            using (System.Threading.Mutex myDbMutex = new System.Threading.Mutex(false, "ClearTable"))
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
            {
                conn.Open();
                // WaitOne without a timeout blocks until the mutex is free; it is taken after
                // Open, so an Open failure never leaves the mutex held.
                myDbMutex.WaitOne();
                try
                {
                    using (SQLiteCommand Sz = new SQLiteCommand("DELETE FROM " + sql + ";", conn))
                    {

                        Sz.ExecuteNonQuery();
                    }
                }
                finally
                {
                    // Released in finally so a failing DELETE still frees the mutex for the next
                    // waiter.
                    myDbMutex.ReleaseMutex();
                }
            }


            return true;
        }

        /// <summary>
        /// 用于清空软件中未知表名里面的内容
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool ClearTableData(string tableName)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    conn.Open();

                    // 检查表名是否为空
                    if (string.IsNullOrWhiteSpace(tableName))
                    {
                        // Only prints a message; execution continues, and the DELETE built next
                        // then has no table name, so its error ends up in the catch below.
                        Console.WriteLine("无效的表名！");
                    }

                    // 构建删除语句
                    string deleteSql = "DELETE FROM " + tableName;

                    using (SQLiteCommand command = new SQLiteCommand(deleteSql, conn))
                    {
                        // ExecuteNonQuery returns the number of rows the DELETE removed, e.g. 0
                        // for an already empty table.
                        int rowsAffected = command.ExecuteNonQuery();
                        Console.WriteLine($"表 {tableName} 已清空，共删除 {rowsAffected} 行。");
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception, stack trace included, goes to the console; nothing is
                // written to LogerHelper here.
                Console.WriteLine($"清空表 {tableName} 数据时出错：{ex}");
            }
            return true;
        }

        //***************************************************************************************
        //*   形    参：    sql:要执行的SQL语句  
        //*                  
        //*   函数功能：    执行数据库的写入操作
        //*   返    回：   
        //***************************************************************************************
        public static bool Setsqldata(string sql)
        {
            // The lock spans opening, executing and disposing, so two Setsqldata calls never
            // overlap inside this process.
            lock (_dbLock)
            {
                try
                {
                    using (var conn = new SQLiteConnection(SQLiteHelper.connStr))
                    {
                        conn.Open();

                        using (var cmd = new SQLiteCommand(sql, conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }

                    return true;
                }
                catch (System.Exception ex)
                {

                    // The SQL text is included so a failed queued statement can be identified from
                    // the console output.
                    Console.WriteLine($"[Setsqldata 异常] {ex.Message} | SQL: {sql}");
                    LogerHelper.Error("Setsqldata 执行SQL失败: " + sql, ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Executes one statement and logs any exception. The catch falls through to the same
        /// return true, so callers, sqlwork included, cannot tell success from failure by the
        /// result.
        /// </summary>
        public static bool InSertSql(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    conn.Open();
                    using (SQLiteCommand Sz = new SQLiteCommand(sql, conn))
                    {
                        Sz.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("插入数据库一行错误" + ex?.ToString(), null);
            }
            return true;
        }

        //***************************************************************************************
        //*   形    参：    sql:要执行的SQL语句  
        //*                  
        //*   函数功能：    如果没有数据就增加
        //*   返    回：    true:执行成功                
        //*                 false: 执行失败
        //***************************************************************************************
        public static bool IFInSertSql(string sql)
        {
            var updataids = sql.Split('#');
            string _updatasql1 = updataids[0].ToString();
            string _updatasql2 = updataids[1].ToString();
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand Sz = new SQLiteCommand(_updatasql1, conn))
                {

                    // Unboxing to long works for integer results such as COUNT(*); a NULL or empty
                    // result, or a non-integer value, throws and the catch returns false.
                    long type = (long)Sz.ExecuteScalar();
                    if (type == 0)
                    {
                        // Runs on the same open connection while the count command is still in
                        // scope; any nonzero count skips the insert and still returns true.
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql2, conn);
                        SQCommSz.ExecuteNonQuery();
                    }

                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("IFInSertSql" + ex?.ToString(), null);
                return false;
            }
        }
        /// <summary>
        /// Takes "checkQuery#insertSql#updateSql" and runs the insert when the check returns 0,
        /// otherwise the update. Unlike the older helpers, the split is inside the try, so
        /// malformed input becomes false and is logged instead of thrown.
        /// </summary>
        public static bool TryInsertOrUpdate(string sqlPack)
        {
            try
            {
                var parts = sqlPack.Split('#');
                // Parts after the third are ignored, e.g. "a#b#c#d" uses a, b and c.
                if (parts.Length < 3) return false;

                string checkSql = parts[0];
                string insertSql = parts[1];
                string updateSql = parts[2];

                using (var conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    conn.Open();
                    long count;
                    using (var checkCmd = new SQLiteCommand(checkSql, conn))
                    {
                        // The check must yield an integer; any other scalar type, or none, throws
                        // and ends in the catch.
                        count = (long)checkCmd.ExecuteScalar();
                    }

                    // 决定执行哪个 SQL
                    string finalSql = (count == 0) ? insertSql : updateSql;

                    using (var finalCmd = new SQLiteCommand(finalSql, conn))
                    {
                        finalCmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("TryInsertOrUpdate 执行失败：" + ex);
                LogerHelper.Error("TryInsertOrUpdate 执行失败：" + ex, null);
                return false;
            }
        }

        /// <summary>
        /// Maintains cumulative send and receive totals in DataNetTotal2 per Name and Date from
        /// "existsQuery#insertSql#updateSql". When a row already exists, it reads the new totals
        /// and the key back out of updateSql, compares them with the newest row still marked
        /// IsReset = 0, and treats any drop as a counter restart. On a restart the old rows are
        /// flagged and a new row is inserted; otherwise updateSql runs. The split happens outside
        /// the try, so fewer than three parts throws to the caller.
        /// </summary>
        public static bool IFInsertDataNetTotalSql(string sql)
        {
            var updataids = sql.Split('#');
            string checkExistsSql = updataids[0];
            string insertSql = updataids[1];
            string updateSql = updataids[2];
            try
            {


                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    conn.Open();

                    // 第一步：检查记录是否存在
                    using (SQLiteCommand checkCmd = new SQLiteCommand(checkExistsSql, conn))
                    {
                        // The exists query must return an integer, as in the other '#' helpers.
                        long count = (long)checkCmd.ExecuteScalar();
                        if (count == 0)
                        {
                            // 记录不存在，执行插入语句
                            using (SQLiteCommand insertCmd = new SQLiteCommand(insertSql, conn))
                            {
                                insertCmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {

                            // 记录存在，继续执行更新操作
                            // 解析更新语句
                            var setMatch = Regex.Match(updateSql, @"SET\s+SendDataTotal\s*=\s*(\d+),\s*ReceiveDataTotal\s*=\s*(\d+)", RegexOptions.IgnoreCase);
                            // Name and Date must be single-quoted in that order and joined by AND;
                            // each capture stops at its first quote character.
                            var whereMatch = Regex.Match(updateSql, @"WHERE\s+Name\s*=\s*'([^']*)'\s+AND\s+Date\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);

                            // An update string of another shape is logged and rejected with false
                            // before anything is written in this branch.
                            if (!setMatch.Success || !whereMatch.Success)
                            {
                                LogerHelper.Error("Failed to parse SQL3: " + updateSql, null);
                                return false;
                            }
                            // 提取当前要更新的值
                            long newSend = long.Parse(setMatch.Groups[1].Value);
                            long newReceive = long.Parse(setMatch.Groups[2].Value);
                            string name = whereMatch.Groups[1].Value;
                            string date = whereMatch.Groups[2].Value;

                            // 获取数据库中最新的一行
                            string selectSql = @"
                                                            SELECT SendDataTotal, ReceiveDataTotal 
                                                            FROM DataNetTotal2 
                                                            WHERE Name = '" + SqlText(name) + "' AND Date = '" + SqlText(date) + "' AND IsReset = 0\r\n                                                            ORDER BY IsReset DESC, ROWID DESC \r\n                                                            LIMIT 1";
                            using (SQLiteCommand selectCmd = new SQLiteCommand(selectSql, conn))
                            using (SQLiteDataReader reader = selectCmd.ExecuteReader())
                            {
                                // When no IsReset = 0 row exists for the key, neither the reset
                                // nor the update runs, and the method still returns true at its
                                // end.
                                if (reader.Read())
                                {
                                    long dbSend = reader.GetInt64(0);
                                    long dbReceive = reader.GetInt64(1);

                                    // 判断是否重置（任意一个小于数据库旧值）
                                    if (newSend < dbSend || newReceive < dbReceive)
                                    {
                                        // 设置旧行 IsReset = 1
                                        string updateResetSql = "UPDATE DataNetTotal2 SET IsReset = 1 WHERE Name = '" + SqlText(name) + "' AND Date = '" + SqlText(date) + "'";
                                        using (SQLiteCommand resetCmd = new SQLiteCommand(updateResetSql, conn))
                                        {
                                            resetCmd.ExecuteNonQuery();
                                        }

                                        // 插入新行
                                        using (SQLiteCommand insertNewCmd = new SQLiteCommand(insertSql, conn))
                                        {
                                            insertNewCmd.ExecuteNonQuery();
                                        }

                                        LogerHelper.Warn("检测到网卡数据重置，已插入新数据，并设置 IsReset=1");
                                        // Returns early with true; the warning in the log is the
                                        // only sign that the reset path ran.
                                        return true;
                                    }
                                    else
                                    {
                                        // Counters did not go down, so the caller's update
                                        // statement runs as given.
                                        using (SQLiteCommand updateCmd = new SQLiteCommand(updateSql, conn))
                                        {
                                            updateCmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Also reached when the record was inserted fresh or when no unreset row was
                // found.
                return true;
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"IFInsertDataNetTotalSql: {ex}", null);
                return false;
            }
        }

        //***************************************************************************************
        //*   形    参：    sql:要执行的SQL语句  
        //*                  
        //*   函数功能：    如果有数据就修改，否则增加
        //*   返    回：    true:执行成功                
        //*                 false: 执行失败
        //***************************************************************************************
        public static bool IFInSertUpdataNetData(string sql)
        {
            var updataids = sql.Split('#');
            string _updatasql1 = updataids[0].ToString();
            string _updatasql2 = updataids[1].ToString();
            string _updatasql3 = updataids[2].ToString();
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand Sz = new SQLiteCommand(_updatasql1, conn))
                {

                    // The count must come back as an integer for the unboxing cast to succeed.
                    long type = (long)Sz.ExecuteScalar();
                    if (type == 0)
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql2, conn);
                        SQCommSz.ExecuteNonQuery();
                    }
                    else
                    {
                        SQLiteCommand SQCommSzz = new SQLiteCommand(_updatasql3, conn);
                        SQCommSzz.ExecuteNonQuery();
                    }
                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("IFInSertUpdataNetData" + ex?.ToString(), null);
                return false;
            }
        }

        //***************************************************************************************
        //*   形    参：    sql:要执行的SQL语句 
        //*                  
        //*   函数功能：    根据查询结果0、1、2分别执行对应的语句
        //*   返    回：    true:执行成功                
        //*                 false: 执行失败
        //***************************************************************************************
        public static bool IFInSertOrUpdataNetData(string sql)
        {
            var updataids = sql.Split('#');
            string _updatasql1 = updataids[0].ToString();
            string _updatasql2 = updataids[1].ToString();

            string _updatasql3 = updataids[2].ToString();
            string _updatasql4 = updataids[3].ToString();
            try
            {

                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand Sz = new SQLiteCommand(_updatasql1, conn))
                {
                    long type = (long)Sz.ExecuteScalar();

                    // The three ifs are exclusive because type holds one value, so at most one
                    // statement runs.
                    if (type == 0)
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql2, conn);
                        SQCommSz.ExecuteNonQuery();
                    }
                    if (type == 1)
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql3, conn);

                        SQCommSz.ExecuteNonQuery();
                    }
                    if (type == 2)
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql4, conn);
                        SQCommSz.ExecuteNonQuery();
                    }
                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("IFInSertOrUpdataNetData" + ex?.ToString(), null);
                return false;
            }
        }

        //***************************************************************************************
        //*   形    参：    无 
        //*                  
        //*   函数功能：    用于监控是否有文件需要从文件服务器上传或者下载
        //*   返    回：   
        //***************************************************************************************
        public static bool CheckTransferFiles()
        {

            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                // commandType and planStatus are compared as text values.
                String sql = "SELECT id,planStatus,commandType,enforce,loopType,loopCron,taskTime,orgId,msgContent,msgPlayModel,msgPlayTimes,fileIds FROM EquipmentCommandPlanList where commandType='9'and planStatus='1';";
                conn.Open();

                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader dr = SZ.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            CommandPlanListModel module = new CommandPlanListModel();
                            // Each GetString throws on a NULL column, so one plan with a NULL
                            // field stops the loop and sends the method to the catch.
                            module.id = dr.GetString(0);
                            module.planStatus = dr.GetString(1);
                            module.commandType = dr.GetString(2);
                            module.enforce = dr.GetString(3);
                            module.loopType = dr.GetString(4);
                            module.loopCron = dr.GetString(5);
                            module.taskTime = dr.GetString(6);
                            module.orgId = dr.GetString(7);
                            module.msgContent = dr.GetString(8);
                            module.msgPlayModel = dr.GetString(9);
                            module.msgPlayTimes = dr.GetString(10);
                            module.fileIds = dr.GetString(11);
                            // Example: fileIds "12,13" and id "p1" give the key "12,13,p1".
                            string sZ = dr.GetString(11) + "," + dr.GetString(0);
                            // The query already limits planStatus to '1', so in practice the
                            // Contains test decides. The key is added to myQueueLink4List, which
                            // tracks queued keys, and to myQueueLink4ListAll, which keeps them for
                            // the duplicate check.
                            if (!MyQueueLink4.myQueueLink4ListAll.Contains(sZ) && module.planStatus =="1")
                            {
                                MyQueueLink4.myQueueLink4List.Add(sZ);
                                MyQueueLink4.myQueueLink4ListAll.Add(sZ);
                                MyQueueLink4 myQueueLink4 = new MyQueueLink4();
                                myQueueLink4.FileUpDownID = dr.GetString(11) + "," + dr.GetString(0);
                                // fileSizeStart 0 starts the transfer from the beginning;
                                // Getdownfileisexist sets a nonzero start when a partial file is
                                // already on disk.
                                myQueueLink4.fileSizeStart = 0;
                                myQueueLink4.SoftorFile = false;
                                GlobalQueue4.Enqueue(myQueueLink4);
                            }
                        }
                    }
                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("获取是否有文件未传输" + ex?.ToString(), null);
                return false;
            }

        }

        //***************************************************************************************
        //*   形    参：    无 
        //*                  
        //*   函数功能：    用于监控是否有软件需要退场
        //*   返    回：   
        //***************************************************************************************
        public static bool CheckCountDownIsOk()
        {

            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                String sql = "SELECT id,planStatus,commandType,enforce,loopType,loopCron,taskTime,orgId,msgContent,msgPlayModel,msgPlayTimes,fileIds FROM EquipmentCommandPlanList where commandType='7'and planStatus='1';";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader reader = SZ.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CommandPlanListModel module = new CommandPlanListModel();
                            module.id = reader.GetString(0);
                            module.planStatus = reader.GetString(1);
                            module.commandType = reader.GetString(2);
                            module.enforce = reader.GetString(3);
                            module.loopType = reader.GetString(4);
                            module.loopCron = reader.GetString(5);
                            module.taskTime = reader.GetString(6);
                            module.orgId = reader.GetString(7);
                            module.msgContent = reader.GetString(8);
                            module.msgPlayModel = reader.GetString(9);
                            module.msgPlayTimes = reader.GetString(10);
                            module.fileIds = reader.GetString(11);

                            // The queue test runs first, so isCountDate is evaluated only for
                            // plans not already waiting.
                            if (!GlobalQueue3.queue.Any(x => x.data == reader.GetString(0)) && CountDown.isCountDate(module.taskTime))
                            {
                                MyQueueLink3 myQueueLink3 = new MyQueueLink3();
                                myQueueLink3.data = reader.GetString(0);
                                myQueueLink3.webnumber = "ToReturnCountDown";
                                GlobalQueue3.Enqueue(myQueueLink3);
                            };
                        }
                    }

                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("获取是否有软件未安装" + ex?.ToString(), null);
                return false;
            }

        }
		
		//***************************************************************************************
        //*   形    参：    sql:要执行的SQL语句 
        //*                  
        //*   函数功能：    用于监控是否有异常数据设备
        //*   返    回：   
        //***************************************************************************************
        public static bool IFInSertUpdateIsEquipmentAbnormal(string sql)
        {
            var updataids = sql.Split('#');
            string _updatasql2 = updataids[0].ToString();
            string _updatasql3 = updataids[1].ToString();
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand Sz = new SQLiteCommand(_updatasql2, conn))
                {

                    long type = (long)Sz.ExecuteScalar();
                    if (type == 0)
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql3, conn);
                        SQCommSz.ExecuteNonQuery();
                    }
                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("IFInSertUpdateIsEquipmentAbnormal" + ex?.ToString(), null);
                return false;
            }
        }

        //***************************************************************************************
        //*   形    参：    sql:要执行的SQL语句 
        //*                  
        //*   函数功能：    如果没有数据就插入一行，否则修改
        //*   返    回：    true:执行成功                
        //*                 false: 执行失败
        //***************************************************************************************
        public static bool IFInSertOrUpdataEquipmentCard(string sql)
        {
            var updataids = sql.Split('#');
            string _updatasql1 = updataids[0].ToString();
            string _updatasql2 = updataids[1].ToString();

            string _updatasql3 = updataids[2].ToString();
            try
            {

                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand Sz = new SQLiteCommand(_updatasql1, conn))
                {
                    long type = (long)Sz.ExecuteScalar();

                    if (type == 0)
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql2, conn);
                        SQCommSz.ExecuteNonQuery();
                    }
                    else
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql3, conn);
                        SQCommSz.ExecuteNonQuery();
                    }
                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("IFInSertOrUpdataNetData" + ex?.ToString(), null);
                return false;
            }
        }


        //***************************************************************************************
        //*   形    参：    sql:要执行的SQL语句 
        //*                  
        //*   函数功能：    如果没有数据就插入一行，否则修改
        //*   返    回：    true:执行成功                
        //*                 false: 执行失败
        //***************************************************************************************
        public static bool IFInSertOrUpdataEquipmentCardSchoolName(string sql)
        {
            var updataids = sql.Split('#');
            string _updatasql1 = updataids[0].ToString();
            string _updatasql2 = updataids[1].ToString();
            string _updatasql3 = updataids[2].ToString();
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand Sz = new SQLiteCommand(_updatasql1, conn))
                using (SQLiteDataReader reader = Sz.ExecuteReader())
                {
                    // The insert or update runs on the same connection while this reader is still
                    // open.
                    if (!reader.HasRows)
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql2, conn);
                        SQCommSz.ExecuteNonQuery();
                    }
                    else
                    {
                        SQLiteCommand SQCommSz = new SQLiteCommand(_updatasql3, conn);
                        SQCommSz.ExecuteNonQuery();
                    }
                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("修改或者插入学校名称错误" + ex?.ToString(), null);
                return false;
            }
        }

        //***************************************************************************************
        //*   形    参：    无 
        //*                  
        //*   函数功能：    从原始数据中获取数据库网址统计情况
        //*   返    回：   
        //***************************************************************************************
        public static bool GetEdgeWebsiteVisitLog()
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                // limit 0,1 means offset 0, one row: the inner select yields a single date, and
                // the outer query then keeps at most 10 rows for it, busiest first.
                string sql = "SELECT date,visitUrl,times FROM WebsiteVisitLog where isUpdata ='NO' and date IN (SELECT date FROM WebsiteVisitLog where isUpdata ='NO' limit 0,1) ORDER BY times DESC LIMIT 10;";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                    {
                        while (SQLdr.Read())
                        {
                            // date is stored as an integer; every row overwrites both date fields
                            // with the same value, so they end up holding the chosen date.
                            WebsiteCount.dateTimestamplast = SQLdr.GetInt64(0);
                            WebsiteCount.datelast = SQLdr.GetInt64(0).ToString();
                            WebsiteCount.edgesql.Add(new WebsiteItem { Name = SQLdr.GetString(1), Count = SQLdr.GetInt32(2) });
                        }
                    }

                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("GetEdgeWebsiteVisitLog获取不到数据" + ex?.ToString(), null);
                return false;
            }
        }
        //***************************************************************************************
        //*   形    参：    data:附加在屏蔽条目后的内容 
        //*                  
        //*   函数功能：    监控数据库是否有IP或者URL的网站需要封
        //*                 
        //***************************************************************************************
        public static bool GetNetUrllist(string data)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT websiteName,websiteUrl,controlType FROM NetUrllist";
                // The lists are cleared before the query runs, so a failure after this point
                // leaves them empty rather than holding the previous contents.
                UrlManage.newlists.Clear();
                UrlManage.blackweblists.Clear();
                UrlManage.whiteweblists.Clear();
                string webname = "";
                string weburl = "";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    if (SQLdr.HasRows)
                    {
                        while (SQLdr.Read())
                        {
                            CommandPlanListModel module = new CommandPlanListModel();
                            webname = SQLdr.GetString(0);
                            weburl = SQLdr.GetString(1);
                            if (SQLdr.GetString(2) == "0")
                            {
                                UrlManage.newlists.Add("127.0.0.1 " + weburl + "#" + data + webname);
                                UrlManage.blackweblists.Add(weburl);
                            }
                            if (SQLdr.GetString(2) == "1")
                            {
                                UrlManage.whiteweblists.Add(weburl);
                            }
                        }
                        UrlManage.isReadData = true;
                    }
                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("GetNetUrllist获取不到数据" + ex?.ToString(), null);
                return false;
            }
        }
        //***************************************************************************************
        //*   形    参：       
        //*                  
        //*   函数功能：    获取数据库，计划列表
        //*   返    回：   
        //***************************************************************************************
        public static bool GetCommandPlanList()
        {
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT id,planStatus,commandType,enforce,loopType,loopCron,taskTime,orgId,msgContent,msgPlayModel,msgPlayTimes,fileIds FROM EquipmentCommandPlanList where planStatus='1' and serverorui='UI'", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Only column 5 (loopCron) is checked for '|'; the other columns are
                            // copied unchanged into every model.
                            if (reader.GetString(5).Contains('|'))
                            {
                                string tempraw = reader.GetString(5);

                                // Example: "0 8 * * *|0 18 * * *" yields two models. An empty
                                // piece, from "a||b" or a trailing '|', yields a model with an
                                // empty loopCron.
                                string[] temp = tempraw.Split('|');

                                foreach (var item in temp)
                                {
                                    CommandPlanListModel item1 = new CommandPlanListModel();
                                    item1.id = reader.GetString(0);
                                    item1.planStatus = reader.GetString(1);
                                    item1.commandType = reader.GetString(2);
                                    item1.enforce = reader.GetString(3);
                                    item1.loopType = reader.GetString(4);
                                    item1.loopCron = item;
                                    item1.taskTime = reader.GetString(6);
                                    item1.orgId = reader.GetString(7);
                                    item1.msgContent = reader.GetString(8);
                                    item1.msgPlayModel = reader.GetString(9);
                                    item1.msgPlayTimes = reader.GetString(10);
                                    item1.fileIds = reader.GetString(11);
                                    CheckCron.commandPlanListModels.Add(item1);
                                    Console.WriteLine(item);
                                }
                            }
                            else
                            {
                                CommandPlanListModel item1 = new CommandPlanListModel();
                                item1.id = reader.GetString(0);
                                item1.planStatus = reader.GetString(1);
                                item1.commandType = reader.GetString(2);
                                item1.enforce = reader.GetString(3);
                                item1.loopType = reader.GetString(4);
                                item1.loopCron = reader.GetString(5);
                                item1.taskTime = reader.GetString(6);
                                item1.orgId = reader.GetString(7);
                                item1.msgContent = reader.GetString(8);
                                item1.msgPlayModel = reader.GetString(9);
                                item1.msgPlayTimes = reader.GetString(10);
                                item1.fileIds = reader.GetString(11);
                                CheckCron.commandPlanListModels.Add(item1);
                                Console.WriteLine(reader.GetString(5));
                            }
                        }
                    }
                }
            }

            return true;
        }

        //***************************************************************************************
        //*   形    参：    
        //*                  
        //*   函数功能：    读数据库网速，发送服务器
        //*   返    回：   
        //***************************************************************************************
        public static bool GetNetSpeed()
        {
            object thisLock = new object();
            lock (thisLock)
            {
                // Clearing first means the list holds only this call's days, which the second loop
                // depends on.
                Speedtest.netSpeedModels.Clear();
                // 清除历史数据

                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    conn.Open();

                    // Today's rows are excluded by a substring test on GlobalStatics.todayDate, so
                    // the current day keeps collecting samples.
                    using (var readCmd = new SQLiteCommand(
                        "SELECT timenow,UpSpeed,DownSpeed FROM NetSpeedtest where isUpdate= 'NO' and timenow NOT LIKE '%" + GlobalStatics.todayDate + "%'", conn))
                    using (var reader = readCmd.ExecuteReader())
                    {
                        // Rows are merged with the previous entry only when they arrive one after
                        // another with the same timenow; the query has no ORDER BY, so separated
                        // rows for one day produce separate entries.
                        if (reader.HasRows)
                        {
                            int index = 1;
                            int cc = 0;
                            while (reader.Read())
                            {
                                if (Speedtest.netSpeedModels.Count == 0)
                                {
                                    Speedtest.netSpeedModels.Add(new NetSpeedModel
                                    {
                                        timenow = reader.GetString(0),
                                        UpSpeed = reader.GetInt32(1),
                                        DownSpeed = reader.GetInt32(2)
                                    });
                                }
                                else
                                {
                                    // Running mean: index counts the samples already averaged.
                                    // Example up speeds 100, 200, 300: (100*1+200)/2 = 150, then
                                    // (150*2+300)/3 = 200.
                                    if (reader.GetString(0) == Speedtest.netSpeedModels[cc].timenow)
                                    {
                                        Speedtest.netSpeedModels[cc].UpSpeed = (Speedtest.netSpeedModels[cc].UpSpeed * index + reader.GetInt32(1)) / (index + 1);
                                        Speedtest.netSpeedModels[cc].DownSpeed = (Speedtest.netSpeedModels[cc].DownSpeed * index + reader.GetInt32(2)) / (index + 1);
                                        index++;
                                    }
                                    else
                                    {
                                        // A new timenow moves cc to a new entry and resets index
                                        // to 1, because that entry so far holds exactly one
                                        // sample.
                                        cc++;
                                        index = 1;
                                        Speedtest.netSpeedModels.Add(new NetSpeedModel());
                                        Speedtest.netSpeedModels[cc].timenow = reader.GetString(0);
                                        Speedtest.netSpeedModels[cc].UpSpeed = reader.GetInt32(1);
                                        Speedtest.netSpeedModels[cc].DownSpeed = reader.GetInt32(2);
                                    }
                                }
                            }
                        }
                    }

                    // 将非今日数据标记为已处理
                    using (var updateCmd = new SQLiteCommand(
                        "Update NetSpeedtest SET isUpdate='YES' where timenow NOT LIKE '%" + GlobalStatics.todayDate + "%'", conn))
                    {
                        updateCmd.ExecuteNonQuery();
                    }
                }


                // Each day gets its own connection and three steps: sum the counters, scale them,
                // write them back.
                foreach (var item in Speedtest.netSpeedModels)
                {
                    string timenow = item.timenow;
                    // timenow must be exactly yyyy-MM-dd; any other form makes ParseExact throw,
                    // and the exception leaves this method.
                    long timestamp = (long)(DateTime.ParseExact(timenow, "yyyy-MM-dd", CultureInfo.InvariantCulture).Date - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

                    item.dataInTotal = decimal.Zero;
                    item.dataOutTotal = decimal.Zero;
                    using (SQLiteConnection conn1 = new SQLiteConnection(SQLiteHelper.connStr))
                    {
                        conn1.Open();
                        using (var selectSendCmd = new SQLiteCommand(
                            $@"
                            SELECT SendDataTotal, ReceiveDataTotal 
                            FROM DataNetTotal2 
                            WHERE Date = '{SqlText(timenow)}'", conn1))
                        using (var SendReader = selectSendCmd.ExecuteReader())
                        {
                            // Sums all DataNetTotal2 rows for the day, including rows flagged
                            // IsReset, so the totals before and after a counter restart are added
                            // together.
                            if (SendReader.HasRows)
                            {
                                while (SendReader.Read())
                                {
                                    item.dataOutTotal += SendReader.GetInt64(0);
                                    item.dataInTotal += SendReader.GetInt64(1);
                                }
                            }
                        }

                        // 转换为 GB 并保留两位小数
                        item.dataOutTotal = Math.Round(item.dataOutTotal / 1073741824m, 2);
                        item.dataInTotal = Math.Round(item.dataInTotal / 1073741824m, 2);

                        // 保留速度数据为两位数
                        item.UpSpeed = Math.Round(item.UpSpeed / 1000, 2);
                        item.DownSpeed = Math.Round(item.DownSpeed / 1000, 2);

                        // 执行数据库更新
                        using (var udtSql = new SQLiteCommand(
                            $@"
                            UPDATE CellularDataEquipment 
                            SET dataExtranetTotal = {item.dataOutTotal + item.dataInTotal}, 
                                dataInTotal = {item.dataInTotal}, 
                                dataOutTotal = {item.dataOutTotal}, 
                                ascendingVelocity = {item.UpSpeed}, 
                                descendingSpeed = {item.DownSpeed} 
                            WHERE dateStr = '{SqlText(timenow)}'", conn1))
                        {
                            udtSql.ExecuteNonQuery();
                        }
                    }
                }
            }
            
            return true;
        }

        //***************************************************************************************
        //*   形    参：    无 
        //*                  
        //*   函数功能：    监控数据库是否有今日网速数据
        //*   返    回：   
        //***************************************************************************************
        public static bool getSqlSpeedDataToday()
        {
            Console.WriteLine("getSqlSpeedDataToday");
            try
            {
                string todayTime = DateTime.Now.ToString("yyyy-MM-dd");
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT timenow,UpSpeed,DownSpeed FROM NetSpeedtest where isUpdate= 'NO' and timenow='" + todayTime + "'";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    if (SQLdr.Read() == false)
                    {
                        Speedtest.isTimeGetNetSpeed = false;
                    }
                    else
                    {
                        Speedtest.isCheckNetSpeed = true;
                        Speedtest.isGetdataNetSpeed = true;
                    }
                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("getSqlSpeedDataToday获取不到数据" + ex?.ToString(), null);
                return false;
            }
        }

        //***************************************************************************************
        //*   形    参：    无 
        //*                  
        //*   函数功能：    从数据库中获取未完成的下发指令
        //*                 在途指令
        //***************************************************************************************
        public static bool GetCommandsnow()
        {
            MyQueueLink1 mydata = new MyQueueLink1();
            try
            {

                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT id,code,msg,sendId,receiveId FROM DownCommands where isFinish ='NO'and serverorui='SERVER';";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                    {

                        while (SQLdr.Read())
                        {
                            mydata = new MyQueueLink1();
                            // id is read as a 32-bit integer, while the other fields are read as
                            // text.
                            mydata.id = SQLdr.GetInt32(0);
                            mydata.Code = SQLdr.GetString(1);
                            mydata.msg = SQLdr.GetString(2);

                            mydata.sendId = SQLdr.GetString(3);
                            mydata.receiveId = SQLdr.GetString(4);
                            if (!GlobalStatics.DownCommandsQueueList.Contains(mydata.id))
                            {
                                GlobalStatics.DownCommandsQueueList.Add(mydata.id);
                                GlobalQueue1.Enqueue(mydata);

                            }
                        }
                    }

                }
                conn.Close();
                return true;
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("获取最早未处理的下发指令" + ex?.ToString(), null);
                return false;
            }
        }

        //***************************************************************************************
        //*   形    参：       
        //*                  
        //*   函数功能：    读文件是否存在
        //*   返    回：   
        //***************************************************************************************
        public static bool Getdownfileisexist(string data)
        {

            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT isexist,filename,isDownFinsh FROM Filedownload where downid='" + SqlText(data) + "'";

                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    if (SQLdr.Read())
                    {

                        // A NULL isexist or filename makes GetString throw, which the catch turns
                        // into false.
                        GlobalStatics.isexist = SQLdr.GetString(0);
                        GlobalStatics.filename = SQLdr.GetString(1);
                        if (!ComputerWorks.Findfile(GlobalStatics.filename))
                        {
                            // File missing on disk: the download restarts from byte 0 and the row
                            // is reset to isexist 'NO', isDownFinsh 'NO'. Both steps are skipped
                            // when the id was queued before.
                            if (!MyQueueLink4.myQueueLink4ListAll.Contains(data))
                            {
                                MyQueueLink4.myQueueLink4List.Add(data);
                                MyQueueLink4.myQueueLink4ListAll.Add(data);
                                MyQueueLink4 myQueueLink4 = new MyQueueLink4();
                                myQueueLink4.FileUpDownID = data;
                                myQueueLink4.fileSizeStart = 0;
                                myQueueLink4.SoftorFile = false;
                                GlobalQueue4.Enqueue(myQueueLink4);
                                GlobalStatics.isexist = "NO";
                                sql = "update Filedownload set isexist='NO',isDownFinsh='NO' where downid='" + SqlText(data) + "';";
                                MyQueueLink2 myQueueLink2 = new MyQueueLink2();
                                myQueueLink2.sql = sql;
                                myQueueLink2.sqljobnumber = "Setsqldata";
                                GlobalQueue2.Enqueue(myQueueLink2);
                            }
                            conn.Close();
                            // Returns false even when the download was already queued earlier, so
                            // callers keep treating the file as not ready.
                            return false;
                        }
                        else
                        {
                            // Any non-NULL isDownFinsh other than exactly "NO" counts as finished
                            // here, and isexist 'YES' is queued on every call that reaches this
                            // branch.
                            if (SQLdr.GetString(2) != "NO")
                            {
                                GlobalStatics.isexist = "YES";
                                sql = "update Filedownload set isexist='YES' where downid='" + SqlText(data) + "';";
                                MyQueueLink2 myQueueLink2 = new MyQueueLink2();
                                myQueueLink2.sql = sql;
                                myQueueLink2.sqljobnumber = "Setsqldata";
                                GlobalQueue2.Enqueue(myQueueLink2);
                                conn.Close();
                                return true;
                            }
                            else
                            {
                                // File present but unfinished: the transfer resumes from the
                                // current file size instead of 0, and no database write is queued.
                                if (!MyQueueLink4.myQueueLink4ListAll.Contains(data))
                                {
                                    var FileSize = ComputerWorks.FindfileSize(GlobalStatics.filename);
                                    MyQueueLink4.myQueueLink4List.Add(data);
                                    MyQueueLink4.myQueueLink4ListAll.Add(data);
                                    MyQueueLink4 myQueueLink4 = new MyQueueLink4();
                                    myQueueLink4.FileUpDownID = data;
                                    myQueueLink4.fileSizeStart = FileSize;
                                    myQueueLink4.SoftorFile = false;
                                    GlobalQueue4.Enqueue(myQueueLink4);
                                }
                                conn.Close();
                                return false;
                            }
                        }
                    }
                    else
                    {

                        // No row for this id: start a full download and queue an INSERT of a row
                        // holding only downid. The id is added to both tracking lists before the
                        // jobs are enqueued.
                        if (!MyQueueLink4.myQueueLink4ListAll.Contains(data))
                        {
                            MyQueueLink4.myQueueLink4List.Add(data);
                            MyQueueLink4.myQueueLink4ListAll.Add(data);
                            MyQueueLink4 myQueueLink4 = new MyQueueLink4();
                            myQueueLink4.FileUpDownID = data;
                            myQueueLink4.fileSizeStart = 0;
                            myQueueLink4.SoftorFile = false;
                            GlobalQueue4.Enqueue(myQueueLink4);
                            sql = "INSERT INTO Filedownload (downid) VALUES ('" + SqlText(data) + "')";
                            MyQueueLink2 myQueueLink2 = new MyQueueLink2();
                            myQueueLink2.sql = sql;
                            myQueueLink2.sqljobnumber = "Setsqldata";
                            GlobalQueue2.Enqueue(myQueueLink2);
                        }
                        conn.Close();
                        return false;

                    }
                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("读文件是否存在" + ex?.ToString(), null);
                return false;

            }

        }

        //***************************************************************************************
        //*   形    参：    downid  需要读取的ID
        //*   函数功能：    根据所给文件下载ID获取文件名称
        //*   返    回：   
        //***************************************************************************************
        public static string GetNameByDownId(string downid)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT filename FROM Filedownload where downid='" + SqlText(downid) + "'";
                conn.Open();
                // Wrapping conn in using after Open disposes it on every exit, including the early
                // return inside.
                using (conn)
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    if (SQLdr.Read())
                    {
                        Console.WriteLine("获取文件名称" + SQLdr.GetString(0));
                        return SQLdr.GetString(0);
                    }
                    else
                        return "";

                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("根据文件id获取文件名称错误：" + ex?.ToString(), null);
                return "";

            }
        }

        /// <summary>
        /// 读文件id是否存在filedownload表中
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static bool isfileExist(string fileId, out string fileName, out string isDownFinsh)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT isexist,filename,isDownFinsh FROM Filedownload where downid='" + SqlText(fileId) + "'";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    if (SQLdr.Read())
                    {
                        fileName = SQLdr.GetString(1);
                        isDownFinsh = SQLdr.GetString(2);
                        conn.Close();
                        return true;
                    }
                    else
                    {
                        conn.Close();
                        fileName = null; isDownFinsh = null;
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("读文件id是否存在filedownload表" + ex?.ToString(), null);
                fileName = null;isDownFinsh = null;
                return false;
            }
        }

        /// <summary>
        /// 读文件id都否存在filedownload表中并且都完成了下载
        /// </summary>
        /// <param name="fileIds"></param>
        /// <returns></returns>
        public static bool isfilesFinish(string[] fileIds)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);

                // Each id is quoted through SqlText, and only finished rows are fetched, so
                // unfinished and unknown ids both simply do not appear in the result.
                string sql = "SELECT downid, isDownFinsh FROM Filedownload WHERE downid IN ("
                             + string.Join(",", fileIds.Select(id => "'" + SqlText(id) + "'"))
                             + ") AND isDownFinsh = 'YES'";

                conn.Open();

                using (conn)
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    HashSet<string> foundIds = new HashSet<string>();
                    HashSet<string> unfinishedIds = new HashSet<string>(fileIds);

                    while (SQLdr.Read())
                    {
                        string id = SQLdr["downid"].ToString();
                        string isDownFinsh = SQLdr["isDownFinsh"].ToString();

                        foundIds.Add(id);

                        if (isDownFinsh.Equals("YES", StringComparison.OrdinalIgnoreCase))
                        {
                            unfinishedIds.Remove(id);
                        }
                    }

                    // The query returns only 'YES' rows, so the found set and the removals cover
                    // the same ids; both checks fail together when any id is unfinished or
                    // unknown.
                    bool allFound = foundIds.IsSupersetOf(fileIds);
                    bool allFinished = (unfinishedIds.Count == 0);

                    return allFound && allFinished;
                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("读文件id都存在filedownload表并且都下载完毕了" + ex?.ToString(), null);
                return false;
            }
        }
        /// <summary>
        /// 获取软件流量记录
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool GetSoftUseFlow(string sql)
        {
            try
            {
                string todayTime = DateTime.Now.ToString("yyyy-MM-dd");
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = cmd.ExecuteReader())
                {
                    while (SQLdr.Read())
                    {
                        programUseFlow programUseFlow = new programUseFlow();
                        programUseFlow.id = SQLdr.GetInt32(0);
                        programUseFlow.programName = SQLdr.GetString(1);
                        programUseFlow.dataExtranetTotal = SQLdr.GetDecimal(2);
                        programUseFlow.dataInTotal = SQLdr.GetDecimal(3);
                        programUseFlow.dataOutTotal = SQLdr.GetDecimal(4);
                        programUseFlow.dataExtranetTotalFinal = SQLdr.GetDecimal(5);
                        programUseFlow.dataInTotalFinal = SQLdr.GetDecimal(6);
                        programUseFlow.dataOutTotalFinal = SQLdr.GetDecimal(7);
                        programUseFlow.types = SQLdr.GetString(8);
                        programUseFlow.date = todayTime;
                        programUse.programUseFlows.Add(programUseFlow);
                    }
                }

                conn.Close();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a scalar query and returns its integer value, or -1 when it fails, so -1 separates
        /// an error from a real count of 0. A NULL or non-integer result also counts as a failure.
        /// </summary>
        public static long SelectEquipmentErrorLogCount(string sql)
        {

            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    long type = (long)cmd.ExecuteScalar();
                    conn.Close();
                    return type;
                }

            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("SelectEquipmentErrorLogCount" + ex?.ToString(), null);
                return -1;
            }
        }
        /// <summary>
        /// Same contract as SelectEquipmentErrorLogCount: the integer result, or -1 on failure,
        /// logged under the same SelectEquipmentErrorLogCount tag.
        /// </summary>
        public static long SelectDataTableNOCount(string sql)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    long type = (long)cmd.ExecuteScalar();
                    conn.Close();
                    return type;
                }

            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("SelectEquipmentErrorLogCount" + ex?.ToString(), null);
                return -1;
            }
        }

        /// <summary>
        /// 设备启动前检查任务需要下载的文件是否下载完毕，启动软件和安装软件不需要下载，
        /// 需要下载的准备好了就需要更改 isReady=yes ，serverorui = UI
        /// </summary>
        /// <returns></returns>
        public static bool CheckStartupEquipPlanFileDownStatus()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    conn.Open();

                    // 查询待处理任务
                    string sql = "SELECT idPrimary, planId, commandType, needDownFileIds " +
                                 "FROM StartupEquipCommandPlanList " +
                                 "WHERE isReady = 'NO' AND serverOrUi = 'SERVER'";

                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.HasRows)
                        {
                            // Returns before any update; this is the only place this method sets
                            // IsStopStartupTask.
                            GlobalStatics.IsStopStartupTask = true;
                            return true;
                        }
                        
                        List<int> readyIds = new List<int>();

                        while (reader.Read())
                        {
                            int idPrimary = reader.GetInt32(0);
                            // A NULL commandType is treated as 0 and therefore goes through the
                            // file check.
                            int commandType = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
                            string fileIds = reader.IsDBNull(3) ? null : reader.GetString(3);
                            if (commandType == 21)
                            {
                                readyIds.Add(idPrimary);
                            }
                            else
                            {
                                // A plan other than 21 with no file ids is skipped and stays
                                // isReady 'NO', so it is looked at again on every call.
                                if (string.IsNullOrWhiteSpace(fileIds))
                                {
                                    continue;
                                }

                                // Ids are split on ',' without trimming, so "5, 7" passes " 7"
                                // with its leading space, and "5,,7" passes an empty id.
                                string[] fileIdArray = fileIds.Split(',');

                                bool allReady = true;
                                // The loop stops at the first file that is not ready, so files
                                // listed after it are not checked or queued on this call. Example
                                // "5,7" with 5 not ready: 7 waits for a later call.
                                foreach (string fileId in fileIdArray)
                                {
                                    if (!SqlJobs.Getdownfileisexist(fileId))
                                    {
                                        
                                        allReady = false;
                                        break;
                                    }
                                }
                                if (allReady)
                                {
                                    readyIds.Add(idPrimary);
                                }
                            
                            }
                        }

                        // 批量更新准备完成的任务
                        foreach (int id in readyIds)
                        {
                            string updateSql = "UPDATE StartupEquipCommandPlanList SET isReady = 'YES', serverOrUi = 'UI' WHERE idPrimary = @idPrimary";
                            using (SQLiteCommand updateCmd = new SQLiteCommand(updateSql, conn))
                            {
                                updateCmd.Parameters.AddWithValue("@idPrimary", id);
                                updateCmd.ExecuteNonQuery();
                            }
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("CheckStartupEquipPlanFileDownStatus 错误：" + ex?.ToString(), null);
                return false;
            }
        }
        /// <summary>
        /// True when RecycleTypes has a row with Recycleid 1 and isUp 'NO'; false when no such row
        /// exists or the query fails.
        /// </summary>
        public static bool isNeedPostDiskSize()
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT * FROM RecycleTypes where Recycleid=1 and isUp='NO'";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    if (SQLdr.Read())
                    {
                        conn.Close();
                        return true;
                    }
                    else
                    {
                        conn.Close();
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("垃圾类型大小" + ex?.ToString(), null);
                return false;
            }
        }
        /// <summary>
        /// Returns columns 1 through 9 of the first pending RecycleTypes row as strings, skipping
        /// column 0; SELECT * means their meaning follows the table's column order. A NULL column
        /// becomes "". Returns null when no pending row exists or the query fails.
        /// </summary>
        public static List<string> NeedPostDiskSize(bool PostSize)
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT * FROM RecycleTypes where Recycleid=1 and isUp='NO'";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    if (SQLdr.Read())
                    {
                        List<string> posters = new List<string>();
                        posters.Add(SQLdr.GetValue(1).ToString());
                        posters.Add(SQLdr.GetValue(2).ToString());
                        posters.Add(SQLdr.GetValue(3).ToString());
                        posters.Add(SQLdr.GetValue(4).ToString());
                        posters.Add(SQLdr.GetValue(5).ToString());
                        posters.Add(SQLdr.GetValue(6).ToString());
                        posters.Add(SQLdr.GetValue(7).ToString());
                        posters.Add(SQLdr.GetValue(8).ToString());
                        posters.Add(SQLdr.GetValue(9).ToString());
                        conn.Close();
                        return posters;
                    }
                    else
                    {
                        conn.Close();
                        return null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("垃圾类型大小" + ex?.ToString(), null);
                return null;
            }
        }
        /// <summary>
        /// 查询垃圾类型没有被发送
        /// </summary>
        /// <returns></returns>
        public static List<string> SendRecycleStatu()
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr);
                string sql = "SELECT * FROM RecycleLog where isSend='NO' and isUp='YES'";
                conn.Open();
                using (SQLiteCommand SZ = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader SQLdr = SZ.ExecuteReader())
                {
                    if (SQLdr.Read())
                    {
                        List<string> posters = new List<string>();
                        posters.Add(SQLdr.GetValue(1).ToString());
                        posters.Add(SQLdr.GetValue(3).ToString());
                        GlobalStatics.sendId = SQLdr.GetValue(4).ToString();
                        conn.Close();
                        return posters;
                    }
                    else
                    {
                        conn.Close();
                        return null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("垃圾类型大小" + ex?.ToString(), null);
                return null;
            }
        }
    }
}
