/*
 * Bindable row for one disk in the selection UI. Only IsProtected and IsSelected raise change
 * notifications through SetProperty. The letter, label and sizes are plain properties, so changing
 * them after binding will not refresh the view.
 */
using Prism.Mvvm;

namespace QuaveTro.DeepFreeze.Models
{
    /// <summary>
    /// 物理磁盘项模型
    /// </summary>
    public class DiskItemModel : BindableBase
    {
        public string DriveLetter { get; set; }
        public string VolumeLabel { get; set; }
        public double TotalSizeGB { get; set; }
        public double FreeSpaceGB { get; set; }

        private bool _isProtected;
        public bool IsProtected
        {
            get => _isProtected;
            set => SetProperty(ref _isProtected, value);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
