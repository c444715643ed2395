/*
 * Code-behind for a file list in which each row's checkbox carries a FileParamenter in its Tag.
 * Checking or unchecking a row adds or removes that file's Name in the shared
 * MoveFilesMsg.FileCheckPathtem list, which is how the selection leaves this view. Select-all and
 * clear-all find every checkbox named ItemCheck under tchuangList in the visual tree and set
 * IsChecked, which raises the same Checked and Unchecked events as a click. Mouse handlers show
 * the PathMsg text block whose Tag matches the hovered element, and hide all of them again.
 */
using QuaveTro.Infrastructure.Models;
using QuaveTro.CPanSouShen.WorkControl;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace QuaveTro.CPanSouShen.Views
{
    /// <summary>
    /// FilesShow.xaml 的交互逻辑
    /// </summary>
    public partial class FilesShow : UserControl
    {
        public FilesShow()
        {
            InitializeComponent();
        }

        private void BtnClick(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

            CheckBox checkbox = (CheckBox)sender;
            FileParamenter filemsg = (FileParamenter)checkbox.Tag;
            // The list starts empty each time the dialog opens (FilesShowViewModel), so each path
            // is added once.
            WorkControl.MoveFilesMsg.FileCheckPathtem.Add(filemsg.Name);
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

            CheckBox checkbox = (CheckBox)sender;
            FileParamenter filemsg = (FileParamenter)checkbox.Tag;
            // List.Remove drops only the first matching entry, and a name that is not in the list
            // is ignored.
            WorkControl.MoveFilesMsg.FileCheckPathtem.Remove(filemsg.Name);
        }
        private void unSelectAll(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked to a value it already has raises no event, so boxes that are
            // already cleared remove nothing. Only boxes that currently exist in the visual tree
            // are found.
            foreach (var box in FindChildren<CheckBox>(tchuangList, "ItemCheck")) box.IsChecked = false;
        }

        private void selcetAll(object sender, RoutedEventArgs e)
        {
            // Boxes that are already checked raise no Checked event, so no name is added a second
            // time from here.
            foreach (var box in FindChildren<CheckBox>(tchuangList, "ItemCheck")) box.IsChecked = true;
        }

        private void showMsg(object sender, MouseEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button != null)
            {
                // 获取Button的Tag属性值
                string buttonTag = button.Tag as string;
                // Matching uses string equality on Tag. A sender with no string Tag matches the
                // first PathMsg whose Tag is also null or not a string.
                TextBlock textBlock = FindChild<TextBlock>(tchuangList, "PathMsg", tb => tb.Tag as string == buttonTag);
                if (textBlock != null)
                {
                    textBlock.Visibility = Visibility.Visible;

                }
            }
        }

        private void UnshowMsg(object sender, MouseEventArgs e)
        {
            List<TextBlock> textBlocks = FindChildren<TextBlock>(tchuangList, "PathMsg");

            // 遍历子集合
            foreach (var textBlock in textBlocks)
            {
                // Hidden keeps each text block's layout space, so rows do not shift when the
                // messages are hidden.
                textBlock.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// 通过递归树查找一个依赖对象是某类型中的特定元素
        /// </summary>
        /// <typeparam name="T">源类型</typeparam>
        /// <param name="parent">待查找依赖关系树</param>
        /// <param name="childName">待查找元素名称</param>
        /// <param name="condition">条件,为null仅根据名称查找</param>
        /// <returns>存在则返回第一个符合条件元素,否则返回null</returns>
        public static T FindChild<T>(DependencyObject parent, string childName, Func<T, bool> condition = null)
            where T : FrameworkElement
        {
            if (parent == null) return null;
            // The search is depth-first and pre-order: each child is tested before its own
            // subtree, and the first hit ends the search.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                // A child that is not a FrameworkElement is skipped together with everything
                // beneath it.
                if (child == null) continue;
                var childType = child as T;
                // A null or empty childName matches any name, so only the type and the condition
                // filter the result.
                if (childType != null && (string.IsNullOrEmpty(childName) || child.Name == childName) && (condition == null || condition(childType)))
                {
                    return childType;
                }
                //递归查找每个子依赖对象,上述条件不满足则以每个子任务再次进行查找,找到返回
                var result = FindChild<T>(child, childName, condition);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
        private List<T> FindChildren<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            var result = new List<T>();

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // Every match is kept and the search still descends into it, so nested matches are
                // included, in pre-order.
                if (child is T t && (child as FrameworkElement)?.Name == childName)
                {
                    result.Add(t);
                }

                // 递归查找子元素
                result.AddRange(FindChildren<T>(child, childName));
            }

            return result;
        }
    }
}
