using System;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    public class IsLive
    {
        public static bool islive;
        public static string status;
        public static string equipmentId;
        public static string orgCode;
        public static string orgId;
        public static string orgIdArr;
        public static string equipmentName;
        public static string mac1;

        /// <summary>
        /// [主界面专用] 从引擎（WelriVan.Service）的 IPC 响应 JObject 中同步状态到内存缓存
        /// </summary>
        public static void UpdateFromIpc(JObject? payload)
        {
            if (payload == null) return;
            try
            {
                if (payload["IsLive"] != null) islive = payload["IsLive"]!.ToObject<bool>();
                if (payload["Status"] != null) status = payload["Status"]!.ToString();
                
                // 为了防止主界面重启一瞬间，IPC还没拿到 OrgCode 而导致整个平台白名单判空失效，
                // 这里把其余身份字段一并同步。
                if (payload["EquipmentId"] != null) { string v = payload["EquipmentId"]!.ToString(); if (!string.IsNullOrWhiteSpace(v)) equipmentId = v; }
                if (payload["OrgCode"] != null) { string v = payload["OrgCode"]!.ToString(); if (!string.IsNullOrWhiteSpace(v)) orgCode = v; }
                if (payload["OrgId"] != null) { string v = payload["OrgId"]!.ToString(); if (!string.IsNullOrWhiteSpace(v)) orgId = v; }
                if (payload["OrgIdArr"] != null) { string v = payload["OrgIdArr"]!.ToString(); if (!string.IsNullOrWhiteSpace(v)) orgIdArr = v; }
                if (payload["EquipmentName"] != null) { string v = payload["EquipmentName"]!.ToString(); if (!string.IsNullOrWhiteSpace(v) || string.IsNullOrWhiteSpace(equipmentName)) equipmentName = v; }
                if (payload["Mac1"] != null) { string v = payload["Mac1"]!.ToString(); if (!string.IsNullOrWhiteSpace(v)) mac1 = v; }
            }
            catch (Exception ex)
            { 
                LogerHelper.Error("IsLive.UpdateFromIpc 同步失败: " + ex.Message, null);
            }
        }

        /// <summary>
        /// [主界面专用] 从 SQLite 磁盘缓存给 islive/status 打底，仅为加快启动速度渲染
        /// </summary>
        public static void LoadCacheFromDb()
        {
            try
            {
                string connstr = SQLiteHelper.CreateConnectionString();
                using (SQLiteConnection conn = new SQLiteConnection(connstr))
                {
                    string sql = "SELECT orgCode, equipmentId, status, isLive, orgId, orgIdArr, equipmentName, mac1 FROM DeviceActivation WHERE id = 1;";
                    conn.Open();
                    using (SQLiteCommand command = new SQLiteCommand(sql, conn))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                orgCode = reader["orgCode"]?.ToString() ?? "";
                                equipmentId = reader["equipmentId"]?.ToString() ?? "";
                                status = reader["status"]?.ToString() ?? "0";
                                islive = reader["isLive"] != DBNull.Value && Convert.ToInt32(reader["isLive"]) == 1;
                                orgId = reader["orgId"]?.ToString() ?? "";
                                orgIdArr = reader["orgIdArr"]?.ToString() ?? "";
                                equipmentName = reader["equipmentName"]?.ToString() ?? "";
                                mac1 = reader["mac1"]?.ToString() ?? "";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { 
                LogerHelper.Error("IsLive.LoadCacheFromDb 异常: " + ex.Message, null); 
            }
        }
    }
}
