using QuaveTro.CPanSouShen.Models;
using QuaveTro.CPanSouShen.WorkControl;
using QuaveTro.Infrastructure.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System.Linq;

namespace QuaveTro.CPanSouShen.ViewModels
{
    /// <summary>A ticked row of QingLi: its type and size in MB.</summary>
    public class Item
    {
        public int fileType { get; set; }
        public double size { get; set; }
    }

    /// <summary>
    /// The scan's result page: the junk types to clean and the file types to move to another disk. The view's check
    /// handlers keep the ticked rows in data1 (clean) and dataMove (move).
    /// </summary>
    public class QingLiViewModel : BindableBase, INavigationAware
    {
        public static List<Item> data1 = new List<Item>();
        public static List<Item> dataMove = new List<Item>();

        /// <summary>The folder that moved files go to on the chosen disk, keeping their path: D:\C盘搬家\Users\…</summary>
        public const string MoveFolder = @":\C盘搬家";

        private readonly IDialogService _dialogService;
        private readonly IRegionManager _regionManager;
        private List<filesTypeSize> _clearTypes;
        private List<filesTypeSize> _moveTypes;

        public List<filesTypeSize> ClearTypes => _clearTypes;
        public List<filesTypeSize> MoveTypes => _moveTypes;

        public DelegateCommand CleanCommand { get; }
        public DelegateCommand MoveCommand { get; }
        /// <summary>Opens FilesShow with the files of one move type (the row's fileType).</summary>
        public DelegateCommand<int> ShowFilesCommand { get; }
        public DelegateCommand<string> NavigateCommand { get; }

        public QingLiViewModel(IDialogService dialogService, IRegionManager regionManager)
        {
            _dialogService = dialogService;
            _regionManager = regionManager;
            CleanCommand = new DelegateCommand(() => { ClearRecycle.Clean(data1.Select(i => i.fileType)); Refresh(); });
            MoveCommand = new DelegateCommand(() => _dialogService.ShowDialog("MoveFileSelect", null, Move));
            ShowFilesCommand = new DelegateCommand<int>(type =>
                _dialogService.ShowDialog("FilesShow", new DialogParameters { { "fileTypes", new[] { type } } }, null));
            NavigateCommand = new DelegateCommand<string>(path => _regionManager.RequestNavigate("ContentRegion", path));
            Refresh();
        }

        /// <summary>
        /// Once a disk is chosen in MoveFileSelect: moves the files of the ticked types and the files ticked in FilesShow
        /// to MoveFolder on it, and takes the moved files off the list.
        /// </summary>
        private void Move(IDialogResult result)
        {
            if (result.Result != ButtonResult.OK || string.IsNullOrEmpty(Globaldata.diskMove)) return;
            var types = dataMove.Select(i => i.fileType).ToList();
            var paths = ClearRecycle.MovefileParamenter.Where(f => types.Contains(f.filesType)).Select(f => f.Name)
                .Union(MoveFilesMsg.FileCheckPathtem).ToList();
            var moved = new HashSet<string>(MoveFilesMsg.MoveFiles(paths, Globaldata.diskMove + MoveFolder));
            ClearRecycle.MovefileParamenter.RemoveAll(f => moved.Contains(f.Name));
            new ClearRecycle().MoveTypeClassify();
            Refresh();
        }

        /// <summary>Shows the scan's rows; new rows are unticked, so their ticked list starts empty.</summary>
        private void Refresh()
        {
            if (SetProperty(ref _clearTypes, ClearRecycle.ClearTypes, nameof(ClearTypes))) data1.Clear();
            if (!SetProperty(ref _moveTypes, ClearRecycle.MoveTypes, nameof(MoveTypes))) return;
            dataMove.Clear();
            MoveFilesMsg.FileCheckPathtem.Clear();
        }

        public void OnNavigatedTo(NavigationContext navigationContext) => Refresh();

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
