using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Utils;

namespace WelriVan.Infrastructure.Services.SoftwareInstaller
{
    #region 1. 下载引擎 (带有 15 秒防假死控制)

    public class SoftwareDownloader
    {
        private const string LogTag = "[软件安装-下载模块]";
        private readonly ISoftwareDownloadRepository _repository;
        private readonly Action<string> _logger;
        private const int TimeoutMilliseconds = 15000;

        public SoftwareDownloader(ISoftwareDownloadRepository repository, Action<string> logger)
        {
            _repository = repository;
            _logger = logger;
        }

        private void EnsureDirectoryExists(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public async Task<DownloadResult> DownloadAsync(string downloadUrl, string saveDirectory, string fileId, string defaultFileName, CancellationToken token)
        {
            try
            {
                EnsureDirectoryExists(saveDirectory);

                // 1. 本地状态检查与续传管理
                if (CheckLocalCache(saveDirectory, fileId, defaultFileName, out SoftwareDownloadRecord record, out long startBytes, out string localFilePath))
                {
                    return new DownloadResult { IsSuccess = true, LocalFilePath = localFilePath };
                }

                // 2. 构建 HTTP 请求
                var request = BuildHttpRequest(downloadUrl, startBytes, defaultFileName);

                // 绑定外部取消令牌
                using (token.Register(() => request.Abort()))
                {
                    using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                    {
                        // 3. 响应流解析与文件下载
                        return await ProcessResponseStreamAsync(request, response, record, fileId, defaultFileName, saveDirectory, startBytes, token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // 🌟 单独捕获协作式取消异常（通常由前面的 ReadAsync 网关抛出）
                _logger?.Invoke($"{LogTag} [{defaultFileName}] 收到中断指令，下载已终止。");
                return new DownloadResult { IsSuccess = false, ErrorMessage = "下载被手动中断" };
            }
            catch (WebException wex) when (wex.Status == WebExceptionStatus.RequestCanceled)
            {
                // 🌟 过滤掉底层 ServicePoint 执行 request.Abort() 引发的爆炸级异常
                // 不需要写入本地状态文件（保留断点缓存）
                _logger?.Invoke($"{LogTag} [{defaultFileName}] 底层连接被物理切断，任务安全取消。");
                return new DownloadResult { IsSuccess = false, ErrorMessage = "连接已被强行阻断" };
            }
            catch (TimeoutException tex)
            {
                _logger?.Invoke($"{LogTag} [{defaultFileName}] 网络请求超时: {tex.Message}");
                return new DownloadResult { IsSuccess = false, ErrorMessage = tex.Message };
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                _logger?.Invoke($"{LogTag} [{defaultFileName}] 下载过程发生异常: {ex.Message}");
                return new DownloadResult { IsSuccess = false, ErrorMessage = ex.Message };
            }
        }

        private bool CheckLocalCache(string saveDir, string fileId, string defaultFileName, out SoftwareDownloadRecord record, out long startBytes, out string localFilePath)
        {
            startBytes = 0;
            localFilePath = string.Empty;

            record = _repository.GetRecord(fileId);

            // 情况 1: 没有本地记录
            if (record == null || string.IsNullOrEmpty(record.FileName))
            {
                _logger?.Invoke($"{LogTag} [{defaultFileName}] 没有找到历史下载记录，准备全新下载。");
                return false;
            }

            localFilePath = Path.Combine(saveDir, record.FileName);

            // 情况 2: 有记录但磁盘上没文件
            if (!File.Exists(localFilePath))
            {
                _logger?.Invoke($"{LogTag} [{defaultFileName}] 有下载记录但本地文件不存在，准备全新下载。");
                startBytes = 0;
                return false;
            }

            // 情况 3: 文件已下载完整
            var fileInfo = new FileInfo(localFilePath);
            startBytes = fileInfo.Length;

            if (record.IsFinished && startBytes == record.TotalBytes)
            {
                _logger?.Invoke($"{LogTag} [{defaultFileName}] 本地文件已下载完成，跳过下载步骤。");

                // 🌟 稳健性修复：如果是本地已完成跳过的情况，必须确保标记为 IsPenetrationPending = true
                // 防止上一次实例启动时因某种缘故把穿透标志冲掉了
                if (!record.IsPenetrationPending)
                {
                    record.IsPenetrationPending = true;
                    _repository.UpdateRecord(record);
                    _logger?.Invoke($"{LogTag} [{defaultFileName}] 已刷新穿透待办标志，进入穿透队列。");
                }

                return true;
            }

            _logger?.Invoke($"{LogTag} [{defaultFileName}] 发现未下载完的文件，准备断点续传 (起始位置: {startBytes} 字节)。");
            return false;
        }

        private HttpWebRequest BuildHttpRequest(string url, long startBytes, string defaultFileName)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AddRange(startBytes);
            request.UserAgent = "Mozilla/5.0 (Linux; Android 5.0; SM-G900P Build/LRX21T) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/73.0.3683.103 Mobile Safari/537.36";

            // 15秒总超时
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;

            return request;
        }

        private async Task<DownloadResult> ProcessResponseStreamAsync(HttpWebRequest request, HttpWebResponse response, SoftwareDownloadRecord record, string fileId, string defaultFileName, string saveDir, long startBytes, CancellationToken token)
        {
            // 服务端未按 Range 续传（非 206）时返回的是整个文件，从头写
            if (response.StatusCode != HttpStatusCode.PartialContent) startBytes = 0;
            long totalBytes = GetTotalFileSize(response);
            string serverFileName = ToLocalFileName(GetFileNameFromResponse(response) ?? defaultFileName);
            string finalFileName = $"{fileId}-{serverFileName}";
            string localFilePath = Path.Combine(saveDir, finalFileName);

            // 续传时大小校验
            if (startBytes > 0 && record != null && record.TotalBytes > 0 && totalBytes != record.TotalBytes)
            {
                if (File.Exists(localFilePath)) File.Delete(localFilePath);
                throw new Exception("服务端文件大小已改变，旧文件作废，等待下次重新下载。");
            }

            record = new SoftwareDownloadRecord
            {
                FileId = fileId,
                FileName = finalFileName,
                TotalBytes = totalBytes,
                IsFinished = false,
                IsPenetrationPending = false
            };
            _repository.UpdateRecord(record);

            using (Stream responseStream = response.GetResponseStream())
            using (FileStream fs = new FileStream(localFilePath, startBytes > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (startBytes > 0) fs.Seek(startBytes, SeekOrigin.Begin);

                byte[] buffer = new byte[8192];

                // 🌟 核心黑科技：针对 ReadAsync 设计的协作式取消 + 动态超时调度器
                using (var timeoutCts = new CancellationTokenSource())
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCts.Token))
                using (linkedCts.Token.Register(() => request.Abort()))
                {
                    while (true)
                    {
                        // 每次循环迭代开始时，重置并启动 15 秒倒计时
                        timeoutCts.CancelAfter(TimeoutMilliseconds);

                        int bytesRead;
                        try
                        {
                            // 将 linkedCts.Token 传入 ReadAsync，实现纯正的非阻塞并发协作
                            bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, linkedCts.Token);
                        }
                        catch (Exception) when (timeoutCts.IsCancellationRequested)
                        {
                            // 如果是由于 15 秒超时引发的取消，抛出 TimeoutException
                            // 而不是 OperationCanceledException，方便外层精确分类
                            throw new TimeoutException($"读取数据停滞超过 {TimeoutMilliseconds / 1000} 秒，网络可能已断开。");
                        }

                        if (bytesRead == 0)
                        {
                            // 网络传输自然结束
                            break;
                        }

                        // 写入文件磁盘
                        await fs.WriteAsync(buffer, 0, bytesRead, linkedCts.Token);
                    }
                }
            }

            long downloadedSize = new FileInfo(localFilePath).Length;
            if (downloadedSize == totalBytes)
            {
                record.IsFinished = true;

                // 🌟 下载完成时，单独打上穿透待办标志
                record.IsPenetrationPending = true;

                _repository.UpdateRecord(record);
                _logger?.Invoke($"{LogTag} [{defaultFileName}] 文件下载并保存成功！");
                return new DownloadResult { IsSuccess = true, LocalFilePath = localFilePath };
            }

            return new DownloadResult { IsSuccess = false, ErrorMessage = "下载结束，但文件大小与预期不符。" };
        }

        private static long GetTotalFileSize(HttpWebResponse response)
        {
            string contentRange = response.Headers["Content-Range"];
            if (!string.IsNullOrEmpty(contentRange))
            {
                string sizePart = contentRange.Split('-')[1];
                if (sizePart != null) return Convert.ToInt64(sizePart.Split('/')[1]);
            }
            return response.ContentLength;
        }

        private static string ToLocalFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        private static string GetFileNameFromResponse(HttpWebResponse response)
        {
            string contentDisposition = response.Headers["Content-Disposition"];
            if (!string.IsNullOrEmpty(contentDisposition) && contentDisposition.Contains("filename="))
            {
                string rawName = StringUtils.HeaderParameterValue(contentDisposition.Substring(contentDisposition.IndexOf("filename=") + 9));
                byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(rawName);
                return Encoding.UTF8.GetString(bytes);
            }
            return null;
        }
    }

    #endregion

    #region 2. 全链路异步调度管理器 (并发下载，排队静默安装一条龙)
    public class SoftwareInstallManager
    {
        private const string LogTag = "[软件安装-调度中心]";
        private readonly ISoftwareApiClient _apiClient;
        private readonly SoftwareDownloader _downloader;
        private readonly SoftwareInstallerConfig _config;

        // 下载最大并发度：控制同时下载 2 个，防止占满物理带宽
        private readonly SemaphoreSlim _downloadSemaphore = new SemaphoreSlim(2, 2);

        // 安装序列化队列：同时只允许执行 1 个静默安装包，保障嵌入式 CPU 稳定！
        private readonly SemaphoreSlim _installSemaphore = new SemaphoreSlim(1, 1);

        // 轮询去重池
        private readonly ConcurrentDictionary<string, byte> _activeProcessingFiles = new ConcurrentDictionary<string, byte>();

        // 生命周期级联 Token 源
        private CancellationTokenSource _globalCts = new CancellationTokenSource();

        public SoftwareInstallManager(ISoftwareApiClient apiClient, SoftwareDownloader downloader, SoftwareInstallerConfig config)
        {
            ServicePointManager.DefaultConnectionLimit = 512;
            _apiClient = apiClient;
            _downloader = downloader;
            _config = config;
        }

        /// <summary>
        /// 停机或重载时，调用此方法触发协作取消
        /// </summary>
        public void CancelAllTasks()
        {
            _globalCts.Cancel();
            _globalCts = new CancellationTokenSource(); // 重建Token源，供下一次轮询启动使用
        }

        public async Task ProcessInstallTasksAsync(string equipmentId)
        {
            try
            {
                var programs = await _apiClient.GetTasksAsync(equipmentId);
                if (programs == null || programs.Count == 0)
                {
                    _config.LogAction?.Invoke($"{LogTag} 未发现需要安装的软件任务。");
                    return;
                }

                _config.LogAction?.Invoke($"{LogTag} 拉取到 {programs.Count} 条安装任务，开始处理...");

                // 过滤出有效的、不带脏垃圾数据的任务及待清理列表
                FilterValidAndDirtyTasks(programs, out List<SoftwareInstallRecord> validPrograms, out List<string> invalidProgramIds);

                // 上报拦截掉的脏数据并清理
                if (invalidProgramIds.Count > 0)
                {
                    await ProcessDirtyTasksAsync(equipmentId, invalidProgramIds);
                }

                if (validPrograms.Count == 0) return;

                // 匹配物理文件 ID (ProgramFileId) 去重，同一个安装包只处理一次
                var uniqueFilesToProcess = validPrograms
                    .GroupBy(p => p.ProgramFileId)
                    .Select(g => g.First())
                    .ToList();

                foreach (var program in uniqueFilesToProcess)
                {
                    if (_activeProcessingFiles.TryAdd(program.ProgramFileId, 1))
                    {
                        // 不阻塞下一个新任务的调度，直接启动异步管线
                        _ = ExecuteInstallTaskAsync(equipmentId, program, validPrograms, _globalCts.Token);
                    }
                    else
                    {
                        _config.LogAction?.Invoke($"{LogTag} 软件 {program.ProgramName ?? "未知"} 正在处理流水线中，跳过重复拉取。");
                    }
                }
            }
            catch (Exception ex)
            {
                _config.LogAction?.Invoke($"{LogTag} 调度过程发生异常: {ex.Message}");
            }
        }

        /// <summary>
        /// 剥离脏数据筛选方法
        /// </summary>
        private void FilterValidAndDirtyTasks(List<SoftwareInstallRecord> rawPrograms, out List<SoftwareInstallRecord> valid, out List<string> invalidIds)
        {
            valid = new List<SoftwareInstallRecord>();
            invalidIds = new List<string>();

            foreach (var p in rawPrograms)
            {
                if (string.IsNullOrEmpty(p.ProgramFileId))
                {
                    _config.LogAction?.Invoke($"{LogTag} 发现无效指令 (ID:{p.Id})，缺少文件下载ID。");
                    if (!string.IsNullOrEmpty(p.ProgramId)) invalidIds.Add(p.ProgramId);
                    continue;
                }
                valid.Add(p);
            }
        }

        /// <summary>
        /// 剥离脏数据清理闭环发送方法
        /// </summary>
        private async Task ProcessDirtyTasksAsync(string equipmentId, List<string> invalidIds)
        {
            var distinctIds = invalidIds.Distinct().ToList();
            _config.LogAction?.Invoke($"{LogTag} 正在通知服务器清理 {distinctIds.Count} 条无效任务...");
            bool success = await _apiClient.ReportFinishAsync(equipmentId, distinctIds);
            _config.LogAction?.Invoke($"{LogTag} 无效任务清理请求发送{(success ? "成功" : "失败")}");
        }

        /// <summary>
        /// 异步流转管线：下载 -> 排队安装 -> 关联上报
        /// </summary>
        private async Task ExecuteInstallTaskAsync(string equipmentId, SoftwareInstallRecord currentProgram, List<SoftwareInstallRecord> allValidPrograms, CancellationToken token)
        {
            try
            {
                string programName = currentProgram.ProgramName ?? "未知软件";

                // 1. 并发下载管制阶段
                await _downloadSemaphore.WaitAsync(token);
                DownloadResult result = null;
                try
                {
                    if (token.IsCancellationRequested) return;
                    _config.LogAction?.Invoke($"\n{LogTag} ====== 开始下载软件: {programName} ======");

                    string baseApiUrl = _config.ApiBaseUrl.TrimEnd('/');
                    string downloadRoute = _config.DownloadApiRoute.TrimStart('/');
                    string downloadUrl = $"{baseApiUrl}/{downloadRoute}/{currentProgram.ProgramFileId}";

                    result = await _downloader.DownloadAsync(
                        downloadUrl: downloadUrl,
                        saveDirectory: _config.SoftwareDownloadDir,
                        fileId: currentProgram.ProgramFileId,
                        defaultFileName: programName,
                        token: token
                    );
                }
                finally
                {
                    _downloadSemaphore.Release(); // 释放下载散列名额
                }

                // 2. 独占静默安装阶段
                if (result != null && result.IsSuccess && !string.IsNullOrEmpty(result.LocalFilePath))
                {
                    string fileName = Path.GetFileName(result.LocalFilePath);
                    bool installSuccess = false;
                    bool forceReportAsDirty = false; // 专门放行黑名单或无效格式的回调强制清理标志

                    if (!IsWindowsInstallable(fileName))
                    {
                        _config.LogAction?.Invoke($"{LogTag} 文件 {fileName} 不是可执行程序，跳过安装。");
                        forceReportAsDirty = true; // 视为无效文件，通知服务器清理
                    }
                    else if (IsBlacklistedProgram(fileName))
                    {
                        _config.LogAction?.Invoke($"{LogTag} 程序 {fileName} 属于保护进程，跳过安装。");
                        forceReportAsDirty = true; // 视为黑名单保护进程，通知服务器清理
                    }
                    else
                    {
                        _config.LogAction?.Invoke($"{LogTag} [{programName}] 下载完毕，已加入系统安装队列等待...");

                        await _installSemaphore.WaitAsync(token);
                        try
                        {
                            if (token.IsCancellationRequested) return;

                            _config.LogAction?.Invoke($"{LogTag} 正在启动 [{programName}] 的系统静默安装...");
                            installSuccess = await RunSilentInstallProcessAsync(result.LocalFilePath, token);

                            // 防弹衣拦截：安装失败（如 4 分钟静默超时被安全拦截、或非零退出）也视为脏数据，强制清理
                            if (!installSuccess)
                            {
                                forceReportAsDirty = true;
                                _config.LogAction?.Invoke($"{LogTag} [{programName}] 安装失败或超时斩杀！视为非法脏数据准备上报清理...");
                            }
                        }
                        finally
                        {
                            _installSemaphore.Release(); // 安装任务顺序释放
                        }
                    }

                    // 3. 一对多结算回调
                    if (installSuccess || forceReportAsDirty)
                    {
                        var programIdsToReport = allValidPrograms
                            .Where(p => p.ProgramFileId == currentProgram.ProgramFileId)
                            .Select(p => p.ProgramId)
                            .Distinct()
                            .ToList();

                        bool reportResult = await _apiClient.ReportFinishAsync(equipmentId, programIdsToReport);
                        _config.LogAction?.Invoke($"{LogTag} [{programName}] 流程结束，服务器任务剔除状态: {(reportResult ? "成功" : "失败")}");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _config.LogAction?.Invoke($"{LogTag} [{currentProgram.ProgramName ?? "未知软件"}] 任务在排队或处理中被全局中断。");
            }
            catch (Exception ex)
            {
                _config.LogAction?.Invoke($"{LogTag} 软件处理流程发生异常: {ex.Message}");
            }
            finally
            {
                // 无论是否成功安装，最终必须从活跃表移除，防止文件残留房死
                _activeProcessingFiles.TryRemove(currentProgram.ProgramFileId, out _);
            }
        }

        private bool IsWindowsInstallable(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            string ext = Path.GetExtension(fileName).ToLower();
            return ext == ".exe" || ext == ".msi";
        }

        private bool IsBlacklistedProgram(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            string lowerName = fileName.ToLower();
            return _config.BlacklistKeywords != null && _config.BlacklistKeywords.Any(k => lowerName.Contains(k.ToLower()));
        }

        /// <summary>
        /// 运行静默安装进程
        /// </summary>
        private async Task<bool> RunSilentInstallProcessAsync(string filePath, CancellationToken globalToken)
        {
            int processId = 0;
            try
            {
                string extension = Path.GetExtension(filePath).ToLower();
                var startInfo = new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                if (extension == ".exe")
                {
                    startInfo.Arguments = "/S /Q /SILENT /VERYSILENT";
                }
                else if (extension == ".msi")
                {
                    startInfo.FileName = "msiexec.exe";
                    startInfo.Arguments = $"/i \"{filePath}\" /qn /norestart";
                }

                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.EnableRaisingEvents = true;
                    process.Start();
                    processId = process.Id;

                    // 🌟 安装安全保底：限制静默安装上限为 4 分钟
                    using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromMinutes(4)))
                    using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(globalToken, timeoutCts.Token))
                    {
                        try
                        {
                            await WaitForExitAsync(process, linkedCts.Token);
                            return process.ExitCode == 0;
                        }
                        catch (OperationCanceledException)
                        {
                            if (timeoutCts.IsCancellationRequested)
                            {
                                _config.LogAction?.Invoke($"{LogTag} [安全拦截] 安装超时(4分钟)！可能是流氓程序或弹出了UI阻塞流程。强制斩杀树: {Path.GetFileName(filePath)}");
                                KillProcessTree(processId);
                                return false;
                            }
                            else
                            {
                                _config.LogAction?.Invoke($"{LogTag} 收到全局中断信号，正在终止安装进程: {Path.GetFileName(filePath)}");
                                KillProcessTree(processId);
                                throw; // 再次抛出，被上层 ExecuteInstallTaskAsync 捕获
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException) throw; // 保持协作取消状态向上层流传
                _config.LogAction?.Invoke($"{LogTag} 启动安装程序发生异常: {ex.Message}");
                if (processId > 0) KillProcessTree(processId);
                return false;
            }
        }

        /// <summary>
        /// 将 Process.Exited 事件转化为可响应 CancellationToken 的 Task
        /// </summary>
        private Task WaitForExitAsync(Process process, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();

            process.Exited += (sender, args) => tcs.TrySetResult(true);

            if (process.HasExited) return Task.CompletedTask;

            cancellationToken.Register(() => tcs.TrySetCanceled());
            return tcs.Task;
        }

        /// <summary>
        /// 斩断进程树：强制终止安装进程及其产生的所有弹出/残留子进程
        /// </summary>
        private void KillProcessTree(int pid)
        {
            try
            {
                // 使用 /T 参数向上层下层级级联斩杀整条进程树
                var startInfo = new ProcessStartInfo
                {
                    FileName = "taskkill.exe",
                    Arguments = $"/T /F /PID {pid}",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (var p = Process.Start(startInfo))
                {
                    p?.WaitForExit(2000);
                }
            }
            catch (Exception ex)
            {
                _config.LogAction?.Invoke($"{LogTag} 尝试斩杀残留进程树(PID:{pid})时发生异常: {ex.Message}");
            }
        }
    }
    #endregion

    #region 3. 防丢包状态管理器

    public class SoftwareStateManager : ISoftwareDownloadRepository
    {
        private readonly string _stateDirectory;

        public SoftwareStateManager(string stateDirectory)
        {
            _stateDirectory = stateDirectory;
        }

        private void EnsureDirectoryExists()
        {
            if (!Directory.Exists(_stateDirectory))
            {
                Directory.CreateDirectory(_stateDirectory);
            }
        }

        private string GetStateFilePath(string fileId)
        {
            return Path.Combine(_stateDirectory, $"{fileId}.json");
        }

        public SoftwareDownloadRecord GetRecord(string fileId)
        {
            if (string.IsNullOrWhiteSpace(fileId)) return null;

            string filePath = GetStateFilePath(fileId);
            if (File.Exists(filePath))
            {
                try
                {
                    string json = File.ReadAllText(filePath);
                    return JsonConvert.DeserializeObject<SoftwareDownloadRecord>(json);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        public void UpdateRecord(SoftwareDownloadRecord record)
        {
            if (record == null || string.IsNullOrWhiteSpace(record.FileId)) return;

            EnsureDirectoryExists();

            string filePath = GetStateFilePath(record.FileId);
            string json = JsonConvert.SerializeObject(record, Formatting.Indented);
            File.WriteAllText(filePath, json);
        }
    }
    #endregion
}
