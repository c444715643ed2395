using System.Windows;

namespace QuaveTro.Shell.Views
{
    /// <summary>The countdown notice (IsNotice Type 5): its text, target date and days left come from CountDownViewModel.</summary>
    public partial class CountDown : Window
    {
        public CountDown()
        {
            InitializeComponent();
        }
    }
}
