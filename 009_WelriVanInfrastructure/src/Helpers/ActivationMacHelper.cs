/*
 * Finds this machine's network adapter MAC addresses and picks one of them for activation.
 * GetFilteredMacs first asks WMI's MSFT_NetAdapter class for physical, non-USB adapters whose
 * description holds no excluded keyword. Only if that yields nothing does it parse ipconfig /all
 * output instead. GetActivationMac then picks an entry by its position in that list, so the order
 * in which adapters are enumerated decides the result. GetPrimaryMac chains both steps and returns
 * the choice in upper case with colons, or null when no address survives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;

namespace WelriVan.Infrastructure.Helpers
{
    public static class ActivationMacHelper
    {
        /// <summary>
        /// At this many addresses or more, GetActivationMac takes the second to last entry instead
        /// of the last.
        /// </summary>
        private const int MinimumMacCountForActivation = 3;

        // 排除列表
        private static readonly HashSet<string> _excludeKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Virtual", "USB", "Bluetooth", "Tunnel", "VPN", "VMware", "Loopback", "Pseudo", "isatap", "蓝牙", "虚拟"
        };

        /// <summary>
        /// Returns null when no address is found; otherwise the dash form becomes colons, e.g.
        /// AA-BB-CC-DD-EE-FF becomes AA:BB:CC:DD:EE:FF.
        /// </summary>
        public static string GetPrimaryMac()
        {
            // 获取有效 MAC 列表
            var macs = GetFilteredMacs();

            // 按激活规则选取 MAC
            string primaryMac = GetActivationMac(macs);

            // 返回格式统一（可选）
            return primaryMac?.Replace('-', ':').ToUpperInvariant();
        }

        public static List<string> GetFilteredMacs()
        {
            // A WMI failure and an empty WMI result both fall through to ipconfig; a non-empty WMI
            // list is returned as is, even with one entry.
            var list = GetMacsFromWmi();
            if (list != null && list.Count > 0)
                return list;

            return GetMacsFromIpConfig();
        }

        private static List<string> GetMacsFromWmi()
        {
            var macs = new List<string>();

            try
            {
                // Queries every adapter in the local ROOT\StandardCimv2 namespace; each filter
                // below skips an adapter with continue.
                using (var searcher = new ManagementObjectSearcher(@"\\.\ROOT\StandardCimv2", "SELECT * FROM MSFT_NetAdapter"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // An adapter whose HardwareInterface value is missing, null or not
                        // convertible is skipped too, not only one reporting false.
                        if (!TryGetBool(obj, "HardwareInterface", out var isHardware) || !isHardware)
                            continue;

                        // A missing Virtual value keeps the adapter; only an explicit true drops
                        // it.
                        if (TryGetBool(obj, "Virtual", out var isVirtual) && isVirtual)
                            continue;

                        // GetString yields an empty string for a missing property, so StartsWith
                        // and IndexOf never receive null.
                        var pnp = GetString(obj, "PnPDeviceID");
                        if (pnp.StartsWith("USB", StringComparison.OrdinalIgnoreCase))
                            continue;

                        var description = GetString(obj, "InterfaceDescription");
                        if (_excludeKeywords.Any(k => description.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0))
                            continue;

                        // Values that NormalizeMac rejects come back empty and are skipped;
                        // duplicates are compared ignoring case.
                        var mac = NormalizeMac(GetString(obj, "PermanentAddress"));
                        if (mac.Length > 0 && !macs.Contains(mac, StringComparer.OrdinalIgnoreCase))
                            macs.Add(mac);
                    }
                }
            }
            catch
            {
                // Any exception discards the addresses gathered so far and reports an empty list,
                // which sends GetFilteredMacs to the ipconfig path.
                return new List<string>();
            }

            return macs;
        }

        private static List<string> GetMacsFromIpConfig()
        {
            var result = new List<string>();
            // The parser below matches the English labels Description and Physical Address; the
            // command sets console code page 437 before ipconfig runs.
            var raw = ExecuteCmd("chcp 437 && ipconfig /all");

            // Holds the description of the adapter block being read; a Physical Address line seen
            // before any Description line is ignored.
            string currentDesc = null;
            foreach (var rawLine in raw.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()))
            {
                if (rawLine.StartsWith("Description", StringComparison.OrdinalIgnoreCase))
                {
                    // Splits only at the first colon so the text after the label stays whole, e.g.
                    // "Description . . . : Wired Adapter" gives "Wired Adapter".
                    currentDesc = rawLine.Split(new[] { ':' }, 2).LastOrDefault()?.Trim();
                }
                else if (rawLine.StartsWith("Physical Address", StringComparison.OrdinalIgnoreCase) && currentDesc != null)
                {
                    // This path has no hardware, virtual or USB check; only the keyword list
                    // filters adapters.
                    if (_excludeKeywords.Any(k => currentDesc.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0))
                        continue;

                    // Accepts only six dash-separated hex pairs; a line using any other separator
                    // does not match and is skipped.
                    var match = Regex.Match(rawLine, @"([0-9A-F]{2}(-[0-9A-F]{2}){5})", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        var mac = match.Value.ToUpper();
                        if (!result.Contains(mac)) result.Add(mac);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps only hex digits, so "AA:bb-CC.dd ee ff" and "aabbccddeeff" both give
        /// AA-BB-CC-DD-EE-FF. The result is empty for blank input, for anything other than exactly
        /// 12 hex digits, and for an all-zero value.
        /// </summary>
        private static string NormalizeMac(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return string.Empty;
            var sb = new StringBuilder(12);
            foreach (var ch in raw)
                if ((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F'))
                    sb.Append(char.ToUpperInvariant(ch));
            if (sb.Length != 12) return string.Empty;

            var normalized = sb.ToString();
            if (normalized.All(c => c == '0')) return string.Empty;

            return string.Join("-", Enumerable.Range(0, 6).Select(i => normalized.Substring(i * 2, 2)));
        }

        private static string GetString(ManagementBaseObject obj, string propertyName)
        {
            // Missing or null properties and lookup exceptions all become an empty string.
            try { return obj[propertyName]?.ToString() ?? string.Empty; }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Returns true only when the property exists, is not null and converts with
        /// Convert.ToBoolean; in every other case value stays false.
        /// </summary>
        private static bool TryGetBool(ManagementBaseObject obj, string propertyName, out bool value)
        {
            value = false;
            try
            {
                var v = obj[propertyName];
                if (v == null) return false;
                value = Convert.ToBoolean(v);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// 根据 OutMac 逻辑获取激活码
        /// </summary>
        public static string GetActivationMac(List<string> macList)
        {
            // Null or empty input gives null. Otherwise three or more entries give the second to
            // last and fewer give the last: [A,B,C,D] yields C, [A,B] yields B, [A] yields A.
            if (macList == null || macList.Count == 0)
                return null;

            // outMac 逻辑
            if (macList.Count >= MinimumMacCountForActivation)
                return macList[macList.Count - 2];
            else
                return macList.Last();
        }

        /// <summary>
        /// Runs the command through cmd /c without a window and blocks until its standard output
        /// ends; standard error is not captured.
        /// </summary>
        private static string ExecuteCmd(string command)
        {
            var psi = new ProcessStartInfo("cmd.exe", "/c " + command)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var proc = Process.Start(psi))
                return proc.StandardOutput.ReadToEnd();
        }
    }
}
