/*
 * A view model for a nine-box organization code screen that sends activation requests over
 * NamedPipeClient and reacts to the status string each reply carries. On construction it sets the
 * input lock from IsLive.status. It starts an 8-second timer that polls activation status and
 * navigates to "CPanSouShenA" once IsLive.islive is true. It also asks the service to start
 * listening for LAN broadcasts, after which a 2-second timer pulls discovered codes and may fill
 * the boxes. GetNum, Backspace and AutoFillOrgCode all move the shared cursor _i over Pw1–Pw9, and
 * Jihuobanding submits the concatenated boxes; leaving the screen runs ReleaseRes, which stops
 * both timers and the listener and clears the input.
 */
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows;
using System.Windows.Threading;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Infrastructure.Services.IPC;

namespace QuaveTro.JiHuo2.ViewModels
{
    internal class SheBeiBangDingViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Counts ManualReinstall presses for this instance; ReleaseRes does not reset it, so the
        /// limit of three holds for the view model's lifetime.
        /// </summary>
        private int _reinstallCount = 0;
        /// <summary>
        /// Pw1–Pw9 back the nine code boxes, filled left to right by GetNum; Jihuobanding joins
        /// them in order to form the submitted code.
        /// </summary>
        private string? pw1;
        public string? Pw1
        {
            get { return pw1; }
            set { SetProperty(ref pw1, value); }
        }
        private string? pw2;
        public string? Pw2
        {
            get { return pw2; }
            set { SetProperty(ref pw2, value); }
        }
        private string? pw3;
        public string? Pw3
        {
            get { return pw3; }
            set { SetProperty(ref pw3, value); }
        }
        private string? pw4;
        public string? Pw4
        {
            get { return pw4; }
            set { SetProperty(ref pw4, value); }
        }
        private string? pw5;
        public string? Pw5
        {
            get { return pw5; }
            set { SetProperty(ref pw5, value); }
        }
        private string? pw6;
        public string? Pw6
        {
            get { return pw6; }
            set { SetProperty(ref pw6, value); }
        }
        private string? pw7;
        public string? Pw7
        {
            get { return pw7; }
            set { SetProperty(ref pw7, value); }
        }
        private string? pw8;
        public string? Pw8
        {
            get { return pw8; }
            set { SetProperty(ref pw8, value); }
        }
        private string? pw9;
        public string? Pw9
        {
            get { return pw9; }
            set { SetProperty(ref pw9, value); }
        }
        private string? _jihuozhongText;
        public string JihuozhongText
        {
            get { return _jihuozhongText; }
            set { SetProperty(ref _jihuozhongText, value); }
        }

        private string? _broadcastHintText;

        /// <summary>
        /// The first timer polls activation status and the second pulls discovered broadcast codes;
        /// both are created with the instance and started later, in Init and
        /// StartOrgCodeBroadcastListener.
        /// </summary>
        private DispatcherTimer _activationCheckTimer = new DispatcherTimer();
        private DispatcherTimer _orgCodeAutoFillTimer = new DispatcherTimer();
        /// <summary>Set when the screen is left; a listener start still awaiting its reply then starts no polling.</summary>
        private bool _released;
        public DelegateCommand<string> NavigateCommand { get; private set; }
        public DelegateCommand JihuoBanding { get; private set; }
        public DelegateCommand ManualReinstallCommand { get; private set; }
        /// <summary>
        /// Number of filled boxes, 0 to 9, which is also the index of the last filled box; GetNum
        /// increments it before writing, Backspace clears box _i and then decrements it, and
        /// AutoFillOrgCode jumps it to 9.
        /// </summary>
        int _i = 0;
        /// <summary>
        /// Agreement checkbox state; Jihuobanding refuses to submit while it is false, and
        /// ReleaseRes sets it back to true.
        /// </summary>
        private bool _ischeck = true;
        public bool Ischeck
        {
            get { return _ischeck; }
            set { SetProperty(ref _ischeck, value); }
        }

        private bool _isInputEnabled = true;
        public bool IsInputEnabled
        {
            get { return _isInputEnabled; }
            set { SetProperty(ref _isInputEnabled, value); }
        }

        private bool _isBindButtonEnabled = true;
        public bool IsBindButtonEnabled
        {
            get { return _isBindButtonEnabled; }
            set { SetProperty(ref _isBindButtonEnabled, value); }
        }

        private bool _isManualReinstallVisible = false;
        public bool IsManualReinstallVisible
        {
            get => _isManualReinstallVisible;
            set => SetProperty(ref _isManualReinstallVisible, value);
        }

        private bool _isManualReinstallEnabled = true;
        public bool IsManualReinstallEnabled
        {
            get => _isManualReinstallEnabled;
            set => SetProperty(ref _isManualReinstallEnabled, value);
        }

        private bool _isBroadcastHintVisible = false;

        /// <summary>
        /// Replaced as a whole list by each successful autofill poll rather than appended to.
        /// </summary>
        private System.Collections.Generic.List<string> _discoveredOrgCodes = new System.Collections.Generic.List<string>();

        public SheBeiBangDingViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            NavigateCommand = new DelegateCommand<string>(Navigate);
            JihuoBanding = new DelegateCommand(Jihuobanding);
            ManualReinstallCommand = new DelegateCommand(ManualReinstall);
            GetNumCommand=new DelegateCommand<string>(GetNum);
            BackspaceCommand=new DelegateCommand(Backspace);
            // Init runs from the constructor, so polling and the broadcast listener start as soon
            // as the instance exists, not in OnNavigatedTo.
            Init();
        }

        private void Navigate(string navigatePath)
        {
            // Navigation is ignored while input or binding is locked, that is while a request is
            // pending or the device is waiting for review.
            if (!IsInputEnabled || !IsBindButtonEnabled)
                return;
            if (navigatePath != null)
                _regionManager.RequestNavigate("ContentRegion", navigatePath);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Console.WriteLine("导航到了 SheBeiBangDingViewModel");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false makes Prism create a new instance for each navigation here, so Init
            // and its timers start fresh every time.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            ReleaseRes();
            Console.WriteLine("离开了 SheBeiBangDingViewModel");
        }

        private void Init()
        {
            // Status "3" locks input and shows the same message as a SUCCESS or USED reply to
            // Jihuobanding.
            if (IsLive.status == "3")
            {
                JihuozhongText = "设备已绑定，请等待审核";
                IsInputEnabled = false;
                IsBindButtonEnabled = false;
            }
            else
            {
                JihuozhongText = string.Empty;
                IsInputEnabled = true;
                IsBindButtonEnabled = true;
            }

            // 启动激活状态轮询定时器（每 8s 轮询一次 NamedPipe）
            _activationCheckTimer.Interval = TimeSpan.FromSeconds(8);
            // The handler is subscribed once, because Init runs once per instance.
            _activationCheckTimer.Tick += ActivationCheckTimer_Tick;
            _activationCheckTimer.Start();

            // 启动局域网组织码广播拦截监听
            StartOrgCodeBroadcastListener();
        }

        private void ReleaseRes()
        {
            try
            {
                // Set before anything else so that a StartOrgCodeBroadcastListener still awaiting
                // its reply sees it.
                _released = true;
                _activationCheckTimer?.Stop();
                StopOrgCodeBroadcastListener();
                _i = 0;
                // The boxes and _i are reset together so that the cursor matches the empty boxes.
                Pw1 = Pw2 = Pw3 = Pw4 = Pw5 = Pw6 = Pw7 = Pw8 = Pw9 = string.Empty;
                JihuozhongText = string.Empty;
                Ischeck = true;
                IsInputEnabled = true;
                IsBindButtonEnabled = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Each tick refreshes the shared IsLive state from the reply; activation wins over
        /// everything else, and otherwise a review lock is lifted once the status is no longer "3".
        /// </summary>
        private async void ActivationCheckTimer_Tick(object? sender, EventArgs e)
        {
            var res = await NamedPipeClient.SendRequestAsync("GET_ACTIVATION_STATUS");
            IsLive.UpdateFromIpc(res);
            if (IsLive.islive)
            {
                // Polling and the listener are stopped before navigating away.
                _activationCheckTimer?.Stop();
                StopOrgCodeBroadcastListener();
                _regionManager.RequestNavigate("ContentRegion", "CPanSouShenA");
            }
            else if (IsLive.status != "3" && !IsInputEnabled)
            {
                // The status has left "3" while input is still locked, so entry and the bind
                // button are re-enabled.
                JihuozhongText = string.Empty;
                IsInputEnabled = true;
                IsBindButtonEnabled = true;
            }
        }

        /// <summary>
        /// 启动局域网组织码广播监听，并开启轮询自动填充。
        /// </summary>
        private async void StartOrgCodeBroadcastListener()
        {
            // The reply is not inspected; polling starts whatever the service answers.
            await NamedPipeClient.SendRequestAsync("START_LISTEN_BROADCAST");
            // Left while the start was pending: the stop sent on leaving may have reached the service
            // first, so it is sent again, and no polling starts for the departed view.
            if (_released) { StopOrgCodeBroadcastListener(); return; }

            _orgCodeAutoFillTimer.Interval = TimeSpan.FromSeconds(2);
            _orgCodeAutoFillTimer.Tick += OrgCodeAutoFillTimer_Tick;
            _orgCodeAutoFillTimer.Start();
        }

        /// <summary>
        /// 停止局域网组织码广播监听及自动填充轮询。
        /// </summary>
        private async void StopOrgCodeBroadcastListener()
        {
            try
            {
                // The timer is stopped before the pipe request so that no fetch runs while the
                // stop is in flight; the empty catch swallows a failed stop, and callers do not
                // wait for it.
                _orgCodeAutoFillTimer?.Stop();
                await NamedPipeClient.SendRequestAsync("STOP_LISTEN_BROADCAST");
            }
            catch { }
        }

        /// <summary>
        /// 定时 (2s) 拉取已发现的组织码。如匹配到唯一组织码，且输入框为空时自动填装9格。
        /// </summary>
        private async void OrgCodeAutoFillTimer_Tick(object? sender, EventArgs e)
        {
            // Skips the fetch while input is locked or the device is already live, so a pending or
            // accepted bind is never refilled.
            if (!IsInputEnabled || IsLive.islive) return;

            var res = await NamedPipeClient.SendRequestAsync("GET_DISCOVERED_ORG_CODES");
            // Only a SUCCESS reply changes the hint; a null or failed reply leaves the current
            // hint as it is.
            if (res != null && res["Status"]?.ToString() == "SUCCESS")
            {
                Newtonsoft.Json.Linq.JArray? codesArr = res["OrgCodes"] as Newtonsoft.Json.Linq.JArray;
                if (codesArr != null && codesArr.Count > 0)
                {
                    var codes = codesArr.ToObject<System.Collections.Generic.List<string>>();
                    DiscoveredOrgCodes = codes;
                    // With exactly one code the boxes are filled only when Pw1 and Pw2 are both
                    // empty; for example, after one typed digit Pw1 is set, so the code is only
                    // hinted.
                    if (codes.Count == 1)
                    {
                        string matchedCode = codes[0];
                        BroadcastHintText = $"已为您自动匹配局域网组织码 [{matchedCode}]";
                        IsBroadcastHintVisible = true;

                        // 如果输出框为空，完全自动填充，用户直接点【绑定】即可
                        if (string.IsNullOrEmpty(Pw1) && string.IsNullOrEmpty(Pw2))
                        {
                            AutoFillOrgCode(matchedCode);
                        }
                    }
                    else
                    {
                        // Several codes are joined with " / " and none is filled;
                        // SelectOrgCodeCommand lets the user pick one.
                        BroadcastHintText = $"检测到局域网多个组织码: {string.Join(" / ", codes)}";
                        IsBroadcastHintVisible = true;
                    }
                }
                else
                {
                    // 若无匹配
                    IsBroadcastHintVisible = false;
                }
            }
        }

        /// <summary>
        /// 将 9 位机构代码填充到 Pw1 - Pw9 数字块中。
        /// </summary>
        public void AutoFillOrgCode(string code)
        {
            // Only a nine-character string is accepted, and anything else is ignored silently;
            // IsInputEnabled is not checked here.
            if (string.IsNullOrWhiteSpace(code) || code.Length != 9) return;
            Pw1 = code[0].ToString();
            Pw2 = code[1].ToString();
            Pw3 = code[2].ToString();
            Pw4 = code[3].ToString();
            Pw5 = code[4].ToString();
            Pw6 = code[5].ToString();
            Pw7 = code[6].ToString();
            Pw8 = code[7].ToString();
            Pw9 = code[8].ToString();
            // Setting the cursor to 9 lets Jihuobanding's completeness check pass and makes the
            // next Backspace start at Pw9.
            _i = 9;
        }
        public DelegateCommand<string> GetNumCommand { get; private set; }
        public DelegateCommand BackspaceCommand { get; private set; }

        /// <summary>
        /// 退格键
        /// </summary>
        private void Backspace()
        {
            // Does nothing while input is locked or when no box is filled; clearing JihuozhongText
            // also removes an earlier error message.
            if (!IsInputEnabled) return;
            if (_i > 0)
            {
                switch (_i)
                {
                    case 1: Pw1 = string.Empty; break;
                    case 2: Pw2 = string.Empty; break;
                    case 3: Pw3 = string.Empty; break;
                    case 4: Pw4 = string.Empty; break;
                    case 5: Pw5 = string.Empty; break;
                    case 6: Pw6 = string.Empty; break;
                    case 7: Pw7 = string.Empty; break;
                    case 8: Pw8 = string.Empty; break;
                    case 9: Pw9 = string.Empty; break;
                }
                _i--;
                JihuozhongText = string.Empty;
            }
        }
        private void GetNum(string number)
        {
            if (!IsInputEnabled) return;
            // "BACK" and "DELETE" are routed to Backspace; any other string is written as-is into
            // the next box.
            if (number == "BACK" || number == "DELETE")
            {
                Backspace();
            }
            else
            {
                // Once nine boxes are filled, further key presses are dropped.
                if(_i<9)
                {
                    _i++;
                    switch (_i)
                    {
                        case 1:
                            Pw1 = number;
                            break;
                        case 2:
                            Pw2 = number;
                            break;
                        case 3:
                            Pw3 = number;
                            break;
                        case 4:
                            Pw4 = number;
                            break;
                        case 5:
                            Pw5 = number;
                            break;
                        case 6:
                            Pw6 = number;
                            break;
                        case 7:
                            Pw7 = number;
                            break;
                        case 8:
                            Pw8 = number;
                            break;
                        case 9:
                            Pw9 = number;
                            break;
                    }
                }
               
            }
        }
        private async void Jihuobanding()
        {
            if (!IsInputEnabled || !IsBindButtonEnabled)
                return;
            if (Ischeck == false)
            {
                JihuozhongText = "请阅读并同意软件协议";
                return;
            }
            // Submission needs nine filled boxes, or a status text equal to "设备已关联"; anything else
            // only prompts for the full code.
            if (_i == 9 || JihuozhongText == "设备已关联")
            {
                // Boxes that are null add nothing to the concatenation.
                string jihuoma = Pw1 + Pw2 + Pw3 + Pw4 + Pw5 + Pw6 + Pw7 + Pw8 + Pw9;
                JihuozhongText = "正在提交激活申请...";
                // Both flags are locked before the await, so repeat presses and Navigate are
                // blocked while the request is pending.
                IsInputEnabled = false;
                IsBindButtonEnabled = false;

                // equipName falls back to "教室终端" when IsLive.equipmentName is null;
                // UserNameViewModel.Navigate normally sets it.
                var payload = new JObject
                {
                    ["actCode"] = jihuoma,
                    ["equipName"] = IsLive.equipmentName ?? "教室终端"
                };

                var res = await NamedPipeClient.SendRequestAsync("APPLY_ACTIVATION", payload);
                IsLive.UpdateFromIpc(res);

                // A null reply (no engine answered), or one without Status, counts as the service not
                // running; only the engine's NETWORK reply shows the reinstall button.
                var status = res?["Status"]?.ToString() ?? "SERVER_NOT_RUNNING";
                switch (status)
                {
                    case "NOT_FOUND":
                        JihuozhongText = "机构代码不正确，请检查后重试";
                        IsInputEnabled = true;
                        IsBindButtonEnabled = true;
                        break;
                    case "USED":
                    case "SUCCESS":
                        JihuozhongText = "设备已绑定，请等待审核";
                        _orgCodeAutoFillTimer?.Stop();
                        IsInputEnabled = false;
                        IsBindButtonEnabled = false;
                        break;
                    case "TOO_FREQUENT":
                        JihuozhongText = "操作过于频繁，请稍后再试";
                        IsInputEnabled = true;
                        IsBindButtonEnabled = true;
                        break;
                    case "SERVER_NOT_RUNNING":
                        JihuozhongText = "后台服务未启动，无法提交申请";
                        IsInputEnabled = true;
                        IsBindButtonEnabled = true;
                        break;
                    case "NETWORK":
                    case "NETWORK_ERROR":
                        JihuozhongText = "申请激活失败(可能是网络问题)";
                        IsManualReinstallVisible = true;
                        IsInputEnabled = true;
                        IsBindButtonEnabled = true;
                        break;
                    default:
                        JihuozhongText = "申请激活失败，请检查填写信息";
                        IsInputEnabled = true;
                        IsBindButtonEnabled = true;
                        break;
                }
            }
            else
            {
                JihuozhongText = "请输入完整 9 位机构代码";
            }
        }
        /// <summary>
        /// The counter is incremented before the check, so presses one to three send a request and
        /// the fourth disables the button; for example, the fourth press makes the count 4, which
        /// is greater than 3.
        /// </summary>
        private async void ManualReinstall()
        {
            _reinstallCount++;
            if (_reinstallCount > 3)
            {
                JihuozhongText = "重装激活次数已达上限(最多3次)";
                IsManualReinstallEnabled = false;
                return;
            }

            JihuozhongText = $"正在重装激活中({_reinstallCount}/3)...";

            var res = await NamedPipeClient.SendRequestAsync("REINSTALL_ACTIVATION");
            IsLive.UpdateFromIpc(res);
            // A null reply counts as SERVER_NOT_RUNNING, as in Jihuobanding.
            var status = res?["Status"]?.ToString() ?? "SERVER_NOT_RUNNING";
            if (status == "REINSTALL_SUCCESS" || status == "ALREADY_ACTIVATED")
            {
                JihuozhongText = "手动重装激活成功！";
                // Only the status timer is stopped here; the broadcast listener is stopped by
                // ReleaseRes when the region navigates away.
                _activationCheckTimer.Stop();
                _regionManager.RequestNavigate("ContentRegion", "CPanSouShenA");
            }
            else if (status == "REINSTALL_PENDING")
            {
                JihuozhongText = "设备待审核，请联系管理员";
            }
            else if (status == "NETWORK" || status == "NETWORK_ERROR")
            {
                JihuozhongText = $"重装激活失败(网络问题，已重试{_reinstallCount}/3次)";
            }
            else if (status == "SERVER_NOT_RUNNING")
            {
                JihuozhongText = "后台服务未启动，请启动后台服务后再试";
            }
            else
            {
                JihuozhongText = $"重装激活失败(无后台记录，已重试{_reinstallCount}/3次)";
            }
        }

        public string BroadcastHintText
        {
            get => _broadcastHintText;
            set => SetProperty(ref _broadcastHintText, value);
        }

        public bool IsBroadcastHintVisible
        {
            get => _isBroadcastHintVisible;
            set => SetProperty(ref _isBroadcastHintVisible, value);
        }

        public System.Collections.Generic.List<string> DiscoveredOrgCodes
        {
            get => _discoveredOrgCodes;
            set => SetProperty(ref _discoveredOrgCodes, value);
        }

        /// <summary>
        /// Each read of this property builds a new command; the command fills the boxes through
        /// AutoFillOrgCode, which ignores codes that are not nine characters.
        /// </summary>
        public DelegateCommand<string> SelectOrgCodeCommand => new DelegateCommand<string>((code) =>
        {
            if (!string.IsNullOrEmpty(code))
            {
                AutoFillOrgCode(code);
            }
        });
    }
}
