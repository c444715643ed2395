using System;
using System.Diagnostics;
using System.IO;

namespace QuaveTro.Tests.Infrastructure
{
    /// <summary>
    /// The commands that the code starts by name (shutdown, powershell.exe) are found first on PATH, in this folder of the
    /// tests, so that no test reaches the machine's own: each is a shell script that a test writes. Set up once, before
    /// any test touches the database (EngineDb). The tests run under Mono on Linux; elsewhere this refuses to start them.
    /// </summary>
    internal static class StandInCommands
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "quavetro-tests-bin");
        /// <summary>One line per restart asked for (DiskMsgHelp.CloseWindow): its arguments.</summary>
        public static readonly string ShutdownLog = Path.Combine(Dir, "shutdown.log");

        static StandInCommands()
        {
            if (Path.DirectorySeparatorChar != '/') throw new PlatformNotSupportedException("the tests run under Mono on Linux, where shutdown is a stand-in");
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("PATH", Dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Write("shutdown", $"echo \"$*\" >> '{ShutdownLog}'");
        }

        /// <summary>Puts a script under this name (it runs with /bin/sh).</summary>
        public static void Write(string name, string script)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
        }
    }
}
