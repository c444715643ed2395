/*
 * Backs the protection page with a view model that holds three on/off guard settings, saves each
 * change through Globalstatics.SetInIValue and keeps a count of how many are on. The page creates
 * the view model as its data context. The view model's constructor loads the stored values. Each
 * property setter then notifies bindings, recounts and writes the value back, so loading also
 * rewrites all three keys.
 */
using SecurityManger.model;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;

namespace SecurityManger.Controls
{
    /// <summary>
    /// GuardCrols.xaml 的交互逻辑
    /// </summary>
    public partial class GuardCrols : Page
    {
        public GuardCrols()
        {
            InitializeComponent();
            this.DataContext = new GuardViewModel();
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {

        }
    }
    public class GuardViewModel : INotifyPropertyChanged
    {
        private bool _isNetworkProtectionEnabled;
        private bool _isFileSystemProtectionEnabled;
        private bool _isPermissionManagementEnabled;
        private int _guardCount;

        // 网络安全防护
        public bool IsNetworkProtectionEnabled
        {
            get => _isNetworkProtectionEnabled;
            // Each setter works in this order: store, notify, recount, save. The recount reads all
            // three properties, so the field must be stored first. Every assignment writes the
            // setting, even when the value has not changed.
            set
            {
                _isNetworkProtectionEnabled = value;
                OnPropertyChanged(nameof(IsNetworkProtectionEnabled));
                UpdateGuardCount();

                if (value)
                {
                    Console.WriteLine("网络安全防护已开启");
                    Globalstatics.SetInIValue("IsNetworkProtectionEnabled", "true");
                }
                else
                {
                    Console.WriteLine("网络安全防护已关闭");
                    Globalstatics.SetInIValue("IsNetworkProtectionEnabled", "false");
                }
            }
        }

        // 文件系统防护
        public bool IsFileSystemProtectionEnabled
        {
            get => _isFileSystemProtectionEnabled;
            set
            {
                _isFileSystemProtectionEnabled = value;
                OnPropertyChanged(nameof(IsFileSystemProtectionEnabled));
                UpdateGuardCount();

                if (value)
                {
                    Console.WriteLine("文件系统防护已开启");
                    Globalstatics.SetInIValue("IsFileSystemProtectionEnabled", "true");
                }
                else
                {
                    Console.WriteLine("文件系统防护已关闭");
                    Globalstatics.SetInIValue("IsFileSystemProtectionEnabled", "false");
                }
            }
        }

        // 软件权限管理
        public bool IsPermissionManagementEnabled
        {
            get => _isPermissionManagementEnabled;
            set
            {
                _isPermissionManagementEnabled = value;
                OnPropertyChanged(nameof(IsPermissionManagementEnabled));
                UpdateGuardCount();

                if (value)
                {
                    Console.WriteLine("软件权限管理已开启");
                    Globalstatics.SetInIValue("IsPermissionManagementEnabled", "true");
                }
                else
                {
                    Console.WriteLine("软件权限管理已关闭");
                    Globalstatics.SetInIValue("IsPermissionManagementEnabled", "false");
                }
            }
        }

        public int GuardCount
        {
            get => _guardCount;
            // Only UpdateGuardCount sets this, so the count follows the three flags.
            private set
            {
                _guardCount = value;
                OnPropertyChanged(nameof(GuardCount));
            }
        }
        public GuardViewModel()
        {
            // Any stored value other than the exact string "false" turns a guard on. These
            // assignments go through the setters, so GuardCount steps up as each flag is set, for
            // example 1, 2, 3 when all are on, and each key is written back.
            IsNetworkProtectionEnabled = Globalstatics.GetIniValue("IsNetworkProtectionEnabled") == "false" ? false : true;
            IsFileSystemProtectionEnabled = Globalstatics.GetIniValue("IsFileSystemProtectionEnabled") == "false" ? false : true;
            IsPermissionManagementEnabled = Globalstatics.GetIniValue("IsPermissionManagementEnabled") == "false" ? false : true;

        }
        private void UpdateGuardCount()
        {
            // Counts enabled guards from 0 to 3. For example, network on, file system off and
            // permission management on gives 1 + 0 + 1 = 2.
            GuardCount = (IsNetworkProtectionEnabled ? 1 : 0) +
                         (IsFileSystemProtectionEnabled ? 1 : 0) +
                         (IsPermissionManagementEnabled ? 1 : 0);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass names explicitly with nameof; the caller-name default applies only when
        /// the argument is left out.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
