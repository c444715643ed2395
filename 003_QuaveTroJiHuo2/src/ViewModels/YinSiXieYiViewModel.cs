using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace QuaveTro.JiHuo2.ViewModels
{
    /// <summary>
    /// 隐私政策页：只有"返回"，回到机构代码绑定页。
    /// </summary>
    public class YinSiXieYiViewModel : BindableBase
    {
        public DelegateCommand<string> NavigateCommand { get; }

        public YinSiXieYiViewModel(IRegionManager regionManager)
        {
            NavigateCommand = new DelegateCommand<string>(path => regionManager.RequestNavigate("ContentRegion", path));
        }
    }
}
