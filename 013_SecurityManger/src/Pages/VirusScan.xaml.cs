using System.Windows;
using System.Windows.Controls;

namespace SecurityManger.Pages
{
    /// <summary>
    /// The virus-scan page: the main view model's ScannedFiles, whose checked entries make up
    /// CheckedItemsList. A page in a Frame does not inherit the window's DataContext, so it takes it.
    /// </summary>
    public partial class VirusScan : Page
    {
        private readonly MainViewModel mainViewModel = (MainViewModel)MainWindow.Instance.DataContext;

        public VirusScan()
        {
            InitializeComponent();
            this.DataContext = mainViewModel;
        }

        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            var file = (ScannedFileInfo)box.DataContext;
            mainViewModel.CheckedItemsList.Remove(file);
            if (box.IsChecked == true) mainViewModel.CheckedItemsList.Add(file);
            mainViewModel.UpdateCounts();
        }
    }

    /// <summary>One file the scan reported.</summary>
    public class ScannedFileInfo
    {
        public string FilePath { get; set; }
        public string Threat { get; set; }
        public bool IsChecked { get; set; }
    }
}
