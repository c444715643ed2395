/*
 * Code-behind for the scanning page. It starts the SpinStoryboard resource when the control loads
 * and each time it becomes visible, so the radar animation restarts on each visit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace QuaveTro.DiskCleaner.Views
{
    /// <summary>
    /// DiskCleanerScanningView.xaml 的交互逻辑
    /// </summary>
    public partial class DiskCleanerScanningView : UserControl
    {
        public DiskCleanerScanningView()
        {
            InitializeComponent();

            // 处理界面切换为可见状态时，通过代码开始扫描雷达的动画效果
            this.IsVisibleChanged += (s, e) =>
            {
                // Only a change to visible starts the animation; hiding the page leaves the
                // storyboard as it is.
                if ((bool)e.NewValue)
                {
                    StartSpinAnimation();
                }
            };

            this.Loaded += (s, e) =>
            {
                StartSpinAnimation();
            };
        }

        private void StartSpinAnimation()
        {
            try
            {
                // If the resource is missing or can't begin, the failure is swallowed and the page
                // shows without the animation.
                if (this.FindResource("SpinStoryboard") is Storyboard spinBoard)
                {
                    spinBoard.Begin();
                }
            }
            catch
            {
                // Ignore
            }
        }
    }
}
