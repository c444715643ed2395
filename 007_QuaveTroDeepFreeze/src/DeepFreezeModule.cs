/*
 * Runs at module startup: it resolves the deep freeze service and passes it to a
 * FreezeReportManager, which reports the device's current freeze state under the equipment id held
 * by IsLive. Any exception, including a failed resolve, is logged and swallowed, so module
 * initialization still completes.
 */
using QuaveTro.DeepFreeze.Services;
using QuaveTro.DeepFreeze.ViewModels;
using QuaveTro.DeepFreeze.Views;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using Prism.Ioc;
using Prism.Modularity;

namespace QuaveTro.DeepFreeze
{
    public partial class DeepFreezeModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {


            try
            {
                IDeepFreezeService deepFreezeService = containerProvider.Resolve<IDeepFreezeService>();
                // Resolve throws when the service cannot be built, and the catch below handles
                // that; this check covers a resolve that yields null.
                if (deepFreezeService != null)
                {
                    LogerHelper.Info("[冰点模块] 模块初始化完成，触发开机/启动状态兜底上报。");
                    FreezeReportManager freezeReportManager = new FreezeReportManager(deepFreezeService);
                    string equipmentId = QuaveTro.Infrastructure.Services.IsLive.equipmentId;
                    freezeReportManager.ReportCurrentState(equipmentId);
                }
            }
            catch (System.Exception ex)
            {
                LogerHelper.Error("[冰点模块] 开机上报冰点状态异常: " + ex.Message, ex);
            }
        }
    }
}
