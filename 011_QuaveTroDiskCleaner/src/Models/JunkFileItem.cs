using Prism.Mvvm;

namespace QuaveTro.DiskCleaner.Models
{
    /// <summary>One file found by a scan; the detail dialog toggles IsSelected.</summary>
    public class JunkFileItem : BindableBase
    {
        private bool _isSelected;

        public string FilePath { get; set; }

        public string FileName { get; set; }

        public long FileSizeBytes { get; set; }

        public JunkType CategoryType { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
