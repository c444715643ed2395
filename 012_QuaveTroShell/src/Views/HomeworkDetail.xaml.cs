/*
 * Shows one homework item in its own window: the title in a text block and the item's Remark,
 * treated as HTML, in an embedded Chromium browser. The window also has maximize/restore, close
 * and title-bar drag handlers.
 */
using System.Windows;
using System.Windows.Input;
using CefSharp;                       // CefSharp 核心命名空间
using CefSharp.Wpf;                   // ChromiumWebBrowser 控件命名空间
using QuaveTro.Infrastructure.Models;

namespace QuaveTro.Shell.Views
{
    public partial class HomeworkDetail : Window
    {
        public HomeworkDetail(HomeworkItem item)
        {
            InitializeComponent();
            // A null Title shows as empty text.
            TitleTextBlock.Text = item.Title ?? "";
            // A null Remark interpolates as an empty string, giving a blank page body.
            LoadHtmlContent(item.Remark);
        }

        /// <summary>
        /// 把后端返回的 HTML 用 LoadHtml 方法直接加载进 ChromiumWebBrowser
        /// </summary>
        /// <param name="rawHtml">后端返回的原始 HTML 字符串</param>
        private void LoadHtmlContent(string rawHtml)
        {
            // 包裹 <meta> 等标签，确保编码为 UTF-8
            string fullHtml = $@"
            <html>
            <head>
                <meta charset='utf-8'>
            </head>
            <body>{rawHtml}</body>
            </html>";

            // 调用 LoadHtml 加载 HTML 内容
            MyBrowser.LoadHtml(fullHtml, false);
        }

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Normal, including Minimized, falls to the else branch and
            // returns to Normal.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
                // 进入全屏
            }
            else
            {
                this.WindowState = WindowState.Normal;
                // 退出全屏
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // 关闭当前窗体
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check guards that call.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
