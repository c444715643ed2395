/*
 * Registers the Parameter view for navigation and, when the module initializes, places it in the
 * region named "ContentRegion" through the region manager resolved from the container.
 */
using QuaveTro.DeviceParameter.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace QuaveTro.DeviceParameter
{
    public class DeviceParameterModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("ContentRegion", typeof(Views.Parameter));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<Parameter>();
        }
    }
}
