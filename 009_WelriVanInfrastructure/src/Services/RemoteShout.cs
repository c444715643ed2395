using System;
using System.IO;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// 远程喊话
    /// </summary>
    public class RemoteShout
    {
        /// <summary>
        /// 把 Base64 音频写成 targetFolder\fileName（覆盖旧文件）
        /// </summary>
        public static void Base64ToMP3(string base64, string fileName, string targetFolder)
        {
            File.WriteAllBytes(Path.Combine(targetFolder, fileName), Convert.FromBase64String(base64));
        }
    }
}
