using QuaveTro.CPanSouShen.ViewModels;
using QuaveTro.Infrastructure.Models;
using QuaveTro.CPanSouShen.WorkControl;
using System.Windows;
using System.Windows.Controls;

namespace QuaveTro.CPanSouShen.Views
{
    /// <summary>
    /// MoveFileSelect.xaml 的交互逻辑
    /// </summary>
    public partial class MoveFileSelect : UserControl
    {
        public MoveFileSelect()
        {
            InitializeComponent();
        }

        private void BtnClick(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

            var checkbox = (System.Windows.Controls.Primitives.ToggleButton)sender;
            Globaldata.DiskMsgMoveFileStruct filemsg = (Globaldata.DiskMsgMoveFileStruct)checkbox.Tag;
            
            // Only one target disk is kept: the boxes are radio buttons of one group.
            Globaldata.diskMove = filemsg.DiskName;
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

            var checkbox = (System.Windows.Controls.Primitives.ToggleButton)sender;
            Globaldata.DiskMsgMoveFileStruct filemsg = (Globaldata.DiskMsgMoveFileStruct)checkbox.Tag;
            // Clears the target only if it is this box's disk.
            if (Globaldata.diskMove == filemsg.DiskName) Globaldata.diskMove = "";
            
        }

    }
}
