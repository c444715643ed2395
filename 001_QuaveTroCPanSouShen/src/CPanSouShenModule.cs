/*
 * Registers this module's navigable views and dialogs with the Prism container, then puts
 * CPanSouShenA into the region named "ContentRegion". Prism calls RegisterTypes before
 * OnInitialized.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using QuaveTro.CPanSouShen.ViewModels;
using QuaveTro.CPanSouShen.Views;




namespace QuaveTro.CPanSouShen
{
    public class CPanSouShenModule : IModule,INavigationAware
    {
        /// <summary>
        /// Always true, so every navigation context is accepted.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            IRegionManager _RegionManager = containerProvider.Resolve<IRegionManager>();
            // Registering the view with the region by name adds it whenever that region is
            // created, so it does not matter whether the region exists before the module loads.
            _RegionManager.RegisterViewWithRegion("ContentRegion", typeof(CPanSouShenA));
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // With no name given, each view is registered under its type name, so navigation
            // requests must use "CPanSouShenA", "Scanning" or "QingLi".
            containerRegistry.RegisterForNavigation<CPanSouShenA>();
            containerRegistry.RegisterForNavigation<Scanning>();
            containerRegistry.RegisterForNavigation<QingLi>();

            // Each dialog view is paired with its view model, and the dialog service opens it by
            // the view's type name.
            containerRegistry.RegisterDialog<MoveFileSelect, MoveFileSelectViewModel>();
            containerRegistry.RegisterDialog<FilesShow, FilesShowViewModel>();
        }

        
    }
}
