/*
 * Shows text passed at start-up in a rich text box and lets the user copy it as plain text to the
 * system clipboard. The string constructor stores the text in StartupParameter, and Window_Loaded
 * puts it in as one paragraph. With no text, the XAML's default content stays. Both a successful
 * copy and a failed one end with the window closing.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace QuaveTro.Shell.Views
{
    /// <summary>
    /// CloudClipboardWin.xaml 的交互逻辑
    /// </summary>
    public partial class CloudClipboardWin : Window
    {
        // 启动参数属性
        public string StartupParameter { get; set; }

        public CloudClipboardWin()
        {
            InitializeComponent();
        }

        // 构造函数：支持传递参数
        public CloudClipboardWin(string content) : this()
        {
            // The parameter is only read in Window_Loaded, so setting it after the window has
            // loaded does not change the shown text.
            StartupParameter = content;
        }

        // 窗口加载完成事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 如果启动参数不为空，则将其显示到富文本框中
            if (!string.IsNullOrEmpty(StartupParameter))
            {
                // 清空默认内容
                ClipboardContentRichTextBox.Document.Blocks.Clear();

                // 创建一个段落并添加文本
                Paragraph paragraph = new Paragraph(new Run(StartupParameter));
                ClipboardContentRichTextBox.Document.Blocks.Add(paragraph);
            }
        }

        // 鼠标左键按下事件：拖放窗口
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // 拖动窗口
                this.DragMove();
            }
        }

        // "复制" 按钮点击事件
        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 获取富文本框中的纯文本内容（去掉富文本格式）
                TextRange textRange = new TextRange(ClipboardContentRichTextBox.Document.ContentStart, ClipboardContentRichTextBox.Document.ContentEnd);
                // Trim drops the line break that the last paragraph adds to TextRange.Text.
                string plainText = textRange.Text.Trim();

                // 如果内容不为空，则复制到剪贴板
                if (!string.IsNullOrEmpty(plainText))
                {
                    // When the text is empty nothing is written, and the success message below
                    // still follows.
                    System.Windows.Clipboard.SetText(plainText);
                }

                // 显示成功提示
                MessageBox.Show("复制成功！", "QuaveTro", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"复制失败: {ex.Message}", "QuaveTro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The window closes after both success and failure, once the message box is
                // dismissed.
                Close();
            }
        }

        // "关闭" 按钮点击事件
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
