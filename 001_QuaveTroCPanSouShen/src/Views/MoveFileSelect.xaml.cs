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

            CheckBox checkbox = (CheckBox)sender;
            Globaldata.DiskMsgMoveFileStruct filemsg = (Globaldata.DiskMsgMoveFileStruct)checkbox.Tag;
            
            // Only one target disk is kept; the last box checked wins, even if other boxes stay
            // ticked.
            Globaldata.diskMove = filemsg.DiskName;
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

            CheckBox checkbox = (CheckBox)sender;
            Globaldata.DiskMsgMoveFileStruct filemsg = (Globaldata.DiskMsgMoveFileStruct)checkbox.Tag;
            // Unticking any box clears the target, even while another box is still ticked.
            Globaldata.diskMove = "";
            
        }

    }
}
