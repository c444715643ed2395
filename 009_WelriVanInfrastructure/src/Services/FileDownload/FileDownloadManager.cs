/*
 * Downloads files by id from the API into a per-category folder, resumes partial files with HTTP
 * Range requests and records progress in the SQLite table FileDownloadRecord. Callers go through
 * GetOrDownloadFileAsync, which shares one task per fileId through _inFlightDownloads. That task
 * runs ExecuteDownloadAsync, which retries DownloadInternalAsync up to three times and marks the
 * record unfinished if every attempt fails. DownloadInternalAsync uses the table and the folder to
 * decide whether to return an existing file, append to a partial one or start over, then streams
 * the body and saves a finished record. Table access is serialized on the static DbLock, and
 * RestoreUnfinishedDownloadsAsync restarts rows still marked 'NO'.
 */
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Utils;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WelriVan.Infrastructure.Services.FileDownload
{
    /// <summary>
    /// 音频/图片文件下载管理器
    /// 保持与存量文件名兼容，支持文件 ID 去重缓存
    /// </summary>
    public class FileDownloadManager
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so all callers share one in-flight
        /// map.
        /// </summary>
        public static FileDownloadManager Instance { get; } = new FileDownloadManager();

        /// <summary>
        /// Static lock held around each FileDownloadRecord query and write in this class, so one
        /// thread's check-then-insert or update cannot interleave with another's.
        /// </summary>
        private static readonly object DbLock = new object();
        private const string LogPrefix = "[文件下载]";

        /// <summary>
        /// Maps fileId to its running download task; ExecuteDownloadAsync removes the entry in its
        /// finally block.
        /// </summary>
        private readonly ConcurrentDictionary<string, Task<string>> _inFlightDownloads
            = new ConcurrentDictionary<string, Task<string>>();

        private FileDownloadManager() { }

        /// <summary>
        /// 应用启动时，读取数据库中未完成的下载记录并重新发起下载（断点续传）。
        /// </summary>
        public async Task RestoreUnfinishedDownloadsAsync()
        {
            try
            {
                DataTable dt;
                lock (DbLock)
                {
                    // isFinish is stored as the text 'YES' or 'NO', matching what
                    // SaveFileDownloadRecord writes.
                    string sql = "SELECT fileId, category FROM FileDownloadRecord WHERE isFinish = 'NO';";
                    dt = NewSqlHelper.ExecuteQuery(sql);
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    AppLog.Info($"检索到 {dt.Rows.Count} 个未完成的下载任务，开始恢复下载...", LogPrefix);
                    foreach (DataRow row in dt.Rows)
                    {
                        string fileId = row["fileId"]?.ToString();
                        int categoryVal = Convert.ToInt32(row["category"] ?? 0);
                        // The category column holds the enum's integer value, because
                        // SaveFileDownloadRecord writes (int)category.
                        FileCategory category = (FileCategory)categoryVal;

                        if (!string.IsNullOrEmpty(fileId))
                        {
                            // Each restart runs on the thread pool and is not awaited, so this
                            // method returns once the tasks are launched. Failures are logged and
                            // recorded by ExecuteDownloadAsync rather than surfaced here.
                            _ = Task.Run(() => GetOrDownloadFileAsync(fileId, category));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("恢复未完成下载任务异常: " + ex.Message, ex, LogPrefix);
            }
        }

        /// <summary>
        /// 以异步方式获取文件路径（优先使用本地缓存支持断点续传，若无则以异步方式请求下载）
        /// </summary>
        public Task<string> GetOrDownloadFileAsync(string fileId, FileCategory category = FileCategory.Runtime, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Whitespace-only ids are rejected too, and the exception is thrown directly rather
            // than through the returned task.
            if (string.IsNullOrWhiteSpace(fileId))
            {
                throw new ArgumentException("fileId cannot be null or empty", nameof(fileId));
            }

            // 尝试根据 fileId 合并和保护并发请求。
            // 如果同一个 fileId 并发下载，只发一个 HTTP 请求并在内存层面排队。
            lock (_inFlightDownloads)
            {
                // The factory runs only when the fileId has no entry, so concurrent callers for
                // the same id get the same task and one HTTP download. That task uses the category
                // and token of the caller that created it; later callers' category and
                // cancellation token are not applied.
                return _inFlightDownloads.GetOrAdd(fileId, id => ExecuteDownloadAsync(id, category,cancellationToken));
            }
        }

        private async Task<string> ExecuteDownloadAsync(string fileId, FileCategory category,
            CancellationToken cancellationToken)
        {
            try
            {
                // 加入最大重试次数 3 次，带指数退避策略
                return await DownloadInternalWithRetryAsync(fileId, category, cancellationToken);
            }
            catch (Exception ex)
            {
                // 重试无效后，写入未成功标记（isFinish = 'NO'），以便下次启动可继续断点续传。
                AppLog.Error("下载失败 (已用尽重试机会): fileId=" + fileId + ", error=" + ex.Message, ex, LogPrefix);
                // Null names and 0 bytes make the update's COALESCE and CASE keep the stored
                // fileName and totalBytes, so only isFinish ('NO'), category and updatedAt change.
                // When no row exists, a row with null names is inserted.
                SaveFileDownloadRecord(fileId, null, null, category, 0L, "NO");
                // Rethrowing faults the shared task, so every caller awaiting this fileId sees the
                // failure.
                throw;
            }
            finally
            {
                // 请求完成，无论成功或失败，都必须清理正在飞行中的标记，避免任务永久卡住
                _inFlightDownloads.TryRemove(fileId, out _);
            }
        }

        private async Task<string> DownloadInternalWithRetryAsync(string fileId, FileCategory category,
            CancellationToken cancellationToken)
        {
            // Three attempts in total. After the first failure the wait is 1000 ms and after the
            // second 2000 ms. The third failure gets no wait and ends with its exception being
            // thrown.
            int attempt = 0;
            Exception lastException = null;
            while (attempt < 3)
            {
                attempt++;
                try
                {
                    return await DownloadInternalAsync(fileId, category, cancellationToken);
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    AppLog.Warn($"下载尝试 ({attempt}/{3}) 失败: fileId=" + fileId + ", error=" + ex.Message, LogPrefix);
                    if (attempt < 3)
                    {
                        // 指数退避休眠：1 秒, 2 秒, 4 秒...
                        int delayMs = 1000 * (int)Math.Pow(2, attempt - 1);
                        // Because the delay takes the token, a cancelled download stops here with
                        // a cancellation exception instead of retrying.
                        await Task.Delay(delayMs, cancellationToken);
                    }
                }
            }
            throw lastException ?? new Exception("超过最大重试次数: fileId=" + fileId);
        }

        private async Task<string> DownloadInternalAsync(string fileId, FileCategory category,
            CancellationToken cancellationToken)
        {
            // The folder is the lower-cased enum name, e.g. FileCategory.Runtime gives
            // FileStorageDir/runtime. CreateDirectory does nothing if the folder already exists.
            string folder = Path.Combine(Constant.FileStorageDir, category.ToString().ToLower());
            Directory.CreateDirectory(folder);

            // 优先在数据库查询该文件的下载状态
            DataRow existingRow = null;
            lock (DbLock)
            {
                string checkDbSql = "SELECT fileName, isFinish, totalBytes FROM FileDownloadRecord WHERE fileId = @fileId LIMIT 1;";
                // Parameterized lookup; only the first row is used.
                var dt = NewSqlHelper.ExecuteQuery(checkDbSql, new SQLiteParameter("@fileId", fileId));
                if (dt != null && dt.Rows.Count > 0)
                {
                    existingRow = dt.Rows[0];
                }
            }

            // 断点续传逻辑：
            // 1. 检查数据库中是否有该记录且已下载完成 ==> 直接返回本地文件路径
            // 2. 查看本地是否存在部分下载的文件（存量兼容：通过对比文件名中是否包含 fileId 前缀）
            if (existingRow != null)
            {
                string isFinish = existingRow["isFinish"]?.ToString();
                string recordedFileName = existingRow["fileName"]?.ToString();

                if (string.Equals(isFinish, "YES", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(recordedFileName))
                {
                    string localPath = Path.Combine(folder, recordedFileName);
                    // A finished record returns early only while its file is still present and
                    // non-empty; otherwise the code falls through to resume or download again.
                    if (File.Exists(localPath) && new FileInfo(localPath).Length > 0)
                    {
                        AppLog.Info("文件已完整存在，跳过下载: fileId=" + fileId + ", path=" + localPath, LogPrefix);
                        return localPath;
                    }
                }
            }

            // 记录本地已下载的文件大小（支持断点续传）
            long localSize = 0;
            string existingPartialFilePath = null;
            // The resume offset comes from the recorded file whenever it still exists, whatever
            // its isFinish value. An empty file gives offset 0.
            if (existingRow != null && existingRow["fileName"] != DBNull.Value)
            {
                string recordedFileName = existingRow["fileName"]?.ToString();
                if (!string.IsNullOrEmpty(recordedFileName))
                {
                    string candidate = Path.Combine(folder, recordedFileName);
                    if (File.Exists(candidate))
                    {
                        existingPartialFilePath = candidate;
                        localSize = new FileInfo(candidate).Length;
                    }
                }
            }

            // 兼容存量老版本文件（只要文件名前缀包含 fileId 即可识别为可续传文件）
            if (existingPartialFilePath == null)
            {
                // Fallback: a file whose name starts with the fileId, e.g. "abc.jpg" for fileId
                // "abc". When several match, the first one returned is taken.
                string[] matchingFiles = Directory.GetFiles(folder, $"{fileId}*");
                if (matchingFiles.Length > 0)
                {
                    existingPartialFilePath = matchingFiles[0];
                    localSize = new FileInfo(existingPartialFilePath).Length;
                }
            }

            // 构建请求 URL
            string url = Constant.ApiBaseUrl.TrimEnd('/') + "/api/v1/bizFile/down/" + fileId;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = 30000; // 30秒超时
            request.ReadWriteTimeout = 30000;
            request.UserAgent = "Mozilla/5.0 (Linux; Android 5.0; SM-G900P Build/LRX21T) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/73.0.3683.103 Mobile Safari/537.36";
            
            // 断点续传：请求中设置 Range 请求头
            request.AddRange(localSize);

            HttpWebResponse response = null;
            try
            {
                // 如果取消令牌发生取消，立即强行中断连接并释放 I/O 线程
                using (cancellationToken.Register(() => request.Abort()))
                {
                    try
                    {
                        response = (HttpWebResponse)await request.GetResponseAsync();
                    }
                    catch (WebException webEx) when (webEx.Response is HttpWebResponse errResp && errResp.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                    {
                        // HTTP 416: 已下载文件已经完整，文件已经在本地存在并且大小正确，直接跳过下载并返回
                        errResp.Close();
                        // On 416 a non-empty local file is taken as complete. It is recorded as
                        // finished under its current name and returned without any transfer.
                        if (!string.IsNullOrEmpty(existingPartialFilePath) && File.Exists(existingPartialFilePath) && new FileInfo(existingPartialFilePath).Length > 0)
                        {
                            string existingName = Path.GetFileName(existingPartialFilePath);
                            long completedLength = new FileInfo(existingPartialFilePath).Length;
                            SaveFileDownloadRecord(fileId, existingName, existingName, category, completedLength, "YES");
                            AppLog.Info($"文件已完整存在 (HTTP 416 校验)，跳过下载: fileId={fileId}, path={existingPartialFilePath}, totalBytes={completedLength}", LogPrefix);
                            return existingPartialFilePath;
                        }

                        // 若 416 但本地没有合格的文件，则重置本地续传游标 localSize 为 0，发起完整的 GET 请求下载
                        localSize = 0;
                        request = (HttpWebRequest)WebRequest.Create(url);
                        request.Method = "GET";
                        request.Timeout = 30000;
                        request.ReadWriteTimeout = 30000;
                        request.UserAgent = "Mozilla/5.0 (Linux; Android 5.0; SM-G900P Build/LRX21T) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/73.0.3683.103 Mobile Safari/537.36";
                        response = (HttpWebResponse)await request.GetResponseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes any response before rethrowing, so a failed attempt does not hold its
                // connection while the retry loop waits.
                response?.Close();
                (ex as WebException)?.Response?.Close();
                throw;
            }

            using (response)
            {
                HttpStatusCode statusCode = response.StatusCode;
                // Append only when the server honoured a non-zero range with 206. For example,
                // localSize 500 with 206 appends, but localSize 500 with 200 rewrites from the
                // start. A 206 at offset 0 also creates the file anew.
                FileMode fileMode = (statusCode == HttpStatusCode.PartialContent && localSize > 0) ? FileMode.Append : FileMode.Create;

                // 从响应头提取原始文件名（支持多类型文件，如 jpg, png, pdf 等后缀兼容）
                string originFileName = GetFileNameFromResponse(response);
                string fileName;

                // Transmission files keep the server's name. Other categories, or a missing name,
                // use fileId plus the server name's extension: fileId "abc" with "report.pdf"
                // gives "abc.pdf", and with no name it gives just "abc".
                if (category == FileCategory.Transmission && !string.IsNullOrEmpty(originFileName))
                {
                    // 通讯传输记录保持服务器原文件名保存
                    fileName = originFileName;
                }
                else
                {
                    // 其他记录沿用现有的 FileId+扩展名 存储命名防冲突
                    string ext = !string.IsNullOrEmpty(originFileName) ? Path.GetExtension(originFileName) : "";
                    if (!string.IsNullOrEmpty(ext) && !ext.StartsWith("."))
                    {
                        ext = "." + ext;
                    }
                    fileName = $"{fileId}{ext}";
                }

                string filePath = Path.Combine(folder, fileName);
                
                // 如果响应头中的文件名和本地读取到的部分文件名不同，需要将部分文件重命名或转移到最终文件名
                if (fileMode == FileMode.Append && !string.IsNullOrEmpty(existingPartialFilePath) && !existingPartialFilePath.Equals(filePath, StringComparison.OrdinalIgnoreCase))
                {
                    if (File.Exists(existingPartialFilePath))
                    {
                        if (File.Exists(filePath)) File.Delete(filePath); // 清除可能偶发存在的错误文件名
                        File.Move(existingPartialFilePath, filePath);     // 移动到正确位置
                    }
                }
                
                // Taken from headers only, before the body is read.
                long totalBytes = GetTotalFileSize(response, localSize);

                using (var responseStream = response.GetResponseStream())
                using (var fileStream = new FileStream(filePath, fileMode, FileAccess.Write, FileShare.ReadWrite))
                {
                    byte[] buffer = new byte[8192];
                    int bytesRead;
                    while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                    }
                }

                long downloadedFileLength = new FileInfo(filePath).Length;

                // 校验下载后的文件总大小：即使在 Transfer-Encoding: chunked 分块传输 (ContentLength 为 -1) 时也能获取真实长度
                if (totalBytes <= 0 || (statusCode != HttpStatusCode.PartialContent && totalBytes != downloadedFileLength))
                {
                    totalBytes = downloadedFileLength;
                }

                // 所有字节完成下载后，将记录写入 SQLite 数据库 FileDownloadRecord 表
                SaveFileDownloadRecord(fileId, fileName, originFileName, category, totalBytes, "YES");

                AppLog.Info($"下载成功: fileId={fileId}, totalBytes={totalBytes}, path={filePath}", LogPrefix);

                return filePath;
            }
        }

        /// <summary>
        /// 从 HTTP 请求头获取总文件大小（优先读取 Content-Range: bytes x-y/TOTAL）
        /// </summary>
        private static long GetTotalFileSize(HttpWebResponse response, long localSize)
        {
            // Prefers the total after the last '/' in Content-Range, so "bytes 500-999/1000" gives
            // 1000. A "*" or non-positive total falls back to Content-Length. For 206 that length
            // covers only the remaining part and is added to localSize (500 + 500 = 1000). An
            // exception or unknown length gives 0, which the caller replaces with the real size.
            try
            {
                string contentRange = response.Headers["Content-Range"];
                if (!string.IsNullOrEmpty(contentRange))
                {
                    int slashIndex = contentRange.LastIndexOf('/');
                    if (slashIndex >= 0 && slashIndex < contentRange.Length - 1)
                    {
                        string totalStr = contentRange.Substring(slashIndex + 1).Trim();
                        if (long.TryParse(totalStr, out long total) && total > 0)
                        {
                            return total;
                        }
                    }
                }

                if (response.ContentLength > 0)
                {
                    return response.StatusCode == HttpStatusCode.PartialContent ? localSize + response.ContentLength : response.ContentLength;
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// 从 HTTP 响应头获取原始文件名（复用 Content-Disposition 解析并兼容 RFC 5987）
        /// </summary>
        private static string GetFileNameFromResponse(HttpWebResponse response)
        {
            try
            {
                // The RFC 5987 filename* form is tried first; it is percent-decoded and its quotes
                // are trimmed. Path.GetFileName drops any directory part in either form. The
                // result is null when no usable name is found or parsing throws.
                string contentDisposition = response.Headers["Content-Disposition"];
                if (!string.IsNullOrEmpty(contentDisposition))
                {
                    // 匹配 RFC 5987 标准: Content-Disposition: attachment; filename*=UTF-8''FileName.txt
                    var match = System.Text.RegularExpressions.Regex.Match(contentDisposition, @"filename\*=UTF-8''([^;]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        string decodedName = Path.GetFileName(Uri.UnescapeDataString(match.Groups[1].Value.Trim('\"')));
                        return string.IsNullOrEmpty(decodedName) ? null : decodedName;
                    }
                    
                    // 常规匹配 filename=...
                    if (contentDisposition.Contains("filename="))
                    {
                        string rawFileName = StringUtils.HeaderParameterValue(contentDisposition.Substring(contentDisposition.IndexOf("filename=") + 9));
                        // Each character of the plain filename= value is re-encoded as an
                        // ISO-8859-1 byte and decoded as UTF-8. This restores a UTF-8 name that
                        // arrived as Latin-1 characters. This Contains check is case-sensitive,
                        // unlike the regex above.
                        byte[] bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(rawFileName);
                        string headerName = Path.GetFileName(System.Text.Encoding.UTF8.GetString(bytes));
                        return string.IsNullOrEmpty(headerName) ? null : headerName;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 保存或更新 FileDownloadRecord 表记录
        /// </summary>
        private static void SaveFileDownloadRecord(string fileId, string fileName, string originFileName, FileCategory category, long totalBytes, string isFinish = "YES")
        {
            lock (DbLock)
            {
                try
                {
                    // Timestamps are local time stored as text.
                    string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // 首先检查该 fileId 是否已存在
                    string checkSql = "SELECT COUNT(1) FROM FileDownloadRecord WHERE fileId = @fileId;";
                    // Count first, then update or insert. DbLock keeps two callers for the same
                    // fileId from both inserting.
                    object countObj = NewSqlHelper.ExecuteScalar(checkSql, new SQLiteParameter("@fileId", fileId));
                    int count = Convert.ToInt32(countObj ?? 0);

                    if (count > 0)
                    {
                        // Null names and totalBytes ≤ 0 keep the stored values, so marking a
                        // record unfinished does not erase a known name or size. Category,
                        // isFinish and updatedAt are always overwritten.
                        string updateSql = @"
UPDATE FileDownloadRecord 
SET fileName = COALESCE(@fileName, fileName), 
    originFileName = COALESCE(@originFileName, originFileName), 
    category = @category, 
    totalBytes = CASE WHEN @totalBytes > 0 THEN @totalBytes ELSE totalBytes END, 
    isFinish = @isFinish, 
    updatedAt = @updatedAt 
WHERE fileId = @fileId;";
                        NewSqlHelper.ExecuteNonQuery(updateSql,
                            new SQLiteParameter("@fileName", fileName ?? (object)DBNull.Value),
                            new SQLiteParameter("@originFileName", originFileName ?? (object)DBNull.Value),
                            new SQLiteParameter("@category", (int)category),
                            new SQLiteParameter("@totalBytes", totalBytes),
                            new SQLiteParameter("@isFinish", isFinish),
                            new SQLiteParameter("@updatedAt", now),
                            new SQLiteParameter("@fileId", fileId));
                    }
                    else
                    {
                        string insertSql = @"
INSERT INTO FileDownloadRecord (fileId, fileName, originFileName, category, totalBytes, isFinish, createdAt, updatedAt)
VALUES (@fileId, @fileName, @originFileName, @category, @totalBytes, @isFinish, @createdAt, @updatedAt);";
                        NewSqlHelper.ExecuteNonQuery(insertSql,
                            new SQLiteParameter("@fileId", fileId),
                            new SQLiteParameter("@fileName", fileName ?? (object)DBNull.Value),
                            new SQLiteParameter("@originFileName", originFileName ?? (object)DBNull.Value),
                            new SQLiteParameter("@category", (int)category),
                            new SQLiteParameter("@totalBytes", totalBytes),
                            new SQLiteParameter("@isFinish", isFinish),
                            new SQLiteParameter("@createdAt", now),
                            new SQLiteParameter("@updatedAt", now));
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed; callers continue as though the record were
                    // saved.
                    AppLog.Error("更新 FileDownloadRecord 数据库记录异常: fileId=" + fileId + ", error=" + ex.Message, ex, LogPrefix);
                }
            }
        }
    }
}
