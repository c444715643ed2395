/*
 * Starts the popup-intercept engine, then reports locally stored statistics that were not yet
 * reported, when the Prism module is initialized. Any failure is logged instead of being allowed
 * to escape.
 */
using Prism.Ioc;
using Prism.Modularity;
using QuaveTro.PopupBlocker.Core;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Services;
using WelriVan.Infrastructure.Logging;

namespace QuaveTro.PopupBlocker
{
    /// <summary>
    /// 弹窗拦截模块
    /// </summary>
    public partial class PopupBlockerModule : IModule
    {
        private const string LogPrefix = "[弹窗拦截-模块] ";

        /// <summary>
        /// 模块初始化逻辑
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Both steps share one try. If resolving or starting the engine throws, the stats
            // report is skipped, and the exception is logged with LogPrefix and swallowed.
            try
            {
                // 解析内核实例
                var engine = containerProvider.Resolve<IInterceptEngine>();
                engine.Start(); // 启动拦截引擎

                var reportManager = containerProvider.Resolve<PopupBlockerReportManager>();
                reportManager.ReportUnreportedStats(); // 上报本地离线数据
            }
            catch (System.Exception ex)
            {
                AppLog.Error("模块初始化失败。", ex, LogPrefix);
            }
        }
    }
}
