/*
 * Bindable tree node for one process, holding its icon, name, path and the window nodes listed
 * under it.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace QuaveTro.PopupBlocker.ViewModels
{
    /// <summary>
    /// 左侧进程目录树节点
    /// </summary>
    public class ProcessNode : BindableBase
    {
        private ImageSource _appIcon;

        public ImageSource AppIcon
        {
            get => _appIcon;
            set => SetProperty(ref _appIcon, value);
        }

        public string ProcessName { get; set; }
        public string ProcessPath { get; set; }

        /// <summary>
        /// True when any child window has StatusCode 2. It is computed on each read and never
        /// raised on its own, so callers invoke RaiseConflictCheck after changing a child's
        /// StatusCode.
        /// </summary>
        public bool HasWhitelistConflict => Windows.Any(w => w.StatusCode == 2);
        public void RaiseConflictCheck() => RaisePropertyChanged(nameof(HasWhitelistConflict));
        public ObservableCollection<WindowNode> Windows { get; set; } = new ObservableCollection<WindowNode>();
    }
}
