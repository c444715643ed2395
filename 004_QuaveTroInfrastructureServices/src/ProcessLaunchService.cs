/*
 * Starts an external program with optional arguments and swallows any start failure, writing it to
 * the console and the log instead of throwing to the caller.
 */
using System;
using System.Diagnostics;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    public class ProcessLaunchService
    {
        public static void LaunchProcess(string processPath, string arguments = null)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = processPath,
                Arguments = arguments
            };
            try
            {
                // The returned Process is discarded, so callers get no handle, exit code or way to
                // wait.
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine("启动进程异常: " + ex);
                LogerHelper.Error("启动时事转播UI进程异常: " + ex);
            }
        }
    }
}
