/*
 * Code-behind that turns the selections in two lists into sized entries for the view model.
 * Whenever a box in qingLiList changes, QingLiViewModel.data1 is cleared and rebuilt from every
 * item whose IsSelected is set. The MoveFilesList handlers do the same for
 * QingLiViewModel.dataMove. Each rebuilt Item holds the row's fileType as an int and a size parsed
 * from the display string typeSize, with values containing G scaled by 1024 into the other unit.
 */
using QuaveTro.CPanSouShen.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaveTro.CPanSouShen.Views
{
    /// <summary>
    /// QingLi.xaml 的交互逻辑
    /// </summary>
    public partial class QingLi : UserControl
    {
        public QingLi()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void chk(object sender, RoutedEventArgs e)
        {

            // Rebuilding from scratch, instead of adding or removing the one changed row, keeps
            // the list equal to the current selection flags with no duplicates.
            QingLiViewModel.data1.Clear();
            foreach (var item in qingLiList.Items)
            {
                // Every item in the list must be a filesTypeSize; any other item makes the cast
                // null, and this line throws.
                if ((item as Models.filesTypeSize).IsSelected)
                {
                    double size;
                    string tempa = (item as Models.filesTypeSize).typeSize;
                    if (tempa.Contains("G"))
                    {
                        size = Convert.ToDouble(tempa.Substring(0, tempa.Length - 1)) * 1024;
                    }
                    else
                    {
                        size = Convert.ToDouble(tempa.Substring(0, tempa.Length - 2));

                    }
                    // fileType goes through Convert.ToInt32, so it must hold an integer value or
                    // numeric text.
                    QingLiViewModel.data1.Add(new Item { fileType = Convert.ToInt32((item as Models.filesTypeSize).fileType), size = size });
                }
            }

        }

        private void unchk(object sender, RoutedEventArgs e)
        {
            // Same rebuild as chk. Both events recompute the whole list, so it does not matter
            // which box changed.
            QingLiViewModel.data1.Clear();
            foreach (var item in qingLiList.Items)
            {
                if ((item as Models.filesTypeSize).IsSelected)
                {
                    double size;
                    string tempa = (item as Models.filesTypeSize).typeSize;
                    if (tempa.Contains("G"))
                    {
                        size = Convert.ToDouble(tempa.Substring(0, tempa.Length - 1)) * 1024;
                    }
                    else
                    {
                        size = Convert.ToDouble(tempa.Substring(0, tempa.Length - 2));

                    }
                    QingLiViewModel.data1.Add(new Item { fileType = Convert.ToInt32((item as Models.filesTypeSize).fileType), size = size });
                }
            }

        }

        #region 搬家

        private void chkMove(object sender, RoutedEventArgs e)
        {

            // Mirrors chk for the move list but writes to dataMove instead of data1, so the two
            // selections stay independent.
            QingLiViewModel.dataMove.Clear();
            foreach (var item in MoveFilesList.Items)
            {
                if ((item as Models.filesTypeSize).IsSelected)
                {
                    double size;
                    string tempa = (item as Models.filesTypeSize).typeSize;
                    if (tempa.Contains("G"))
                    {
                        size = Convert.ToDouble(tempa.Substring(0, tempa.Length - 1)) * 1024;
                    }
                    else
                    {
                        size = Convert.ToDouble(tempa.Substring(0, tempa.Length - 2));

                    }
                    QingLiViewModel.dataMove.Add(new Item { fileType = Convert.ToInt32((item as Models.filesTypeSize).fileType), size = size });
                }
            }

        }

        private void unchkMove(object sender, RoutedEventArgs e)
        {
            // Same rebuild as chkMove, run when a box is unchecked.
            QingLiViewModel.dataMove.Clear();
            foreach (var item in MoveFilesList.Items)
            {
                if ((item as Models.filesTypeSize).IsSelected)
                {
                    double size;
                    string tempa = (item as Models.filesTypeSize).typeSize;
                    if (tempa.Contains("G"))
                    {
                        size = Convert.ToDouble(tempa.Substring(0, tempa.Length - 1)) * 1024;
                    }
                    else
                    {
                        size = Convert.ToDouble(tempa.Substring(0, tempa.Length - 2));

                    }
                    QingLiViewModel.dataMove.Add(new Item { fileType = Convert.ToInt32((item as Models.filesTypeSize).fileType), size = size });
                }
            }

        }
        #endregion

    }
}
