using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using WelriVan.Infrastructure.Utils;

namespace WelriVan.Infrastructure.Services.SQLite
{
    /// <summary>
    /// 开关机日志（表 BizEquipmentOnOffLog），由 PowerHeartbeatService 写入、DataReportService.ReportPowerLog 上报。
    /// onOffType：1 开机（含每日 0 点打卡），0 关机；dateTimestamp：当天 0 点毫秒时间戳；isUp：'NO' 待上报，'YES' 已上报。
    /// </summary>
    public static class PowerLogRepository
    {
        public static void InsertLog(int onOffType, long dateTimestamp, DateTime time)
        {
            NewSqlHelper.ExecuteNonQuery(
                "INSERT INTO BizEquipmentOnOffLog (onOffType, dateTimestamp, createTime, isUp) VALUES (@type, @ts, @time, 'NO')",
                new SQLiteParameter("@type", onOffType),
                new SQLiteParameter("@ts", dateTimestamp),
                new SQLiteParameter("@time", time.ToString("yyyy-MM-dd HH:mm:ss")));
        }

        /// <summary>
        /// 最早的至多 max 条待上报日志
        /// </summary>
        public static List<PowerLog> GetPendingLogs(int max)
        {
            var dt = NewSqlHelper.ExecuteQuery(
                "SELECT id, onOffType, dateTimestamp, createTime FROM BizEquipmentOnOffLog WHERE isUp='NO' ORDER BY id LIMIT @max",
                new SQLiteParameter("@max", max));
            var logs = new List<PowerLog>();
            foreach (DataRow row in dt.Rows)
            {
                logs.Add(new PowerLog
                {
                    Id = Convert.ToInt32(row["id"]),
                    LogType = Convert.ToInt32(row["onOffType"]),
                    DateTimestamp = Convert.ToInt64(row["dateTimestamp"]),
                    CreateTime = Convert.ToString(row["createTime"])
                });
            }
            return logs;
        }

        public static void MarkAsUploaded(List<int> ids)
        {
            foreach (int id in ids)
            {
                NewSqlHelper.ExecuteNonQuery("UPDATE BizEquipmentOnOffLog SET isUp='YES' WHERE id=@id", new SQLiteParameter("@id", id));
            }
        }
    }

    public class PowerLog
    {
        public int Id { get; set; }

        /// <summary>
        /// 1 开机，0 关机（上报为 onOffType）
        /// </summary>
        public int LogType { get; set; }

        public long DateTimestamp { get; set; }

        /// <summary>
        /// yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string CreateTime { get; set; }
    }
}
