/*
 * A Prism module that registers four views for navigation. When IsLive.islive is false, it also
 * places UserName in "ContentRegion" at startup. Prism calls RegisterTypes before OnInitialized,
 * so these registrations already exist when the region is filled.
 */
using QuaveTro.Infrastructure;
using QuaveTro.Infrastructure.Services;
using QuaveTro.JiHuo2.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace QuaveTro.JiHuo2
{
    public class JiHuo2Module : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            // When IsLive.islive is true, this method adds nothing to ContentRegion.
            if (!IsLive.islive)
            {
                regionManager.RegisterViewWithRegion("ContentRegion", typeof(UserName));
            }
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<UserName>();
            containerRegistry.RegisterForNavigation<SheBeiBangDing>();
            containerRegistry.RegisterForNavigation<YongHuXieYi>();
            containerRegistry.RegisterForNavigation<YinSiXieYi>();
        }
    }
}
