/*
 * Reads and writes rows in a local SQLite database for the UI side. It covers pending down
 * commands, downloaded file names, the ice-disk list and passwords, PC power card settings,
 * recycle sizes and logs, and the startup command plans. Each method either opens its own
 * connection from SQLiteHelper.connStr or goes through the SQLiteHelper helpers, so no connection
 * is shared between calls. Most methods catch their own exceptions, log them through LogerHelper
 * and return a fallback value instead of throwing. The one piece of shared state is the static
 * myQueueLink1, which GetCommandsnow fills for callers to read afterwards.
 */
using QuaveTro.Infrastructure.Models;
using WelriVan.Infrastructure.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    public class SQLUIJobs
    {
        /// <summary>
        /// Process-wide holder that GetCommandsnow overwrites field by field. Its values only
        /// describe a command after a true return; a false return leaves the previous command's
        /// values in place.
        /// </summary>
        public static MyQueueLink1 myQueueLink1 = new MyQueueLink1(); 

        /*获取最早未处理的指令*/
         public static Boolean GetCommandsnow()
        {
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    // Only the first row SQLite returns is read. The query has no ORDER BY, so
                    // which pending UI command that is depends on SQLite's row order.
                    string sql = "SELECT id,code,msg,sendId,receiveId FROM DownCommands where isFinish ='NO'and serverorui='UI'";
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // GetString throws on a NULL text column, and the catch turns that
                                // into false even though a row exists.
                                myQueueLink1.id = reader.GetInt32(0);
                                myQueueLink1.Code = reader.GetString(1);
                                myQueueLink1.msg = reader.GetString(2);
                                myQueueLink1.sendId = reader.GetString(3);
                                myQueueLink1.receiveId = reader.GetString(4);
                            }
                            else
                            {
                                connection.Close();
                                return false;
                            }
                        }
                    }
                    connection.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                //插入错误日志表
                LogerHelper.Error("获取最早未处理的下发指令" + ex, null);
                return false;
            }
        }
        /*根据资源ID 获取资源名称*/
        public static string Getmp3(string mp3id)
        {
            // "NO" is returned both when no row has that downid and on any error, so callers
            // cannot tell the two cases apart.
            string mp3name = "NO";
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    string sql = "SELECT filename FROM Filedownload where downid =@downid;";
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                    {
                        cmd.Parameters.AddWithValue("@downid", mp3id);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                mp3name = reader.GetString(0);
                            }
                        }
                    }
                    connection.Close();
                    return mp3name;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("文件下载错误" + ex, null);
                return "NO";
            }

        }


        /*查询冰点磁盘集合表*/

        public static string GetIceDiskName()
        {
            try
            {
                string diskNames = "";
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    // Only the first row of IceMsg is read, which is the same row that
                    // InsertIceDiskName updates through its rowid subquery.
                    string sql = "SELECT IceDiskList FROM IceMsg LIMIT 1 OFFSET 0;";
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // A stored value of exactly ";" is treated as no disks and gives
                                // "". Any other text is returned unchanged, and a missing row also
                                // gives "".
                                diskNames = reader.GetString(0) == ";" ? "" : reader.GetString(0);
                            }
                        }
                    }
                    connection.Close();

                    return diskNames;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("查询冰点磁盘集合数据表错误" + ex, null);
                return "";
            }
        }

        /*修改冰点磁盘表信息和IsUpIceMsg上报状态*/
        public static bool InsertIceDiskName(string newValue)
        {
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {

                    connection.Open();

                    // 修改对应列的值
                    string updateSql = "UPDATE IceMsg SET IceDiskList = @newValue,IsUpIceMsg=@isUpIceMsg WHERE rowid = (SELECT rowid FROM IceMsg LIMIT 1);";
                    // If IceMsg has no rows, the subquery matches nothing and no row is updated,
                    // yet the method still returns true.
                    using (SQLiteCommand updateCmd = new SQLiteCommand(updateSql, connection))
                    {
                        updateCmd.Parameters.AddWithValue("@newValue", newValue);
                        // Setting IsUpIceMsg to 0 marks the new disk list as not yet reported.
                        updateCmd.Parameters.AddWithValue("@isUpIceMsg", 0);
                        updateCmd.ExecuteNonQuery(); // 执行修改操作
                    }
                    LogerHelper.Error("修改数据库已经冰点磁盘名称和未上报状态为0 成功", null);

                    connection.Close();
                    return true; // 数据修改成功

                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("修改冰点磁盘集合数据表错误" + ex, null);
                return false;// 数据修改失败
            }
        }

        /*是否支持PC开关机卡*/
        public static string GetIsBindingPcCard()
        {
            string sql = "SELECT isBind FROM PCUptimeCard LIMIT 1 OFFSET 0;";
            // There is no try here, so an exception from SQLiteHelper.ExecuteScalar reaches the
            // caller.
            object isBind = SQLiteHelper.ExecuteScalar(sql);
            string isBindingPcCard = isBind?.ToString();
            // Only "False" or an empty value yields 不支持. A missing row makes the value null, which
            // matches neither check, so it yields 支持, as does any other value such as "True" or
            // "1".
            if (isBindingPcCard == "False" || isBindingPcCard == "")
            {
                return "不支持";
            }
            else
            {
                return "支持";
            }

        }

        /*获取学校*/
        public static string GetSchoolName()
        {
            string sql = "SELECT schoolName FROM PCUptimeCard LIMIT 1 OFFSET 0;";
            // There is no try here either, so database errors propagate to the caller.
            object schoolName = SQLiteHelper.ExecuteScalar(sql);
            string oSchoolName = schoolName?.ToString();
            // A value equal to the fixed placeholder literal, or an empty value, is reported as
            // "". A missing row gives null, which passes both checks and is returned as null.
            if (oSchoolName == "xx学校" || oSchoolName == "")
            {
                return "";
            }
            else
            {
                return oSchoolName;
            }
        }

        /*获取班级*/
        public static string GetClassName()
        {
            // Reads IsLive.equipmentName rather than the database. A null, empty or whitespace
            // name gives the fallback text.
            return string.IsNullOrWhiteSpace(IsLive.equipmentName) ? "班级未记录！" : IsLive.equipmentName;
        }

        /*查询垃圾类型表是否有数据*/
        public static Boolean GetRecycleAndInsert()
        {
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    // Only whether the Recycleid 1 row exists matters. insertRecycle updates that
                    // row and insertRecycleOne creates it, so false here means an insertRecycle
                    // call would change no rows.
                    string sql = "SELECT * FROM RecycleTypes where Recycleid=1";
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                connection.Close();
                                return true;
                            }
                            else
                            {
                                connection.Close();
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                //插入错误日志表
                LogerHelper.Error("获取清理类型表是否有数据" + ex, null);
                return false;
            }
        }

        /// <summary>
        /// 获取所有状态为“准备执行”且isFinish为“NO”的开机强制接收设备指令计划中的计划执行参数
        /// </summary>
        /// <returns></returns>
        public static List<StartupEquipPlanInfo> GetPendingReadyPlans()
        {
            var plans = new List<StartupEquipPlanInfo>();
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    connection.Open();
                    // 查询所有状态为“准备执行”且isFinish为“NO”的计划
                    string query = @"
                                        SELECT idPrimary, planId, planName, planStatus, commandType, loopCron, taskTime, msgContent
                                        FROM StartupEquipCommandPlanList
                                        WHERE isReady = 'YES' AND serverOrUi = 'UI' AND isFinish = 'NO'";
                    // The reader returns DBNull for NULL columns, and DBNull.ToString() gives "",
                    // so missing text fields arrive as "" rather than null. ProcessPlan's
                    // IsNullOrEmpty checks then treat them as absent.
                    using (var cmd = new SQLiteCommand(query, connection))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var plan = new StartupEquipPlanInfo
                            {
                                IdPrimary = Convert.ToInt32(reader["idPrimary"]),
                                PlanId = reader["planId"]?.ToString(),
                                PlanName = reader["planName"]?.ToString(),
                                PlanStatus = reader["planStatus"]?.ToString(),
                                CommandType = reader["commandType"]?.ToString(),
                                LoopCron = reader["loopCron"]?.ToString(),
                                TaskTime = reader["taskTime"]?.ToString(),
                                MsgContent = reader["msgContent"]?.ToString()
                            };
                            plans.Add(plan);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The list gathered so far is still returned. A failure partway through yields a
                // partial list, and a failure before the first row yields an empty one.
                LogerHelper.Error("GetPendingReadyPlans 错误：" + ex, null);
            }
            return plans;
        }

        /// <summary>
        /// 判断是否有用于执行强制执行的设备指令计划是否全部执行完毕
        /// </summary>
        /// <returns>
        /// 返回true：没有了，无需再执行。
        /// 返回false：还有需要执行的计划。
        /// </returns>
        public static bool AreAllStartupPlansFinished()
        {
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    connection.Open();

                    // 查询 isFinish 不为 “YES”的计划数量
                    string query = @"
                                SELECT COUNT(*) 
                                FROM StartupEquipCommandPlanList 
                                WHERE isFinish = 'NO'";

                    using (var cmd = new SQLiteCommand(query, connection))
                    {
                        // The count covers every row with isFinish 'NO', whatever its serverOrUi
                        // or isReady value. A non-UI or not-ready plan therefore keeps this false,
                        // even though GetPendingReadyPlans never returns it. Example: one UI plan
                        // marked YES plus one server plan still NO gives a count of 1 and returns
                        // false.
                        object result = cmd.ExecuteScalar();
                        int unFinishedCount = Convert.ToInt32(result);
                        // 如果未完成的计划数量为 0，则返回 true
                        return unFinishedCount == 0;
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"AreAllStartupPlansFinished检查计划是否完成时发生错误：{ex}", null);
                // An error is reported as "plans remain", so the polling loop keeps running rather
                // than stopping.
                return false;
            }
        }

        /// <summary>
        /// 为其他方法查询教师端通用方法
        /// </summary>
        /// <returns></returns>
        public static long? GetTeacherUserIdFromDb()
        {
            try
            {
                // Only the first column of the first row is used. TryParse rejects anything that
                // is not a whole number: "42" gives 42, while "12a", an empty table or a NULL
                // value gives null.
                var row = SQLiteHelper.GetFirstRowAsArray("SELECT userId FROM TeacherTempInfo");
                if (row != null && row.Length > 0 && long.TryParse(row[0]?.ToString(), out long tid))
                {
                    return tid;
                }
                Console.WriteLine("未在数据库中找到教师用户ID！");
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"查询教师用户ID失败：{ex}");
                //插入错误日志表
                LogerHelper.Error($"查询教师用户ID失败：{ex}", null);
                return null;
            }
        }

        /*修改语音设备数据表方法*/
        public static Boolean Setsqldata(string sql)
        {
            try
            {
                var connection = new SQLiteConnection(SQLiteHelper.connStr);
                // Runs the caller's complete SQL statement as given, with no parameters. It
                // returns true whenever execution does not throw, however many rows change.
                connection.Open();
                SQLiteCommand cmd = new SQLiteCommand(sql, connection);
                cmd.ExecuteNonQuery();
                connection.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("Setsqldata" + ex, null);
                return false;
            }
        }
        //修改最新一条垃圾扫描结果
        public static Boolean insertRecycle(Double[] RecycleSizes)
        {
            // RecycleSizes needs at least 12 elements. A shorter array throws
            // IndexOutOfRangeException, which is caught and leaves the result false.
            Boolean fal = false;
            try
            {
                string sql = "UPDATE  RecycleTypes set type1Size=@type1Size, type2Size=@type2Size,type3Size=@type3Size,type4Size=@type4Size,type5Size=@type5Size," +
                    "type6Size=@type6Size,type7Size=@type7Size,type8Size=@type8Size,type9Size=@type9Size,type10Size=@type10Size,type11Size=@type11Size,type12Size=@type12Size,isUp=@isUp where Recycleid=@Recycle";
                // 设置参数值
                SQLiteParameter parameter1 = new SQLiteParameter("@type1Size", RecycleSizes[4]);
                // Columns take the array out of order. type1 comes from element 4, type2 to type4
                // from elements 1 to 3, type5 from element 0, type6 from 7, type7 from 10, type8
                // from 8, and type9 from 11.
                SQLiteParameter parameter2 = new SQLiteParameter("@type2Size", RecycleSizes[1]);
                SQLiteParameter parameter3 = new SQLiteParameter("@type3Size", RecycleSizes[2]);
                SQLiteParameter parameter4 = new SQLiteParameter("@type4Size", RecycleSizes[3]);
                SQLiteParameter parameter5 = new SQLiteParameter("@type5Size", RecycleSizes[0]);
                SQLiteParameter parameter6 = new SQLiteParameter("@type6Size", RecycleSizes[7]);
                SQLiteParameter parameter7 = new SQLiteParameter("@type7Size", RecycleSizes[10]);
                SQLiteParameter parameter8 = new SQLiteParameter("@type8Size", RecycleSizes[8]);
                SQLiteParameter parameter9 = new SQLiteParameter("@type9Size", RecycleSizes[11]);
                // The three sizes not stored above.
                SQLiteParameter parameter10 = new SQLiteParameter("@type10Size", RecycleSizes[5]);
                SQLiteParameter parameter11 = new SQLiteParameter("@type11Size", RecycleSizes[6]);
                SQLiteParameter parameter12 = new SQLiteParameter("@type12Size", RecycleSizes[9]);
                // Only the row with Recycleid 1 is updated, and isUp is reset to NO so the new
                // sizes count as unreported.
                SQLiteParameter parameter13 = new SQLiteParameter("@Recycle", 1);
                SQLiteParameter parameter14 = new SQLiteParameter("@isUp", "NO");
                // True only if at least one row changed. When the Recycleid 1 row does not exist
                // yet, nothing matches and the result is false.
                fal = SQLiteHelper.ExecuteNonQuery(sql, parameter1, parameter2, parameter3, parameter4, parameter5, parameter6, parameter7, parameter8, parameter9, parameter10, parameter11, parameter12, parameter13, parameter14) > 0 ? true : false;
                if (fal)
                    Console.WriteLine("增加一条垃圾扫描结果");

            }
            catch (Exception ex)
            {
                LogerHelper.Error("增加一条垃圾扫描结果" + ex, null);
            }
            return fal;
        }
        //增加最新一条垃圾扫描结果
        public static Boolean insertRecycleOne()
        {
            Boolean fal = false;
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    connection.Open();

                    // Creates the Recycleid 1 row that insertRecycle updates. It sets isUp to YES
                    // and leaves the size columns at their table defaults.
                    string sql = "INSERT INTO RecycleTypes (Recycleid,isUp) VALUES  (@Recycleid,@isUp )";
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                    {
                        cmd.Parameters.AddWithValue("@Recycleid", 1);
                        cmd.Parameters.AddWithValue("@isUp", "YES");
                        cmd.ExecuteNonQuery();
                    }
                    LogerHelper.Error("增加一条垃圾类型初始值", null);
                }
                // True after the insert runs; any exception falls through to return the initial
                // false.
                return true;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("增加一条垃圾类型初始值" + ex, null);
            }
            return fal;
        }

        /*发送一条垃圾清理日志sql*/
        public static Boolean InsertRecycleLog(string Descrip, string logId, string Type, string sendid)
        {
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {

                    connection.Open();

                    string sql = "INSERT INTO RecycleLog (Type,Descrip,SendLogId,sendUserId) VALUES  (@Type,@Descrip,@SendLogId,@sendUserId )";
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                    {
                        // Parameters are bound by name, so the order they are added in does not
                        // matter. logId is stored as SendLogId and sendid as sendUserId.
                        cmd.Parameters.AddWithValue("@SendLogId", logId);
                        cmd.Parameters.AddWithValue("@Descrip", Descrip);
                        cmd.Parameters.AddWithValue("@Type", Type);
                        cmd.Parameters.AddWithValue("@sendUserId", sendid);
                        cmd.ExecuteNonQuery(); // 执行插入操作
                    }
                    LogerHelper.Error("增加一条清理日志" + Type, null);
                    connection.Close();

                    return true; // 数据修改成功

                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("增加一条清理日志" + ex, null);
                return false;// 数据修改失败
            }

        }

        /// <summary>
        /// 从数据库中获取管家退出密码（管家退出软件的弹框密码）
        /// </summary>
        /// <returns>管家密码，若查询失败则返回默认密码 "888888"</returns>
        public static string GetManagerExitPassword()
        {
            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    connection.Open();

                    string sql = "SELECT managerExitPassword FROM SystemPassword LIMIT 1;";

                    using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
                    {
                        object result = cmd.ExecuteScalar();

                        // A missing row, a NULL value or a whitespace-only value falls through to
                        // the default below, as does any exception. An empty string written by
                        // UpdateSystemPassword therefore reads back as the default.
                        if (result != null && !string.IsNullOrWhiteSpace(result.ToString()))
                        {
                            return result.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取管家退出密码失败 " + ex);
            }

            // 默认兜底
            return "888888";
        }

        /// <summary>
        /// 更新 SystemPassword 表中指定字段的密码
        /// </summary>
        /// <param name="columnName">字段名（如：lockScreenPassword、icePassword 等）</param>
        /// <param name="newValue">新密码，如果为空则使用默认值 888888 </param>
        /// <returns>更新是否成功</returns>
        public static bool UpdateSystemPassword(string columnName, string newValue)
        {
            // 防止字段名非法或 SQL 注入（简单白名单机制）
            List<string> allowedColumns = new List<string>
    {
        "lockScreenPassword",
        "icePassword",
        "managerExitPassword"
    };

            // Only these three exact names reach the interpolated SQL. List.Contains compares
            // strings case-sensitively, so "IcePassword" is rejected and returns false without
            // touching the database.
            if (!allowedColumns.Contains(columnName))
            {
                LogerHelper.Error($"UpdateSystemPassword 错误: 不支持的列名 {columnName}");
                return false;
            }

            try
            {
                using (var connection = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    connection.Open();

                    // 修改对应列的值
                    string updateSql = $"UPDATE SystemPassword SET {columnName} = @newValue, updateTime = @updateTime;";

                    using (SQLiteCommand updateCmd = new SQLiteCommand(updateSql, connection))
                    {
                        // Only null is replaced by the default; an empty string is stored as is.
                        updateCmd.Parameters.AddWithValue("@newValue", newValue ?? "888888");
                        updateCmd.Parameters.AddWithValue("@updateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        updateCmd.ExecuteNonQuery(); // 执行修改操作
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"更新 SystemPassword 字段 {columnName} 失败: {ex}");
                return false;
            }
        }
    }   
} 
