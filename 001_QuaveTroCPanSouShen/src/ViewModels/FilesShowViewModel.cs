using QuaveTro.CPanSouShen.WorkControl;
using QuaveTro.Infrastructure.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;

namespace QuaveTro.CPanSouShen.ViewModels
{
    /// <summary>
    /// The files of the types given as "fileTypes" (int[]); the files ticked here (MoveFilesMsg.FileCheckPathtem) move
    /// with the next move. The boxes open unticked, so the ticked list starts empty.
    /// </summary>
    public class FilesShowViewModel : BindableBase, IDialogAware
    {
        private ObservableCollection<FileParamenter> _files;

        public FilesShowViewModel()
        {
            CloseCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogResult(ButtonResult.OK)));
        }

        public ObservableCollection<FileParamenter> Files { get => _files; private set => SetProperty(ref _files, value); }

        public DelegateCommand CloseCommand { get; }

        public string Title => "文件详情";

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            MoveFilesMsg.FileCheckPathtem.Clear();
            Files = MoveFilesMsg.GetMovefileList(parameters.GetValue<int[]>("fileTypes") ?? new int[0]);
        }
    }
}
