/*
 * Opens a path with its Windows shell association, printing failures to the console; the class is
 * visible only inside its assembly.
 */
using System;
using System.Diagnostics;

namespace WelriVan.Infrastructure.Utils
{
    class SysAppLauncher
    {
        public static void OpenWithDefaultApplication(string path)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Console.WriteLine("无法打开文件或应用: " + ex.Message);
            }
        }
    }
}
