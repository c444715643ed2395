using Prism.Ioc;
using QuaveTro.DeepFreeze.Services;
using QuaveTro.DeepFreeze.ViewModels;
using QuaveTro.DeepFreeze.Views;

namespace QuaveTro.DeepFreeze
{
    public partial class DeepFreezeModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IDeepFreezeService, DeepFreezeService>();
            containerRegistry.Register<IDiskService, DiskService>();

            // By class name: the shell's 冰点 button goes to "DeepFreezeMainView", which goes on to "DiskManagerView".
            containerRegistry.RegisterForNavigation<DeepFreezeMainView>();
            containerRegistry.RegisterForNavigation<DiskManagerView>();
            containerRegistry.RegisterDialog<PasswordDialogView, PasswordDialogViewModel>();
        }
    }
}
