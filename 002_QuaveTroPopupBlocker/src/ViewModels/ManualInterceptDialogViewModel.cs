/*
 * Backs the dialog that lists running windows grouped by process and lets the user set or clear
 * block and trust rules. On open it merges a live window scan with the stored rules into a
 * process-to-window tree. Batch commands act on every window of a process, keep the dialog open
 * and rebuild the list. Per-window commands act on one window and close the dialog with OK. Each
 * rule write is followed by ReloadPolicies on the engine, so the engine picks up the new policy.
 */
using QuaveTro.PopupBlocker.Domain.Enums;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Domain.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace QuaveTro.PopupBlocker.ViewModels;

public class ManualInterceptDialogViewModel : BindableBase, IDialogAware
{
    private readonly IWindowScanner _scanner;
    private readonly IPolicyRepository _repository;
    private readonly IAppIconService _iconService;
    private readonly IInterceptEngine _engine;

    public string Title => "添加弹窗拦截";
    public event Action<IDialogResult>? RequestClose;

    public ObservableCollection<ProcessNode> ProcessList { get; } = new();

    public DelegateCommand RefreshCommand { get; }
    public DelegateCommand CloseDialogCommand { get; }
    public DelegateCommand<ProcessNode> BatchBlackCommand { get; }
    public DelegateCommand<ProcessNode> BatchWhiteCommand { get; }
    public DelegateCommand<ProcessNode> BatchClearCommand { get; }
    public DelegateCommand<WindowNode> WindowBlackCommand { get; }
    public DelegateCommand<WindowNode> WindowWhiteCommand { get; }
    public DelegateCommand<WindowNode> WindowClearCommand { get; }

    /// <summary>
    /// Set only by the batch commands and reset on each open. It decides whether closing reports
    /// OK, which the caller uses to refresh, or Cancel.
    /// </summary>
    private bool _isDataChanged = false;

    public ManualInterceptDialogViewModel(
        IWindowScanner scanner, IPolicyRepository repository, IAppIconService iconService, IInterceptEngine engine)
    {
        _scanner = scanner;
        _repository = repository;
        _iconService = iconService;
        _engine = engine;

        // The returned task is not awaited, so the command returns before the list is rebuilt.
        RefreshCommand = new DelegateCommand(() => LoadRealWindowsAsync());
        CloseDialogCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogResult(_isDataChanged ? ButtonResult.OK : ButtonResult.Cancel)));

        BatchBlackCommand = new DelegateCommand<ProcessNode>(p => { ApplyBatch(p, RuleAction.Blacklist); _isDataChanged = true; });
        BatchWhiteCommand = new DelegateCommand<ProcessNode>(p => { ApplyBatch(p, RuleAction.Whitelist); _isDataChanged = true; });
        BatchClearCommand = new DelegateCommand<ProcessNode>(p => { ApplyBatch(p, RuleAction.None); _isDataChanged = true; });

        // Closes with OK straight after the write, so the caller refreshes even when the rule was
        // only cleared.
        WindowBlackCommand = new DelegateCommand<WindowNode>(w => { ApplySingle(w, RuleAction.Blacklist); RequestClose?.Invoke(new DialogResult(ButtonResult.OK)); });
        WindowWhiteCommand = new DelegateCommand<WindowNode>(w => { ApplySingle(w, RuleAction.Whitelist); RequestClose?.Invoke(new DialogResult(ButtonResult.OK)); });
        WindowClearCommand = new DelegateCommand<WindowNode>(w => { ApplySingle(w, RuleAction.None); RequestClose?.Invoke(new DialogResult(ButtonResult.OK)); });
    }

    public void OnDialogOpened(IDialogParameters parameters) { _isDataChanged = false; LoadRealWindowsAsync(); }
    public bool CanCloseDialog() => true;
    /// <summary>
    /// Clearing on close makes the next open start from an empty list before the reload fills it.
    /// </summary>
    public void OnDialogClosed() { Application.Current.Dispatcher.Invoke(() => ProcessList.Clear()); }

    private async Task LoadRealWindowsAsync()
    {
        var rules = await Task.Run(() => _repository.GetAllRules());
        var liveWindows = await Task.Run(() => _scanner.GetAllValidWindows().ToList());
        // Drops duplicate windows keyed on the lower-cased path plus the title, which stays
        // case-sensitive. For example, two "Save" windows from "C:\A.exe" and "c:\a.exe" collapse
        // to the first, while "Save" and "save" both stay.
        var uniqueLiveWindows = liveWindows.GroupBy(w => (w.ProcessPath ?? "").ToLower() + "|" + w.Title).Select(g => g.First()).ToList();

        var processDict = new Dictionary<string, ProcessNode>(StringComparer.OrdinalIgnoreCase);

        foreach (var win in uniqueLiveWindows)
        {
            // Groups by path unless the path is blank or the literal "Unknown", then by process
            // name. The dictionary ignores case, so paths differing only in case share one node.
            string groupKey = (win.ProcessPath == "Unknown" || string.IsNullOrWhiteSpace(win.ProcessPath)) ? win.ProcessName : win.ProcessPath;
            if (!processDict.TryGetValue(groupKey, out var pNode))
            {
                pNode = new ProcessNode { ProcessName = win.ProcessName, ProcessPath = win.ProcessPath };
                processDict[groupKey] = pNode;
                string pPath = win.ProcessPath, pName = win.ProcessName;
                // Loading the icon is fire-and-forget. The icon is set on the UI thread whenever
                // it arrives, which may be after the node is already shown.
                _ = Task.Run(async () => { var icon = await _iconService.GetProcessIconAsync(pName, pPath); Application.Current.Dispatcher.Invoke(() => { pNode.AppIcon = icon; }); });
            }

            // Live windows start with no policy and zero counts. The rule loop below overwrites
            // these fields for any window that has a matching rule.
            pNode.Windows.Add(new WindowNode
            {
                Title = win.Title,
                ProcessName = win.ProcessName,
                ProcessPath = win.ProcessPath,
                WmClass = win.ClassName,
                OriginalInfo = win,
                PolicyStatus = "未设置",
                StatusCode = 0,
                IsRunning = true,
                IsChildWindow = win.IsChildWindow,
                // 🔥 初始化运行窗口时的默认显示，在触发写库后会被刷新接管
                StatsDisplay = "今日拦截: 0 | 累计: 0",
                UpdatedAtDisplay = "尚未加入规则"
            });
        }

        foreach (var rule in rules)
        {
            string groupKey = (rule.ProcessPath == "Unknown" || string.IsNullOrWhiteSpace(rule.ProcessPath)) ? rule.ProcessName : rule.ProcessPath;
            // Cleared rules are skipped only for processes with no live window. A cleared rule for
            // a running process still resets its matching window to unset.
            if (!processDict.ContainsKey(groupKey) && rule.Action == RuleAction.None) continue;

            if (!processDict.TryGetValue(groupKey, out var pNode))
            {
                pNode = new ProcessNode { ProcessName = rule.ProcessName, ProcessPath = rule.ProcessPath };
                processDict[groupKey] = pNode;
                string pName = rule.ProcessName, pPath = rule.ProcessPath;
                _ = Task.Run(async () => { var icon = await _iconService.GetProcessIconAsync(pName, pPath); Application.Current.Dispatcher.Invoke(() => { pNode.AppIcon = icon; }); });
            }

            // Matches the first window with exactly the same title. A rule whose window is not
            // open adds a node with IsRunning false.
            var wNode = pNode.Windows.FirstOrDefault(w => w.Title == rule.WindowTitle);
            if (wNode == null) { wNode = new WindowNode { Title = rule.WindowTitle, ProcessName = rule.ProcessName, ProcessPath = rule.ProcessPath, WmClass = rule.WmClass, IsRunning = false }; pNode.Windows.Add(wNode); }

            wNode.PolicyStatus = rule.Action switch { RuleAction.Blacklist => "拦截中", RuleAction.Whitelist => "已信任", _ => "未设置" };
            wNode.StatusCode = rule.Action switch { RuleAction.Blacklist => 1, RuleAction.Whitelist => 2, _ => 0 };
            wNode.IsChildWindow = rule.IsChildWindow;
            // 🔥 跨日归零渲染保护
            string lastInterceptStr = rule.LastInterceptDate;
            // The daily count is trusted only if the last intercept was today by local date. A
            // rule last hit yesterday with DailyIntercepts 5 shows 0 today, while its total is
            // unchanged.
            int daily = (lastInterceptStr == DateTime.Now.ToString("yyyy-MM-dd")) ? rule.DailyIntercepts : 0;
            wNode.StatsDisplay = $"今日拦截: {daily} | 累计: {rule.TotalIntercepts}";
            // The test is on CreatedAt, but the text shows UpdatedAt.
            wNode.UpdatedAtDisplay = (rule.CreatedAt == default(DateTime)) ? "无纪录" : $"最后修改: {rule.UpdatedAt:yyyy-MM-dd HH:mm}";
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            ProcessList.Clear();
            // Rebuilds the bound collection on the UI thread, ordered by process name.
            foreach (var g in processDict.Values.Where(p => p.Windows.Count > 0).OrderBy(p => p.ProcessName))
            {
                g.RaiseConflictCheck();
                ProcessList.Add(g);
            }
        });
    }

    private void ApplyBatch(ProcessNode pNode, RuleAction action)
    {
        if (pNode == null) return;
        foreach (var win in pNode.Windows)
        {
            // Clearing is by path and title only, while setting also passes name, class and the
            // child flag.
            if (action == RuleAction.None) _repository.ClearRuleByTarget(win.ProcessPath, win.Title);
            else _repository.SetRule(action, win.ProcessName, win.ProcessPath, win.WmClass, win.Title, win.IsChildWindow);
        }
        // Reloads the engine once after all windows are written, then rebuilds the list without
        // awaiting it.
        _engine.ReloadPolicies();
        LoadRealWindowsAsync();
    }

    private void ApplySingle(WindowNode wNode, RuleAction action)
    {
        if (wNode == null) return;
        if (action == RuleAction.None) _repository.ClearRuleByTarget(wNode.ProcessPath, wNode.Title);
        else _repository.SetRule(action, wNode.ProcessName, wNode.ProcessPath, wNode.WmClass, wNode.Title, wNode.IsChildWindow);
        // No list rebuild here, because each caller closes the dialog right after.
        _engine.ReloadPolicies();
    }
}
