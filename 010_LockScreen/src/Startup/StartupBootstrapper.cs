/*
 * Startup entry point: it parses the command line into GlobalContext, picks a handler from the
 * resulting operation code and runs it.
 */
using System;
using System.Windows;
using LockScreen.Core;
using LockScreen.Startup.Handlers;

namespace LockScreen.Startup
{
    public class StartupBootstrapper
    {
        public static void Run(string[] args)
        {
            GlobalContext.Current.InitArgs(args);
            IStartupHandler? handler = GetHandler(GlobalContext.Current.OpCode);
            if (handler != null)
            {
                handler.Execute();
            }
            else
            {
                MessageBox.Show("未知的启动指令: " + GlobalContext.Current.OpCode);
                Application.Current.Shutdown();
            }
        }

        private static IStartupHandler? GetHandler(string? opCode)
        {
            // Any code other than LOCK or CONFIG, including null, also gets a LockHandler, so an
            // unknown operation locks the screen.
            switch (opCode?.ToUpper())
            {
                case "LOCK":
                    return new LockHandler();
                case "CONFIG":
                    return new ConfigHandler();
                default:
                    return new LockHandler();
            }
        }
    }
}
