using System.Windows;

namespace SecurityManger.Win
{
    /// <summary>The settings dialog: the guard switches page.</summary>
    public partial class SettingWin : Window
    {
        public SettingWin()
        {
            InitializeComponent();
        }
    }
}
