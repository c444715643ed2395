/*
 * Patrol plan record whose integer Id is separate from the string PlanId. Its other fields repeat
 * those of AutoPatrolPlanData, minus UpdateUserId. It adds DurationSeconds and keeps CreatedAt and
 * UpdatedAt as plain strings, parsed by nothing here.
 */
namespace WelriVan.Infrastructure.Models
{
    public class AutoPatrolPlanEntity
    {
        public int Id { get; set; }
        public string PlanId { get; set; }
        public string PlanName { get; set; }
        public int PlanStatus { get; set; }
        public string InspectionTime { get; set; }
        public int LoopType { get; set; }
        public string LoopCron { get; set; }
        public string TaskTime { get; set; }
        public string OrgId { get; set; }
        public string CreateUserId { get; set; }

        /// <summary>
        /// 拟真模式播放秒数
        /// 0 = 未拟真模式，>0 = 拟真模式下窗口停留秒数
        /// </summary>
        public int DurationSeconds { get; set; }

        public string CreatedAt { get; set; }
        public string UpdatedAt { get; set; }
    }
}
