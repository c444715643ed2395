using System;
using System.Windows;
using QuaveTro.Shell.Views.CurrentAffairs;

namespace QuaveTro.Shell.Services
{
    /// <summary>
    /// Keeps the current-affairs rebroadcast on screen (NewsAffairsWin or VideoAffairsWin) and its unlock keypad: a new
    /// rebroadcast replaces the one before, which is closed (its keypad, owned by it, with it).
    /// </summary>
    public sealed class CurrentAffairsManager
    {
        public static CurrentAffairsManager Instance { get; } = new CurrentAffairsManager();

        private object _window, _passwordWin;
        private Action _closeWindow;

        /// <summary>The rebroadcast on screen, or null.</summary>
        public object Current => _window;

        /// <summary>Its unlock keypad while one is open, or null.</summary>
        public object PasswordWin => _passwordWin;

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
            (_window, _closeWindow, _passwordWin) = (window, close, null);
            closeOld?.Invoke();
        }

        /// <summary>A tracked window (or keypad) has closed.</summary>
        public void Forget(object window)
        {
            if (window == _window) (_window, _closeWindow, _passwordWin) = (null, null, null);
            if (window == _passwordWin) _passwordWin = null;
        }

        public void RegisterPasswordWin(PasswordWin win)
        {
            _passwordWin = win;
            win.Closed += (s, e) => Forget(win);
        }
    }
}
