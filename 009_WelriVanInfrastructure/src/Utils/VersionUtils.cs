/*
 * Compares two dotted version strings numerically, returning 1 when remote is newer, -1 when it is
 * older, and 0 when they are equal or either one is not in a supported form.
 */
using System;
using System.Text.RegularExpressions;

namespace WelriVan.Infrastructure.Utils
{
    public static class VersionUtils
    {
        /// <summary>
        /// 对比版本号
        /// </summary>
        public static int CompareVersion(string remoteVersion, string localVersion)
        {
            remoteVersion = remoteVersion.TrimStart('V', 'v');
            localVersion = localVersion.TrimStart('V', 'v');

            if (!IsValidNewVersion(remoteVersion) || !IsValidNewVersion(localVersion))
            {
                Console.WriteLine($"版本号格式不兼容，远程: {remoteVersion}，本地: {localVersion}，不做任何动作。");
                return 0;
            }

            string[] remoteParts = remoteVersion.Split('.');
            string[] localParts = localVersion.Split('.');

            for (int i = 0; i < 3; i++)
            {
                int remoteNum = int.Parse(remoteParts[i]);
                int localNum = int.Parse(localParts[i]);

                if (remoteNum > localNum) return 1;
                if (remoteNum < localNum) return -1;
            }

            return 0;
        }

        private static bool IsValidNewVersion(string version)
        {
            // Accepts three or four numeric parts; a part above int.MaxValue still matches here
            // but makes int.Parse throw OverflowException.
            return Regex.IsMatch(version, @"^\d+\.\d+\.\d+(\.\d+)?$");
        }
    }
}
