/*
 * Keeps the application to one running instance. At startup it tries to take ownership of a
 * system-wide named mutex and shuts down if another process already holds it. On exit it releases
 * the mutex only when this instance owns it, then closes the handle.
 */
using System.Threading;
using System.Windows;

namespace SecurityManger
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private Mutex mutex;
        private bool ownsMutex;
        public App()
        {
            this.Startup += new StartupEventHandler(App_Startup);
        }
        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            // 创建一个唯一的命名互斥体
            mutex = new Mutex(true, "SecurityManger", out createdNew);
            ownsMutex = createdNew;

            if (!createdNew)
            {
                // 如果互斥体已经存在，说明程序已在运行，关闭当前实例
                Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // 程序退出时释放互斥体
            if (ownsMutex)
            {
                mutex?.ReleaseMutex();
            }
            mutex?.Close();

            base.OnExit(e);
        }
    }

}
