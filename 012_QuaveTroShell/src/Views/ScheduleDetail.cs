/*
 * Shows one day's schedule entries in a window that switches between two views. One view is a list
 * of clickable cards built in code from the items; the other is a detail panel filled from a
 * single item. The constructor sets the title and renders the list. Clicking a card calls
 * ShowDetail, which hides the list scroll viewer and shows the detail panel and back button. The
 * back handler rebuilds the list and hides the button again. Both views read the one _items list
 * kept for the window's lifetime.
 */
using QuaveTro.Infrastructure.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuaveTro.Shell.Views
{
    public partial class ScheduleDetail : Window
    {
        private List<ScheduleItem> _items;

        public ScheduleDetail(string date, List<ScheduleItem> items)
        {
            InitializeComponent();
            TitleTextBlock.Text = $"{date} 日程";
            // A null list becomes an empty one, so the list view renders with no cards instead of
            // failing in the foreach.
            _items = items ?? new List<ScheduleItem>();
            RenderList();
        }

        private void RenderList()
        {
            DetailPanel.Visibility = Visibility.Collapsed;
            HomeworkScrollViewer.Visibility = Visibility.Visible;
            // Clearing first stops a second render, after returning from the detail view, from
            // appending a duplicate set of cards.
            HomeworkListPanel.Children.Clear();

            foreach (var item in _items)
            {
                var border = new Border
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = Brushes.LightGray,
                    Margin = new Thickness(0, 0, 0, 8),
                    Padding = new Thickness(8),
                    CornerRadius = new CornerRadius(4),
                    Background = Brushes.White,
                    Cursor = Cursors.Hand
                };

                var sp = new StackPanel();
                var timeText = new TextBlock
                {
                    Text = $"{item.StartTime} ~ {item.EndTime}",
                    FontWeight = FontWeights.Bold,
                    Foreground = (Brush)new BrushConverter().ConvertFromString("#1677FF"),
                    FontSize = 14
                };
                var summary = new TextBlock
                {
                    Text = item.Remark,
                    Foreground = Brushes.Gray,
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    MaxHeight = 40,
                    TextWrapping = TextWrapping.Wrap
                };

                sp.Children.Add(timeText);
                sp.Children.Add(summary);
                border.Child = sp;

                // Since C# 5 each foreach iteration has its own item variable, so each card's
                // lambda opens its own entry rather than the last one.
                border.MouseLeftButtonUp += (s, e) =>
                {
                    ShowDetail(item);
                };

                HomeworkListPanel.Children.Add(border);
            }
        }

        /// <summary>
        /// Only swaps visibility and fills the four detail text blocks; the list panel's cards stay
        /// in place until RenderList clears them.
        /// </summary>
        private void ShowDetail(ScheduleItem item)
        {
            HomeworkScrollViewer.Visibility = Visibility.Collapsed;
            DetailPanel.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Visible;

            TimeText.Text = $"{item.StartTime} ~ {item.EndTime}";
            RemarkText.Text = item.Remark;
            SubjectText.Text = item.Subject;
            TeacherText.Text = item.TeacherName;
        }

        private void BackToList_Click(object sender, RoutedEventArgs e)
        {
            RenderList();
            // RenderList does not touch BackButton, so hiding it here is what returns the window
            // to the list state.
            BackButton.Visibility = Visibility.Collapsed;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
