/*
 * Holds the main window's state: four navigation buttons with single-selection logic, and a
 * scanned-file collection that feeds two counters. When a button is checked, the selection logic
 * swaps the button icons and puts the chosen page path in SelectedPage. The constructor builds the
 * buttons, selects the first, then subscribes to their changes. Adding to or removing from
 * ScannedFiles refreshes both counters through UpdateCounts.
 */
using SecurityManger.Pages;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Sockets;

namespace SecurityManger
{
    public class MainViewModel : INotifyPropertyChanged
    {

        public ObservableCollection<RadioButtonViewModel> RadioButtons { get; set; }
        private ObservableCollection<ScannedFileInfo> scannedFiles;
        public ObservableCollection<ScannedFileInfo> ScannedFiles
        {
            get => scannedFiles;
            set
            {
                scannedFiles = value;
                OnPropertyChanged(nameof(ScannedFiles));
            }
        }
        private ObservableCollection<ScannedFileInfo> _checkedItemsList = new ObservableCollection<ScannedFileInfo>();
        /// <summary>
        /// This read-only reference has no change listener, so CheckedItems updates only when
        /// UpdateCounts runs, for instance after a change to ScannedFiles or a direct call.
        /// </summary>
        public ObservableCollection<ScannedFileInfo> CheckedItemsList
        {
            get { return _checkedItemsList; }
        }
        private string _selectedPage;

        public string SelectedPage
        {
            get => _selectedPage;
            set
            {
                _selectedPage = value;
                OnPropertyChanged("SelectedPage");
            }
        }
        private int totalItems;
        private int checkedItems;
        /// <summary>
        /// Read once from Helper.SQLiteHelper.GetOrganizationName when the view model is created;
        /// later assignments raise no change notification.
        /// </summary>
        public string SchoolName { get; set; } = Helper.SQLiteHelper.GetOrganizationName();

        public int TotalItems
        {
            get => totalItems;
            set
            {
                totalItems = value;
                OnPropertyChanged(nameof(TotalItems));
            }
        }

        public int CheckedItems
        {
            get => checkedItems;
            set
            {
                checkedItems = value;
                OnPropertyChanged(nameof(CheckedItems));
            }
        }
        public MainViewModel()
        {
            RadioButtons = new ObservableCollection<RadioButtonViewModel>
            {
                new RadioButtonViewModel
                {
                     DefaultIconSource = "/images/主页(1).svg",
                    SelectedIconSource = "/images/主页(2).svg",
                    IconSource = "/images/主页(2).svg",
                    Text = "安全首页",
                    PageUri = "Controls/MianCrols.xaml"
                },

                new RadioButtonViewModel
                {
                    DefaultIconSource = "/images/防护.svg",
                    SelectedIconSource = "/images/防护(1).svg",
                    IconSource = "/images/防护.svg",
                    Text = "系统防护",
                    PageUri = "Controls/GuardCrols.xaml"
                },
                  new RadioButtonViewModel
                {
                    DefaultIconSource = "/images/查杀.svg",
                    SelectedIconSource = "/images/查杀(1).svg",
                     IconSource = "/images/查杀.svg",
                    Text = "病毒查杀",
                    PageUri = "Pages/VirusScan.xaml"
                },

                   new RadioButtonViewModel
                {
                    DefaultIconSource = "/images/漏洞.svg",
                    SelectedIconSource = "/images/漏洞(1).svg",
                     IconSource = "/images/漏洞.svg",
                    Text = "漏洞扫描",
                    PageUri = "pack://application:,,,/SecurityManger;component/Pages/VulnerabilityScan.xaml"
                },

            };
            // The first button is checked before the handlers are attached, so
            // RadioButton_PropertyChanged does not run for it. SelectedPage and the icons are
            // therefore set by hand here and above.
            RadioButtons[0].IsChecked = true;
            SelectedPage = RadioButtons[0].PageUri;
            foreach (var radio in RadioButtons)
            {
                radio.PropertyChanged += RadioButton_PropertyChanged;
            }
            // 初始化数据集
            ScannedFiles = new ObservableCollection<ScannedFileInfo>();

            // 监听数据集的更新

            ScannedFiles.CollectionChanged += (s, e) => UpdateCounts();
        }

        // 方法：更新总计数和Checked项计数

        public void UpdateCounts()
        {
            // The CollectionChanged handler is attached only to the collection built in the
            // constructor. A collection assigned later through ScannedFiles gets no handler, so
            // its counts change only through explicit calls.
            TotalItems = ScannedFiles.Count;
            CheckedItems = CheckedItemsList.Count;
        }
        private void RadioButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                var selectedButton = sender as RadioButtonViewModel;
                // Only a change to true acts. Unchecking the other buttons below raises IsChecked
                // again on each of them, but with false those calls do nothing, so there is no
                // recursion.
                if (selectedButton.IsChecked)
                {
                    // 更新其他按钮的图标
                    selectedButton.IconSource = selectedButton.SelectedIconSource;
                    SelectedPage = selectedButton.PageUri;
                    foreach (var radio in RadioButtons)
                    {
                        // Example: checking the third button sets its icon to the selected one and
                        // SelectedPage to Pages/VirusScan.xaml. It then resets buttons one, two
                        // and four to their default icons and unchecks them.
                        if (radio != selectedButton)
                        {
                            radio.IconSource = radio.DefaultIconSource;
                            radio.IsChecked = false;
                        }
                    }
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
