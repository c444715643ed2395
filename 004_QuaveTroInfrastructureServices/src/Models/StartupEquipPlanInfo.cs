namespace QuaveTro.Infrastructure.Models
{
    /// <summary>
    /// StartupEquipCommandPlanList 表的一行（开机强制接收的设备指令计划）
    /// </summary>
    public class StartupEquipPlanInfo
    {
        public int IdPrimary { get; set; }
        public string PlanId { get; set; }
        public string PlanName { get; set; }
        public string PlanStatus { get; set; }
        public string CommandType { get; set; }
        public string LoopCron { get; set; }
        public string TaskTime { get; set; }
        public string MsgContent { get; set; }
    }
}
