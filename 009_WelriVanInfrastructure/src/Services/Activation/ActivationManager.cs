/*
 * Keeps the device's activation record in one shared in-memory object and mirrors it to row id 1
 * of a SQLite table. It also keeps that record in step with a cloud HTTP API that identifies the
 * machine by its primary MAC address. Requests arrive through named-pipe handlers registered in
 * the constructor; these handlers turn the result words of the async operations into JSON replies.
 * At startup, LoadActivationFromCache restores the row, then starts a five-minute validity check
 * if the device is live, or otherwise asks the server about this MAC. Applying a code saves a
 * pending record (status 3) and starts a three-second approval poll. When the server reports
 * status 0 or 1, HandleActivationSuccess marks the device live, saves it, raises
 * ActivationStateChanged and starts the validity check, which can wipe the record and end the
 * process.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Helpers;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.IPC;
using WelriVan.Infrastructure.Utils;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace WelriVan.Infrastructure.Services.Activation
{
    /// <summary>
    /// Singleton whose members all read and write the same Current instance, so anyone holding that
    /// reference sees later changes.
    /// </summary>
    public class ActivationManager
    {
        /// <summary>
        /// Passed as the category argument to every AppLog call in this class.
        /// </summary>
        private const string LogPrefix = "[设备激活]";
        /// <summary>
        /// Lazy construction registers the pipe handlers the first time Instance is read. The
        /// default Lazy mode is thread-safe, so only one instance is ever built.
        /// </summary>
        private static readonly Lazy<ActivationManager> _instance = new Lazy<ActivationManager>(() => new ActivationManager());
        public static ActivationManager Instance => _instance.Value;

        /// <summary>
        /// Mutated field by field and never replaced, so the object passed to
        /// ActivationStateChanged is the same live reference; a handler that needs a snapshot must
        /// copy it.
        /// </summary>
        public DeviceActivation Current { get; private set; } = new DeviceActivation();
        /// <summary>
        /// Raised after a successful activation and after a reset, always with Current. Handlers
        /// run on the calling thread, which can be a timer thread.
        /// </summary>
        public event Action<DeviceActivation> ActivationStateChanged;

        /// <summary>
        /// Serialises the load, rename, success and reset paths, each of which touches row 1 and
        /// Current together.
        /// </summary>
        private readonly object _stateLock = new object();
        /// <summary>
        /// Set only while an approval poll is running; StopApprovalPolling disposes it and sets it
        /// back to null.
        /// </summary>
        private System.Timers.Timer _approvalTimer;
        /// <summary>
        /// Created at most once, because StartDeviceValidityCheckTimer returns early while this is
        /// set, so repeated successes do not stack timers.
        /// </summary>
        private System.Timers.Timer _deviceValidityTimer;

        private ActivationManager()
        {
            // Ties handler registration to the first access of Instance.
            RegisterIpcHandlers();
        }

        /// <summary>
        /// Each registration maps a command name to an async lambda. The lambda gets the request
        /// payload, which may be null, and returns the JObject sent back.
        /// </summary>
        public void RegisterIpcHandlers()
        {
            NamedPipeServer.RegisterHandler("APPLY_ACTIVATION", async payload =>
            {
                // A missing payload or missing fields become empty strings, so
                // ApplyActivationAsync never receives null arguments.
                string actCode = payload?["actCode"]?.ToString() ?? "";
                string equipName = payload?["equipName"]?.ToString() ?? "";
                string status = await ApplyActivationAsync(actCode, equipName);
                // The operation's result word (for example USED or NETWORK) replaces the numeric
                // Status in the reply; the other fields show the state after the call.
                return GetStateJObject(status);
            });

            NamedPipeServer.RegisterHandler("REINSTALL_ACTIVATION", async payload =>
            {
                string status = await ReinstallActivationAsync();
                return GetStateJObject(status);
            });

            NamedPipeServer.RegisterHandler("GET_ACTIVATION_STATUS", async payload =>
            {
                // Status here is the numeric status as text, because no override is passed.
                return GetStateJObject();
            });

            NamedPipeServer.RegisterHandler("UPDATE_DEVICE_NAME", async payload =>
            {
                // This command reads the key equipmentName, unlike the equipName key read by
                // APPLY_ACTIVATION.
                string newName = payload?["equipmentName"]?.ToString() ?? "";
                // Whitespace-only names count as blank and are rejected before any network call.
                if (string.IsNullOrWhiteSpace(newName))
                {
                    return new JObject { ["Status"] = "FAILED", ["Message"] = "设备名称不能为空！" };
                }

                var result = await UpdateDeviceNameAsync(newName);
                return new JObject
                {
                    ["Status"] = result.Success ? "SUCCESS" : "FAILED",
                    ["Message"] = result.ErrorMsg
                };
            });

            NamedPipeServer.RegisterHandler("TOGGLE_ORG_BROADCAST", async payload =>
            {
                // Only a live device may toggle. The reply carries the flag returned by
                // ToggleBroadcasting together with the organisation code that was passed to it.
                if (!Current.IsLive)
                {
                    return new JObject { ["Status"] = "FAILED", ["Message"] = "请先激活设备后再开启广播！" };
                }

                bool isBroadcasting = OrgBroadcastService.Instance.ToggleBroadcasting(Current.OrgCode);
                return new JObject
                {
                    ["Status"] = "SUCCESS",
                    ["IsBroadcasting"] = isBroadcasting,
                    ["OrgCode"] = Current.OrgCode
                };
            });

            NamedPipeServer.RegisterHandler("START_LISTEN_BROADCAST", async payload =>
            {
                // Listening does not depend on activation state, and the reply is SUCCESS unless
                // StartListening throws.
                OrgBroadcastService.Instance.StartListening();
                return new JObject { ["Status"] = "SUCCESS" };
            });

            NamedPipeServer.RegisterHandler("STOP_LISTEN_BROADCAST", async payload =>
            {
                OrgBroadcastService.Instance.StopListening();
                return new JObject { ["Status"] = "SUCCESS" };
            });

            NamedPipeServer.RegisterHandler("GET_DISCOVERED_ORG_CODES", async payload =>
            {
                // The codes are serialised as a JSON array under OrgCodes.
                var codes = OrgBroadcastService.Instance.GetDiscoveredOrgCodes();
                return new JObject
                {
                    ["Status"] = "SUCCESS",
                    ["OrgCodes"] = JArray.FromObject(codes)
                };
            });
        }

        /// <summary>
        /// Null strings become "" so clients always get the same set of fields. For example,
        /// GetStateJObject("NETWORK") gives Status "NETWORK" while IsLive and the other fields
        /// still reflect Current.
        /// </summary>
        public JObject GetStateJObject(string statusExtra = null)
        {
            return new JObject
            {
                ["Status"] = statusExtra ?? Current.Status.ToString(),
                ["IsLive"] = Current.IsLive,
                ["EquipmentId"] = Current.EquipmentId ?? "",
                ["OrgCode"] = Current.OrgCode ?? "",
                ["OrgId"] = Current.OrgId ?? "",
                ["OrgIdArr"] = Current.OrgIdArr ?? "",
                ["EquipmentName"] = Current.EquipmentName ?? "",
                ["Mac1"] = Current.Mac1 ?? ""
            };
        }

        public void LoadActivationFromCache()
        {
            try
            {
                // The read and the copy into Current happen under the lock; if row 1 does not
                // exist, Current keeps its defaults.
                lock (_stateLock)
                {
                    using (var conn = new SQLiteConnection(Constant.MainDbConnectionString))
                    {
                        conn.Open();
                        // Only row id 1 is ever read or written in this class, so the table holds
                        // a single activation record.
                        const string sql = "SELECT equipmentName, orgCode, equipmentId, orgId, orgIdArr, mac1, mac2, mac3, status, isLive FROM DeviceActivation WHERE id = 1;";
                        using (var cmd = new SQLiteCommand(sql, conn))
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                Current.EquipmentName = reader["equipmentName"]?.ToString() ?? "";
                                Current.OrgCode = reader["orgCode"]?.ToString() ?? "";
                                Current.EquipmentId = reader["equipmentId"]?.ToString() ?? "";
                                Current.OrgId = reader["orgId"]?.ToString() ?? "";
                                Current.OrgIdArr = reader["orgIdArr"]?.ToString() ?? "";
                                Current.Mac1 = reader["mac1"]?.ToString() ?? "";
                                Current.Mac2 = reader["mac2"]?.ToString() ?? "";
                                Current.Mac3 = reader["mac3"]?.ToString() ?? "";
                                // A NULL status becomes 0. A NULL isLive, or any value other than
                                // 1, means not live.
                                Current.Status = reader["status"] != DBNull.Value ? Convert.ToInt32(reader["status"]) : 0;
                                Current.IsLive = reader["isLive"] != DBNull.Value && Convert.ToInt32(reader["isLive"]) == 1;
                            }
                        }
                    }
                }

                // 如果 Mac1 为空, 重新获取
                if (string.IsNullOrEmpty(Current.Mac1))
                {
                    // The hardware MAC fills Mac1 only in memory; it reaches the database at the
                    // next SaveToDatabase.
                    Current.Mac1 = ActivationMacHelper.GetPrimaryMac() ?? "";
                }

                AppLog.Info($"载入本地激活信息完成: isLive={Current.IsLive}, equipmentId={Current.EquipmentId}, mac={Current.Mac1}", LogPrefix);

                // A live device only needs the periodic check. A device that is not live but has a
                // MAC asks the server by MAC, so the same hardware can recover its activation
                // without entering a code again.
                if (Current.IsLive)
                {
                    StartDeviceValidityCheckTimer();
                }
                else if (!string.IsNullOrEmpty(Current.Mac1))
                {
                    // Fire-and-forget so loading does not wait on the network; the result word is
                    // discarded and failures are logged inside ReinstallActivationAsync.
                    Task.Run(async () => await ReinstallActivationAsync());
                }
            }
            catch (Exception ex)
            {
                // A database error here can leave Current partly filled, and no timer or lookup is
                // started.
                AppLog.Error("读取本地激活信息异常: " + ex.Message, ex, LogPrefix);
            }
        }

        /// <summary>
        /// Never throws. It returns SUCCESS, USED, NOT_FOUND, TOO_FREQUENT or FAIL, or NETWORK for
        /// an empty response or any exception, including JSON parse errors.
        /// </summary>
        public async Task<string> ApplyActivationAsync(string actCode, string equipName)
        {
            try
            {
                string mac = Current.Mac1;
                if (string.IsNullOrEmpty(mac))
                {
                    mac = ActivationMacHelper.GetPrimaryMac() ?? "";
                    Current.Mac1 = mac;
                }

                AppLog.Info($"正在申请激活, mac={mac}, actCode={actCode}, equipName={equipName}", LogPrefix);

                // The activation code goes into the URL path; the JSON body carries the device
                // name and the MAC.
                string url = Constant.ApiBaseUrl + "api/v1/bizEquipment/init/" + actCode;
                var postData = new { equipmentName = equipName, mac1 = mac };
                string jsonData = JsonConvert.SerializeObject(postData);

                // Blocking POST with a 5000 ms timeout; an empty result is treated as a network
                // failure.
                string responseString = HttpRequest.SendPostJson(url, jsonData, 5000);
                AppLog.Info($"申请激活响应: {responseString}", LogPrefix);

                if (string.IsNullOrEmpty(responseString)) return "NETWORK";

                JObject responseJson = JObject.Parse(responseString);
                string code = responseJson["code"]?.ToString();
                string msg = responseJson["msg"]?.ToString() ?? "";

                // Stores the ids from data and the entered code as OrgCode, and sets status 3.
                // IsLive is left unchanged, so the device stays inactive until polling sees status
                // 0 or 1.
                if (code == "00000" && responseJson["data"] != null)
                {
                    Current.EquipmentId = responseJson["data"]["id"]?.ToString() ?? "";
                    Current.OrgId = responseJson["data"]["orgId"]?.ToString() ?? "";
                    Current.OrgIdArr = responseJson["data"]["orgIdArr"]?.ToString() ?? "";
                    Current.EquipmentName = equipName;
                    Current.OrgCode = actCode;
                    Current.Status = 3;
                    // Saved before polling starts. If the process restarts mid-approval, the load
                    // path finds isLive 0 and a MAC, and the reinstall lookup resumes polling when
                    // the server still reports 3.
                    SaveToDatabase();

                    StartApprovalPolling(actCode);
                    return "SUCCESS";
                }
                else if (code == "B0001")
                {
                    // The B0001 outcomes are told apart by substrings of the server's msg text, so
                    // they depend on its exact wording.
                    if (msg.Contains("mac1地址已被其他设备添加"))
                    {
                        // An already-registered MAC is handled like a pending application: same
                        // save and poll, but the result word is USED.
                        AppLog.Info($"设备已被添加/待审核，落盘保存申请记录并启动轮询: actCode={actCode}, equipName={equipName}", LogPrefix);
                        Current.EquipmentName = equipName;
                        Current.OrgCode = actCode;
                        Current.Status = 3;
                        SaveToDatabase();

                        StartApprovalPolling(actCode);
                        return "USED";
                    }
                    else if (msg.Contains("机构代码不正确"))
                    {
                        // These remaining B0001 cases only pick a result word and leave state
                        // untouched.
                        return "NOT_FOUND";
                    }
                    else if (msg.Contains("操作过于频繁"))
                    {
                        return "TOO_FREQUENT";
                    }
                    else
                    {
                        return "FAIL";
                    }
                }
                else
                {
                    return "FAIL";
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("申请激活异常: " + ex.Message, ex, LogPrefix);
                return "NETWORK";
            }
        }

        /// <summary>
        /// Returns a success flag and a user-facing message. It needs an EquipmentId, sends the
        /// rename to the cloud first, and changes local state only after code "00000". A failed
        /// request therefore leaves both memory and the database unchanged.
        /// </summary>
        public async Task<(bool Success, string ErrorMsg)> UpdateDeviceNameAsync(string newName)
        {
            try
            {
                if (string.IsNullOrEmpty(Current.EquipmentId))
                {
                    return (false, "设备未激活，无法修改设备名称！");
                }

                string url = Constant.ApiBaseUrl + "api/v1/bizEquipment/pc/informationOfEquipment";
                var postData = new { id = Current.EquipmentId, equipmentName = newName };
                string jsonData = JsonConvert.SerializeObject(postData);
                AppLog.Info($"向云端发送修改设备名称请求: id={Current.EquipmentId}, name={newName}", LogPrefix);

                // Blocking POST with a 5000 ms timeout; an empty response becomes a timeout
                // message instead of throwing.
                string responseString = HttpRequest.SendPostJson(url, jsonData, 5000);
                if (string.IsNullOrEmpty(responseString))
                {
                    return (false, "请求云端服务器超时或无响应！");
                }

                JObject resJson = JObject.Parse(responseString);
                string code = resJson["code"]?.ToString();
                // Falls back to the whole response body when msg is missing, so the error shown
                // still has content.
                string msg = resJson["msg"]?.ToString() ?? responseString;

                if (code != "00000")
                {
                    AppLog.Warn($"修改设备名称云端返回失败: code={code}, msg={msg}", LogPrefix);
                    return (false, "云端响应失败: " + msg);
                }

                // 修改成功，同步更新内存与数据库
                lock (_stateLock)
                {
                    using (var conn = new SQLiteConnection(Constant.MainDbConnectionString))
                    {
                        conn.Open();
                        // Only the name column changes. If row 1 does not exist, the UPDATE
                        // affects nothing, yet Current is still renamed.
                        string sql = "UPDATE DeviceActivation SET equipmentName = @name WHERE id = 1;";
                        using (var cmd = new SQLiteCommand(sql, conn))
                        {
                            cmd.Parameters.AddWithValue("@name", newName);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    Current.EquipmentName = newName;
                }

                AppLog.Info($"修改设备名称成功并完成数据库落盘: {newName}", LogPrefix);
                return (true, "设备名称修改成功！");
            }
            catch (Exception ex)
            {
                AppLog.Error("修改设备名称发生异常: " + ex.Message, ex, LogPrefix);
                return (false, $"修改设备名称发生异常: {ex.Message}");
            }
        }

        /// <summary>
        /// Looks up this MAC on the server and adopts the record it returns. It skips the network
        /// call entirely when the device is already live.
        /// </summary>
        public async Task<string> ReinstallActivationAsync()
        {
            try
            {
                if (Current.IsLive)
                {
                    AppLog.Info("设备本地已被判定为已激活，跳过接口重查", LogPrefix);
                    return "ALREADY_ACTIVATED";
                }

                string mac = Current.Mac1;
                if (string.IsNullOrEmpty(mac))
                {
                    mac = ActivationMacHelper.GetPrimaryMac() ?? "";
                    Current.Mac1 = mac;
                }

                AppLog.Info($"开始重装激活查询, mac={mac}", LogPrefix);
                string url = Constant.ApiBaseUrl + "api/v1/bizEquipment/mac/" + mac;
                string responseString = HttpRequest.SendGetJson(url, 5000);
                // A missing or empty response is reported as NETWORK without changing state.
                if (string.IsNullOrEmpty(responseString)) return "NETWORK";

                JObject responseJson = JObject.Parse(responseString);
                string code = responseJson["code"]?.ToString();

                // The data token must exist and must not be JSON null; otherwise the result is
                // REINSTALL_FAIL.
                if (code == "00000" && responseJson["data"] != null && responseJson["data"].Type != JTokenType.Null)
                {
                    var data = responseJson["data"];
                    // Throws if status is missing or not numeric; the catch then returns NETWORK.
                    int status = Convert.ToInt32(data["status"]);
                    string equipId = data["id"]?.ToString() ?? "";
                    string orgId = data["orgId"]?.ToString() ?? "";
                    string orgIdArr = data["orgIdArr"]?.ToString() ?? "";
                    string actCode = data["orgCode"]?.ToString() ?? "";
                    string equipName = data["equipmentName"]?.ToString() ?? "";

                    // Status 0 or 1 activates at once. Status 3 resumes polling with the server's
                    // orgCode. Any other status returns REINSTALL_FAIL.
                    if (status == 0 || status == 1)
                    {
                        HandleActivationSuccess(equipId, orgId, orgIdArr, actCode, equipName, status);
                        return "REINSTALL_SUCCESS";
                    }
                    else if (status == 3)
                    {
                        StartApprovalPolling(actCode);
                        return "REINSTALL_PENDING";
                    }
                }

                return "REINSTALL_FAIL";
            }
            catch (Exception ex)
            {
                AppLog.Error("重装激活异常: " + ex.Message, ex, LogPrefix);
                return "NETWORK";
            }
        }

        /// <summary>
        /// Polls the MAC lookup every 3000 ms, each request with a 3000 ms timeout, until the
        /// server reports status 0 or 1. Empty responses, other codes and parse errors are logged
        /// or ignored, and the next tick retries.
        /// </summary>
        private void StartApprovalPolling(string actCode)
        {
            // Stopping first leaves at most one polling timer referenced by the field.
            StopApprovalPolling();

            _approvalTimer = new System.Timers.Timer(3000);
            // Elapsed runs on a thread-pool thread, and the timer repeats by default, so ticks
            // keep coming until it is stopped.
            _approvalTimer.Elapsed += async (s, e) =>
            {
                try
                {
                    // Mac1 is read on every tick rather than captured, so a reset that clears it
                    // changes the URL used.
                    string mac = Current.Mac1;
                    string url = Constant.ApiBaseUrl + "api/v1/bizEquipment/mac/" + mac;
                    string responseString = HttpRequest.SendGetJson(url, 3000);
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        JObject json = JObject.Parse(responseString);
                        if (json["code"]?.ToString() == "00000" && json["data"] != null && json["data"].Type != JTokenType.Null)
                        {
                            var data = json["data"];
                            int status = Convert.ToInt32(data["status"]);
                            if (status == 0 || status == 1)
                            {
                                // Stopped before activating so that no further ticks start.
                                StopApprovalPolling();
                                // Uses the actCode captured when polling started, not the orgCode
                                // in the response.
                                HandleActivationSuccess(
                                    data["id"]?.ToString() ?? "",
                                    data["orgId"]?.ToString() ?? "",
                                    data["orgIdArr"]?.ToString() ?? "",
                                    actCode,
                                    data["equipmentName"]?.ToString() ?? "",
                                    status
                                );
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error("轮询审核状态异常: " + ex.Message, ex, LogPrefix);
                }
            };
            _approvalTimer.Start();
        }

        private void StopApprovalPolling()
        {
            if (_approvalTimer != null)
            {
                _approvalTimer.Stop();
                _approvalTimer.Dispose();
                _approvalTimer = null;
            }
        }

        /// <summary>
        /// The only place IsLive becomes true. Fields are updated and saved under the lock; the
        /// validity timer starts and the event fires after the lock is released.
        /// </summary>
        private void HandleActivationSuccess(string equipId, string orgId, string orgIdArr, string actCode, string equipName, int status)
        {
            lock (_stateLock)
            {
                Current.EquipmentId = equipId;
                Current.OrgId = orgId;
                Current.OrgIdArr = orgIdArr;
                Current.OrgCode = actCode;
                // An empty name from the server keeps the existing local name.
                if (!string.IsNullOrEmpty(equipName)) Current.EquipmentName = equipName;
                Current.Status = status;
                Current.IsLive = true;
                // SaveToDatabase writes its own timestamp, so the stored updateTime can differ
                // slightly from this value.
                Current.UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                SaveToDatabase();
            }

            StartDeviceValidityCheckTimer();
            ActivationStateChanged?.Invoke(Current);
            AppLog.Info($"设备激活成功并落盘: equipmentId={equipId}, orgId={orgId}, equipName={equipName}", LogPrefix);
        }

        /// <summary>
        /// Once the timer exists, further calls do nothing. Ticks return early while the device is
        /// not live.
        /// </summary>
        private void StartDeviceValidityCheckTimer()
        {
            if (_deviceValidityTimer != null) return;

            // 每 5 分钟查询一次云端: 设备是否还存在, 对应机构是否变更
            _deviceValidityTimer = new System.Timers.Timer(300000);
            _deviceValidityTimer.Elapsed += async (s, e) =>
            {
                if (!Current.IsLive) return;

                try
                {
                    string mac = Current.Mac1;
                    string url = Constant.ApiBaseUrl + "api/v1/bizEquipment/mac/" + mac;
                    // Blocking GET with a 5000 ms timeout; an empty response skips the tick, so a
                    // network outage never triggers a reset.
                    string responseString = HttpRequest.SendGetJson(url, 5000);
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        JObject json = JObject.Parse(responseString);
                        string code = json["code"]?.ToString();
                        var data = json["data"];

                        if (code == "00000" && data != null && data.Type != JTokenType.Null)
                        {
                            // 设备存在, 进行机构同步比对
                            string newOrgId = data["orgId"]?.ToString() ?? "";
                            string newOrgIdArr = data["orgIdArr"]?.ToString() ?? "";

                            // Only orgId and orgIdArr are synced; a change is saved, but
                            // ActivationStateChanged is not raised.
                            if (newOrgId != Current.OrgId || newOrgIdArr != Current.OrgIdArr)
                            {
                                Current.OrgId = newOrgId;
                                Current.OrgIdArr = newOrgIdArr;
                                SaveToDatabase();
                            }
                        }
                        else if (code == "B0001" || data == null || data.Type == JTokenType.Null)
                        {
                            // 设备在云端已不存在
                            AppLog.Warn($"定时合法性校验判定设备在云端已被删除: code={code}, msg={json["msg"]}", LogPrefix);
                            // Does not return, because ResetAndRestartApp ends the process.
                            ResetAndRestartApp("定时合法性校验判定设备在云端已被删除 (code=" + code + ")");
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error("定时合法性校验异常: " + ex.Message, ex, LogPrefix);
                }
            };
            _deviceValidityTimer.Start();
        }

        /// <summary>
        /// Clears the activation record, kills the UI processes found by name, then exits with code
        /// 0. The reset and the kill are each wrapped in try/catch, so a failure in either still
        /// reaches the exit.
        /// </summary>
        public void ResetAndRestartApp(string reason)
        {
            AppLog.Warn($"触发设备重置与全进程重启, 原因: {reason}", LogPrefix);

            try
            {
                ResetActivationState();
            }
            catch (Exception ex)
            {
                AppLog.Error("重置激活数据库表失败: " + ex.Message, ex, LogPrefix);
            }

            // 终止 UI 进程
            try
            {
                // Each Kill is wrapped on its own, so one process that cannot be killed does not
                // stop the others.
                var uiProcs = Process.GetProcessesByName("QuaveTro.Shell");
                foreach (var p in uiProcs)
                {
                    try { p.Kill(); } catch { }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("终止 UI 进程失败: " + ex.Message, ex, LogPrefix);
            }

            // 服务进程直接结束, 由 Guard.exe 守护进程重新拉起整套系统
            AppLog.Warn("服务进程准备退出，等待 Guard.exe 守护进程重新唤醒整套系统...", LogPrefix);
            // Environment.Exit does not return, so nothing after a call to this method runs.
            Environment.Exit(0);
        }

        /// <summary>
        /// Clears every field, including the MACs, and saves, so row 1 remains with isLive 0. On
        /// the next load, Mac1 is read again from hardware and, since the device is not live, the
        /// reinstall lookup runs.
        /// </summary>
        public void ResetActivationState()
        {
            lock (_stateLock)
            {
                Current.IsLive = false;
                Current.Status = 0;
                Current.EquipmentId = "";
                Current.OrgId = "";
                Current.OrgIdArr = "";
                Current.OrgCode = "";
                Current.EquipmentName = "";
                Current.Mac1 = "";
                Current.Mac2 = "";
                Current.Mac3 = "";
                Current.UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                SaveToDatabase();
            }

            // Raised after the lock is released, with the cleared Current.
            ActivationStateChanged?.Invoke(Current);
            AppLog.Info("已完成全量重置设备激活状态（内存与数据库全表列已清空）", LogPrefix);
        }

        /// <summary>
        /// Writes all fields of Current to row 1. Errors are only logged, so callers cannot tell
        /// whether the row was written.
        /// </summary>
        private void SaveToDatabase()
        {
            try
            {
                using (var conn = new SQLiteConnection(Constant.MainDbConnectionString))
                {
                    conn.Open();
                    // INSERT OR REPLACE creates row 1 on the first save and overwrites it
                    // afterwards; SQLite's REPLACE gives any unlisted column its default value.
                    string sql = @"
                        INSERT OR REPLACE INTO DeviceActivation 
                        (id, equipmentName, orgCode, equipmentId, orgId, orgIdArr, mac1, mac2, mac3, status, isLive, updateTime)
                        VALUES
                        (1, @equipmentName, @orgCode, @equipmentId, @orgId, @orgIdArr, @mac1, @mac2, @mac3, @status, @isLive, @updateTime);";
                    using (var cmd = new SQLiteCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@equipmentName", Current.EquipmentName ?? "");
                        cmd.Parameters.AddWithValue("@orgCode", Current.OrgCode ?? "");
                        cmd.Parameters.AddWithValue("@equipmentId", Current.EquipmentId ?? "");
                        cmd.Parameters.AddWithValue("@orgId", Current.OrgId ?? "");
                        cmd.Parameters.AddWithValue("@orgIdArr", Current.OrgIdArr ?? "");
                        cmd.Parameters.AddWithValue("@mac1", Current.Mac1 ?? "");
                        cmd.Parameters.AddWithValue("@mac2", Current.Mac2 ?? "");
                        cmd.Parameters.AddWithValue("@mac3", Current.Mac3 ?? "");
                        cmd.Parameters.AddWithValue("@status", Current.Status);
                        // Stored as 1 or 0, matching the == 1 test in LoadActivationFromCache.
                        cmd.Parameters.AddWithValue("@isLive", Current.IsLive ? 1 : 0);
                        // Local time in yyyy-MM-dd HH:mm:ss, taken at the moment of saving rather
                        // than from Current.UpdateTime.
                        cmd.Parameters.AddWithValue("@updateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("设备激活状态保存数据库失败: " + ex.Message, ex, LogPrefix);
            }
        }
    }
}
