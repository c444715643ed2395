using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace QuaveTro.BingDuChaSha.Views
{
    /// <summary>
    /// UPanVirusDetectOutcome.xaml 的交互逻辑
    /// </summary>
    public partial class UPanVirusDetectOutcome : UserControl
    {

        public UPanVirusDetectOutcome()
        {
            InitializeComponent();

          List<TodoItem> todoList = new List<TodoItem>();
                todoList.Add(new TodoItem { Title = "host.exe"});
                todoList.Add(new TodoItem { Title = "qqadr.exe" });
                todoList.Add(new TodoItem { Title = "123z.erx" });
                // Must run after InitializeComponent, which creates tchuangList.
                tchuangList.ItemsSource = todoList;
            
        }
        public class TodoItem
        {
            public string Title { get; set; }
        }
    }
}
