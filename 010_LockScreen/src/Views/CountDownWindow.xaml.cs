/*
 * Shows a seconds countdown before locking. A one-second DispatcherTimer decrements the counter
 * and, when it reaches zero, runs the lock callback and closes the window. The cancel button
 * instead stops the timer, marks the machine as unlocked through LockConfigManager and shuts the
 * application down.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using WelriVan.Infrastructure.Utils;

namespace LockScreen.Views
{
    public partial class CountDownWindow : Window
    {
        private readonly DispatcherTimer _timer;
        private int _remainingSeconds;
        private readonly Action _onConfirmLock;

        public CountDownWindow(int seconds, Action onConfirmLock)
        {
            InitializeComponent();

            _remainingSeconds = seconds;
            _onConfirmLock = onConfirmLock;

            UpdateText();

            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            _remainingSeconds--;
            UpdateText();

            // Example: starting at 3, the window shows 3, 2, 1, 0 and locks about three seconds
            // after opening; the <= test also ends a count that starts at 0 or below on the first
            // tick.
            if (_remainingSeconds <= 0)
            {
                _timer.Stop();
                // The callback runs before Close, so the lock window is opened while this window
                // still exists.
                _onConfirmLock?.Invoke();
                Close();
            }
        }

        private void UpdateText()
        {
            TxtCount.Text = _remainingSeconds.ToString();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            LockConfigManager.SetLocked(false);
            Application.Current.Shutdown();
        }
    }
}
