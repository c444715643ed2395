/*
 * Holds one navigation button's bindable state: text, target page URI, checked flag and the icon
 * currently shown. MainViewModel picks that icon from the default and selected icon paths.
 */
using System.ComponentModel;

namespace SecurityManger
{
    public class RadioButtonViewModel : INotifyPropertyChanged
    {
        private string _iconSource;
        private string _text;
        private bool _isChecked;

        private string _pageUri; // 页面URI属性

        // 默认图标路径
        public string DefaultIconSource { get; set; }

        // 选中时的图标路径
        public string SelectedIconSource { get; set; }

        // 当前图标路径
        public string IconSource
        {
            // DefaultIconSource and SelectedIconSource raise no notification, so editing them
            // changes the display only once IconSource is assigned again.
            get => _iconSource;
            set
            {
                _iconSource = value;
                OnPropertyChanged("IconSource");
            }
        }

        // 按钮文本
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        // 按钮是否被选中
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Each setter here raises PropertyChanged on every assignment, even with an
                // unchanged value. MainViewModel relies on the IsChecked notification to run its
                // selection logic.
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        // 页面URI，用于导航
        public string PageUri
        {
            get => _pageUri;
            set
            {
                _pageUri = value;
                OnPropertyChanged("PageUri");
            }
        }

        // 属性变化通知
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
