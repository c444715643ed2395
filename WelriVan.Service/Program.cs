using System;
using System.Threading;

namespace WelriVan.Service
{
    internal static class Program
    {
        private static void Main()
        {
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => EngineHost.Stop();
            WaitForUnixSignals(stop);

            EngineHost.Start();
            Console.WriteLine("WelriVan.Service 已启动 (Ctrl+C / SIGTERM 停止)");
            stop.WaitOne();
            EngineHost.Stop();
            Console.WriteLine("WelriVan.Service 已停止");
        }

        /// <summary>
        /// Under Mono, SIGTERM ends the process without ProcessExit: Mono.Posix's UnixSignal (loaded by
        /// name, since the reference assemblies lack it) turns SIGINT and SIGTERM into the stop.
        /// </summary>
        private static void WaitForUnixSignals(ManualResetEvent stop)
        {
            const string posix = ", Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";
            Type signal = Type.GetType("Mono.Unix.UnixSignal" + posix), signum = Type.GetType("Mono.Unix.Native.Signum" + posix);
            if (signal == null || signum == null) return;
            var signals = Array.CreateInstance(signal, 2);
            signals.SetValue(Activator.CreateInstance(signal, Enum.Parse(signum, "SIGINT")), 0);
            signals.SetValue(Activator.CreateInstance(signal, Enum.Parse(signum, "SIGTERM")), 1);
            var waitAny = signal.GetMethod("WaitAny", new[] { signals.GetType() });
            new Thread(() => { waitAny.Invoke(null, new object[] { signals }); stop.Set(); }) { IsBackground = true }.Start();
        }
    }
}
