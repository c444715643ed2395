using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace QuaveTro.DiskCleaner.Models
{
    /// <summary>
    /// One category of files with its total. A change of IsSelected also calls OnSelectionChangedAction, so the
    /// result page can re-total; RecalculateTotalSize sets the total to the size of the selected files.
    /// </summary>
    public class JunkCategoryModel : BindableBase
    {
        private bool _isSelected;
        private long _totalSizeBytes;

        public JunkType Type { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string SafetyTooltip { get; set; }

        public List<JunkFileItem> Items { get; set; } = new List<JunkFileItem>();

        public Action OnSelectionChangedAction { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (SetProperty(ref _isSelected, value)) OnSelectionChangedAction?.Invoke();
            }
        }

        public long TotalSizeBytes
        {
            get => _totalSizeBytes;
            set => SetProperty(ref _totalSizeBytes, value);
        }

        public void RecalculateTotalSize() => TotalSizeBytes = Items.Where(i => i.IsSelected).Sum(i => i.FileSizeBytes);
    }
}
