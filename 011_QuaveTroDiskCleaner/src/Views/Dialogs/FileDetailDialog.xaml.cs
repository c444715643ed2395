/*
 * Code-behind for the file detail dialog content; the constructor only loads its markup and adds
 * no logic.
 */
using System.Windows.Controls;

namespace QuaveTro.DiskCleaner.Views.Dialogs
{
    /// <summary>
    /// FileDetailDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FileDetailDialog : UserControl
    {
        public FileDetailDialog()
        {
            InitializeComponent();
        }
    }
}
