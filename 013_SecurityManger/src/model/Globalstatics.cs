using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SecurityManger.model
{
    /// <summary>
    /// The guard switches (IsNetworkProtectionEnabled, IsFileSystemProtectionEnabled,
    /// IsPermissionManagementEnabled), kept as key=value lines in an INI file beside the program's
    /// database.
    /// </summary>
    public static class Globalstatics
    {
        private static readonly string IniPath = Path.Combine(@"C:\MG\PCJK\Data", "SecurityManger.ini");

        /// <summary>
        /// The stored text, or null when the file or the key is missing (callers count anything but
        /// "false" as on).
        /// </summary>
        public static string GetIniValue(string key)
        {
            if (!File.Exists(IniPath)) return null;
            var line = File.ReadAllLines(IniPath).FirstOrDefault(l => l.Split('=')[0].Trim() == key);
            return line?.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>Replaces the key's line, or adds it (a new file starts with the [Guard] section).</summary>
        public static void SetInIValue(string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(IniPath));
            var lines = File.Exists(IniPath) ? File.ReadAllLines(IniPath).ToList() : new List<string> { "[Guard]" };
            int i = lines.FindIndex(l => l.Split('=')[0].Trim() == key);
            if (i < 0) lines.Add(key + "=" + value); else lines[i] = key + "=" + value;
            File.WriteAllLines(IniPath, lines);
        }
    }
}
