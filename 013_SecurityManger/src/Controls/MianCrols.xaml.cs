/*
 * Builds the home page. It creates its view model and recomputes the number of enabled guards from
 * the same stored settings the protection page uses. It then hands that count, with a fixed
 * message text, to the view model before creating its plot model.
 */
using SecurityManger.model;
using System.Windows;
using System.Windows.Controls;


namespace SecurityManger.Controls
{
    /// <summary>
    /// MianCrols.xaml 的交互逻辑
    /// </summary>
    public partial class MianCrols : Page
    {
        MianCrolsViewModel mianCrolsViewModel;
        public MianCrols()
        {
            InitializeComponent();
            mianCrolsViewModel = new MianCrolsViewModel();
            this.DataContext=mianCrolsViewModel;
            // The values are read once here, so later changes made on the protection page show
            // only when this page is constructed again.
            bool networkEnabled= Globalstatics.GetIniValue("IsNetworkProtectionEnabled") == "false" ? false : true;
            bool fileSystemEnabled= Globalstatics.GetIniValue("IsFileSystemProtectionEnabled") == "false" ? false : true;
            bool permissionEnabled= Globalstatics.GetIniValue("IsPermissionManagementEnabled") == "false" ? false : true;
            int GuardCount = (networkEnabled ? 1 : 0) + (fileSystemEnabled ? 1 : 0) + (permissionEnabled ? 1 : 0);
            mianCrolsViewModel.UpdateRiskCount(0, GuardCount, "病毒库从2024101215235升级到202410142555版本。");
            mianCrolsViewModel.Model= mianCrolsViewModel.CreatePlotModel(); 

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
