/*
 * Hooks the module into Prism start-up: once initialized, it resolves the region manager and
 * registers the guide view with the "ContentRegion" region.
 */
using QuaveTro.DiskCleaner.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace QuaveTro.DiskCleaner
{
    public partial class DiskCleanerModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("ContentRegion", typeof(DiskCleanerGuideView));
        }
    }
}
