using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Utils;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using static WelriVan.Infrastructure.Helper.DisableHelper;
using System.IO;


namespace WelriVan.Infrastructure.Services
{
    class DownloadService
    {
        public static async Task<bool> DownloadFileAsync(string url, string fileId, long fileStartSize, string savePath, System.Threading.CancellationToken token)
        {
            string downloadUrl = url + "/" + fileId;
            
            try
            {
                HttpWebRequest request = CreateHttpRequest(downloadUrl, fileStartSize);
                using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
                
                using (Stream responseStream = response.GetResponseStream())
                {
                        // 从响应头获取文件总大小
                        long totalFileSize = GetTotalFileSize(response);
                   
                        // 从服务器返回的请求头信息获取将要下载的文件名称
                        string fileName = GetFileNameFromResponse(response) ?? fileId;

                        FileUtils.EnsureDirectoryExists(savePath);

                        // 保存下载记录到配置文件
                        SaveDownloadRecord(fileId, fileName, totalFileSize);

                        string filePath = Path.Combine(savePath, fileName);

                      
                        return await SaveFileAsync(responseStream, filePath, fileStartSize, totalFileSize, token);
                    
                }
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("下载被终止");
            }
            catch (WebException webEx)
            {
                webEx.Response?.Close();
                Console.WriteLine("网络错误: " + webEx.Message);
            }
            catch (IOException ioEx)
            {
                Console.WriteLine("文件错误: " + ioEx.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("未知错误: " + ex.Message);
            }
            return false;
        }

        private static HttpWebRequest CreateHttpRequest(string url, long fileStart)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AddRange(fileStart);
            request.UserAgent = "Mozilla/5.0 (Linux; Android 5.0; SM-G900P Build/LRX21T) AppleWebKit/537.36 " +
                                "(KHTML, like Gecko) Chrome/73.0.3683.103 Mobile Safari/537.36";
            return request;
        }
        private static long GetTotalFileSize(HttpWebResponse response)
        {
            string responseRangeHeader = response.Headers["Content-Range"];
            string totalSizeStr = responseRangeHeader?.Split('-')[1];
            return totalSizeStr != null ?
                Convert.ToInt64(totalSizeStr.Split('/')[1]) :
                response.ContentLength;
        }

        private static string GetFileNameFromResponse(HttpWebResponse response)
        {
            string contentDisposition = response.Headers["Content-Disposition"];
            if (!string.IsNullOrEmpty(contentDisposition) && contentDisposition.Contains("filename="))
            {
                string rawFileName = StringUtils.HeaderParameterValue(contentDisposition.Substring(contentDisposition.IndexOf("filename=") + 9));
                byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(rawFileName);
                string fileName = Path.GetFileName(Encoding.UTF8.GetString(bytes));
                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                {
                    return null;
                }
                return fileName;
            }
            return null; // 如果没有文件名，应在调用处处理
        }

        // 保存文件信息到配置文件
        public static void SaveDownloadRecord(string fileId, string fileName, long fileTotalSize)
        {
            var upgradeConfig = new UpgradeConfig
            {
                FileId = fileId,
                FileName = fileName,
                TotalBytes = fileTotalSize
            };
            ConfigManager.SaveConfig(upgradeConfig);
            Console.WriteLine("更新包 " + fileName + " 下载信息正在存入配置文件");
        }

        // 保存文件到本地
        private static async Task<bool> SaveFileAsync(Stream responseStream, string filePath, long fileStart, long totalFileSize, System.Threading.CancellationToken token)
        {
            var fileMode = fileStart > 0 ? FileMode.Append : FileMode.Create;
            using (var fileStream = new FileStream(filePath, fileMode, FileAccess.Write, FileShare.None))
            {
                if (fileStart > 0)
                    fileStream.Seek(fileStart, SeekOrigin.Begin);

                byte[] buffer = new byte[8192];
                int bytesRead;
                while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    await fileStream.WriteAsync(buffer, 0, bytesRead, token);
                }
            }

            long downloadedSize = FileUtils.GetFileSize(filePath);
            bool success = downloadedSize == totalFileSize;
            Console.WriteLine(Path.GetFileName(filePath) + " 文件下载" + (success ? "完毕, 并且字节相等" : "完毕，但字节不相等"));
            return success;
        }
    }
}
