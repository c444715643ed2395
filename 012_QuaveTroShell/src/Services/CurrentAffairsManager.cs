using System;
using System.Windows;
using QuaveTro.Shell.Views.CurrentAffairs;

namespace QuaveTro.Shell.Services
{
    /// <summary>
    /// Keeps the current-affairs rebroadcast on screen (NewsAffairsWin or VideoAffairsWin): a new rebroadcast replaces
    /// the one before, which is closed (its unlock keypad, owned by it, with it).
    /// </summary>
    public sealed class CurrentAffairsManager
    {
        public static CurrentAffairsManager Instance { get; } = new CurrentAffairsManager();

        private object _window;
        private Action _closeWindow;

        /// <summary>The rebroadcast on screen, or null.</summary>
        public object Current => _window;

        /// <summary>Shows <paramref name="win"/> in place of the rebroadcast on screen.</summary>
        public void Show(Window win)
        {
            win.Closed += (s, e) => Forget(win);
            Replace(win, win.Close);
            win.Show();
        }

        /// <summary>Tracks <paramref name="window"/> as the one on screen and closes the one before.</summary>
        public void Replace(object window, Action close)
        {
            Action closeOld = _closeWindow;
            (_window, _closeWindow) = (window, close);
            closeOld?.Invoke();
        }

        /// <summary>A tracked window has closed.</summary>
        public void Forget(object window)
        {
            if (window == _window) (_window, _closeWindow) = (null, null);
        }

        /// <summary>The keypad is owned by its rebroadcast and closes with it: there is nothing more to track.</summary>
        public void RegisterPasswordWin(PasswordWin win) { }
    }
}
