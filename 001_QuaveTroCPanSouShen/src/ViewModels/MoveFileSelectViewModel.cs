using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaveTro.CPanSouShen.ViewModels
{
    /// <summary>The dialog that picks the disk the files move to (Globaldata.diskMove); OK only once one is picked.</summary>
    public class MoveFileSelectViewModel : IDialogAware
    {
        public MoveFileSelectViewModel()
        {
            ConfirmCommand = new DelegateCommand(() => { if (Globaldata.diskMove != "") Close(ButtonResult.OK); });
            CloseCommand = new DelegateCommand(() => Close(ButtonResult.Cancel));
        }

        /// <summary>The fixed disks other than C.</summary>
        public List<Globaldata.DiskMsgMoveFileStruct> Disks { get; } = DiskMsgHelp.GetDiskNames().Where(d => d != "C")
            .Select(d => new Globaldata.DiskMsgMoveFileStruct { DiskName = d }).ToList();

        public DelegateCommand ConfirmCommand { get; }
        public DelegateCommand CloseCommand { get; }

        public string Title => "选择搬家目标盘";

        public event Action<IDialogResult> RequestClose;

        private void Close(ButtonResult result) => RequestClose?.Invoke(new DialogResult(result));

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters) => Globaldata.diskMove = "";
    }
}
