/*
 * Handles the LOCK operation: it shows the lock window at once, or first runs a countdown window
 * when a positive "-delay" is given without "-force".
 */
using LockScreen.Core;
using LockScreen.Views;

namespace LockScreen.Startup.Handlers
{
    public class LockHandler : IStartupHandler
    {
        public void Execute()
        {
            // A missing or non-numeric delay falls back to 0, which skips the countdown.
            var delay = GlobalContext.Current.GetArg<int>("delay", 0);
            if (!GlobalContext.Current.HasArg("force") && delay > 0)
            {
                CountDownWindow window = new CountDownWindow(delay, () =>
                {
                    OpenLockScreen();
                });
                window.Show();
                return;
            }
            OpenLockScreen();
        }

        private void OpenLockScreen()
        {
            WindowSuoPing win = new WindowSuoPing();
            win.Show();
        }
    }
}
