/*
 * Converts the drives that IDeepFreezeService reports as protected into server drive codes and
 * queues a status report through DataReportService. Development mode skips reporting entirely. The
 * queued report reads the id from IsLive.equipmentId when invoked, while the equipmentId argument
 * is only written to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelriVan.Infrastructure.Commons;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using WelriVan.Infrastructure.Services.Report;

namespace QuaveTro.DeepFreeze.Services
{
    public class FreezeReportManager
    {
        private readonly IDeepFreezeService _deepFreezeService;

        public FreezeReportManager(IDeepFreezeService deepFreezeService)
        {
            _deepFreezeService = deepFreezeService;
        }
		
		/// <summary>
		/// Inverse of the handler's code table. Protected drives outside C–G have no code and are
		/// left out of the report.
		/// </summary>
		private static readonly Dictionary<string, string> DiskCaptionToIdMap = new Dictionary<string, string>
        {
            { "C", "1" }, { "D", "2" }, { "E", "3" }, { "F", "4" }, { "G", "5" }
        };

        /// <summary>
        /// 将当前所有磁盘的冻结/解冻状态收集并推送至队列
        /// </summary>
        public void ReportCurrentState(string equipmentId)
        {
            if (DevModeHelper.IsDevMode)
            {
                LogerHelper.Warn("[开发模式-安全信标] 拦截真实状态上报，防止污染服务器数据。");
                return;
            }
			
            var protectedDrives = _deepFreezeService.GetProtectedDrives();
            var list = new List<string>();

            foreach (var baseLetter in protectedDrives)
            {
                if (DiskCaptionToIdMap.TryGetValue(baseLetter.ToUpper(), out var mappedId))
                {
                    list.Add(mappedId);
                }
            }

            string disks = "";
            // Example: protected drives C and E give disks "1,3" with flag 1, and no mappable
            // drives give "" with flag 0.
            int valueFlag = 0;

            if (list.Any())
            {
                disks = string.Join(",", list);
                valueFlag = 1;
            }

            LogerHelper.Info($"[冰点上报管理] 构建上报数据完成 (EquipId: {equipmentId}, Disks: '{disks}', OnOff: {valueFlag})，已推送至队列。");

            DataReportService.Instance.ReportDeepFreezeStatus(() => IsLive.equipmentId, disks, valueFlag);
        }
    }
}
