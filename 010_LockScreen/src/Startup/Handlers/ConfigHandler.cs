/*
 * Handles the CONFIG operation code by showing a message box and nothing else.
 */
using System.Windows;

namespace LockScreen.Startup.Handlers
{
    public class ConfigHandler : IStartupHandler
    {
        public void Execute()
        {
            MessageBox.Show("进入配置模式");
        }
    }
}
