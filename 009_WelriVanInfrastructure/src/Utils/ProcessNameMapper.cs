/*
 * Turns display names back into executable file names. A JSON object in the namechange file under
 * Constant.CustomFileStorageDir maps original names to new names. The static constructor loads it
 * once and inverts it into a case-insensitive new-to-original lookup. MapToExecutableNames uses
 * that lookup before appending .exe. When the file is missing or unreadable, every name just gets
 * .exe appended.
 */
using WelriVan.Infrastructure.Commons;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace WelriVan.Infrastructure.Utils
{
    public static class ProcessNameMapper
    {
        // 存储 新名 -> 原始名 的字典（用于反向查找）
        private static Dictionary<string, string> _reverseMap;
        private static string NameChangeFilePath = Path.Combine(Constant.CustomFileStorageDir, "namechange");


        static ProcessNameMapper()
        {
            // Runs once, before the class is first used; later edits to the file are not picked
            // up.
            LoadReverseMap();
        }

        private static void LoadReverseMap()
        {
            try
            {
                if (!File.Exists(NameChangeFilePath))
                {
                    _reverseMap = null;
                    return;
                }

                string json = File.ReadAllText(NameChangeFilePath);

                var map = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                if (map == null)
                {
                    _reverseMap = null;
                    return;
                }

                // A null value in the JSON makes the indexer below throw ArgumentNullException,
                // and the catch then drops the whole map.
                _reverseMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var kvp in map)
                {
                    // 如果有重复的 value，后值会覆盖前值（可根据业务需求做特殊处理）
                    _reverseMap[kvp.Value] = kvp.Key;
                }
            }
            catch
            {
                _reverseMap = null; // 读取或解析失败时降级为加 .exe 后缀
            }
        }

        /// <summary>
        /// 将输入的【新名称/修改后的名称】转换为可执行的进程名（自动添加 .exe 后缀）
        /// </summary>
        /// <param name="rawNames">任务中显示的名称列表（如 ["QQ音乐sadsa", "ADS", "11111"]）</param>
        /// <returns>转换后的实际进程/可执行文件名（如 ["qqmusic.exe", "ads.exe", "wxcom8.exe"]）</returns>
        public static List<string> MapToExecutableNames(IEnumerable<string> rawNames)
        {
            // 若读取配置文件失败或配置为空，则回退到基础逻辑：所有名称直接加 .exe
            if (_reverseMap == null)
            {
                return new List<string>(rawNames).ConvertAll(name => name + ".exe");
            }

            List<string> result = new List<string>();
            foreach (var name in rawNames)
            {
                // Example: with {"app1":"Display"} in the file, "display" matches
                // case-insensitively and gives app1.exe, while an unknown "Tool" gives Tool.exe.
                if (_reverseMap.TryGetValue(name, out string originalName))
                {
                    result.Add(originalName + ".exe"); // 找到原名：wxcom -> wxcom.exe
                }
                else
                {
                    result.Add(name + ".exe");       // 未找到：保底追加 .exe
                }
            }

            return result;
        }
    }
}
