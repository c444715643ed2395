using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace QuaveTro.JiHuo2.ViewModels
{
    /// <summary>
    /// 用户协议页：只有"返回"，回到机构代码绑定页。
    /// </summary>
    public class YongHuXieYiViewModel : BindableBase
    {
        public DelegateCommand<string> NavigateCommand { get; }

        public YongHuXieYiViewModel(IRegionManager regionManager)
        {
            NavigateCommand = new DelegateCommand<string>(path => regionManager.RequestNavigate("ContentRegion", path));
        }
    }
}
