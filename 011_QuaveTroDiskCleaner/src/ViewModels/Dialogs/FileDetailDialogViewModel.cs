using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using QuaveTro.DiskCleaner.Models;

namespace QuaveTro.DiskCleaner.ViewModels.Dialogs
{
    /// <summary>
    /// Lists a category's files with check boxes; the checks change the items in place, and the opener re-totals in
    /// its callback. In migration mode it also names the target drive.
    /// </summary>
    public class FileDetailDialogViewModel : BindableBase, IDialogAware
    {
        private string _title;
        private JunkCategoryModel _category;
        private bool _isMigrationMode;
        private string _targetDrive;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public JunkCategoryModel Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public bool IsMigrationMode
        {
            get => _isMigrationMode;
            set => SetProperty(ref _isMigrationMode, value);
        }

        public string TargetDrive
        {
            get => _targetDrive;
            set => SetProperty(ref _targetDrive, value);
        }

        public DelegateCommand CloseCommand { get; }

        public event Action<IDialogResult> RequestClose;

        public FileDetailDialogViewModel()
        {
            CloseCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogResult(ButtonResult.OK)));
        }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Category = parameters.GetValue<JunkCategoryModel>("Category");
            IsMigrationMode = parameters.GetValue<bool>("IsMigrationMode");
            TargetDrive = parameters.GetValue<string>("TargetDrive");
            Title = $"{Category?.Title} - 文件明细";
        }
    }
}
