/*
 * New instances need no null checks: strings start empty, Id at 1, Status at 0 and IsLive false.
 * UpdateTime is stamped with local time in yyyy-MM-dd HH:mm:ss text when the object is
 * constructed. It is not refreshed when other fields change.
 */
using System;

namespace WelriVan.Infrastructure.Models
{
    public class DeviceActivation
    {
        public int Id { get; set; } = 1;
        public string EquipmentName { get; set; } = string.Empty;
        public string OrgCode { get; set; } = string.Empty;
        public string EquipmentId { get; set; } = string.Empty;
        public string OrgId { get; set; } = string.Empty;
        public string OrgIdArr { get; set; } = string.Empty;
        public string Mac1 { get; set; } = string.Empty;

        public string Mac2 { get; set; } = string.Empty;

        public string Mac3 { get; set; } = string.Empty;

        /// <summary>
        /// 整理后的激活语义，落库保持数值类型。
        /// </summary>
        public int Status { get; set; } = 0;
        public bool IsLive { get; set; } = false;
        public string UpdateTime { get; set; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
