/*
 * Bindable list item for one window, carrying display strings, its owning process and the source
 * WindowInfo in OriginalInfo.
 */
using Prism.Mvvm;
using System.Windows.Media;
using QuaveTro.PopupBlocker.Domain.Models;

namespace QuaveTro.PopupBlocker.ViewModels
{
    /// <summary>
    /// 列表呈现的单条弹窗数据节点
    /// </summary>
    public class WindowNode : BindableBase
    {
        private ImageSource _appIcon;
        private string _policyStatus;
        private int _statusCode;

        /// <summary>
        /// These auto-properties raise no change notification, so changes made after binding won't
        /// reach the view. Only AppIcon, PolicyStatus and StatusCode notify.
        /// </summary>
        public string Title { get; set; }
        public string ProcessName { get; set; }
        public string ProcessPath { get; set; }
        public string WmClass { get; set; }
        public bool IsRunning { get; set; }
        public bool IsChildWindow { get; set; }

        /// <summary>
        /// Derived from IsChildWindow on each read. It is not notified, so the view shows whatever
        /// IsChildWindow was when the binding last read it.
        /// </summary>
        public string WindowKindDisplay => IsChildWindow ? "[子窗口]" : "[顶层]";
        public string StatsDisplay { get; set; }
        public string UpdatedAtDisplay { get; set; }
        public WindowInfo OriginalInfo { get; set; }

        public ImageSource AppIcon
        {
            get => _appIcon;
            set => SetProperty(ref _appIcon, value);
        }

        public string PolicyStatus
        {
            get => _policyStatus;
            set => SetProperty(ref _policyStatus, value);
        }

        /// <summary>
        /// ProcessNode.HasWhitelistConflict looks for the value 2 here.
        /// </summary>
        public int StatusCode
        {
            get => _statusCode;
            set => SetProperty(ref _statusCode, value);
        }
    }
}
