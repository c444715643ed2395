/*
 * Drives the dashboard page. On every navigation it loads all rules, sums their intercept totals
 * and splits the active rules into a blocked list and a trusted list. New rules come from two
 * places: the manual dialog, and a smart capture that minimizes the main window, shows a confirm
 * mask over the picked window and stores a block rule if the user confirms. Both paths refresh the
 * dashboard afterwards.
 */
using QuaveTro.PopupBlocker.Domain.Enums;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Domain.Models;
using QuaveTro.PopupBlocker.Views;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace QuaveTro.PopupBlocker.ViewModels;

public class PopupBlockerCenterViewModel : BindableBase, INavigationAware
{
    private readonly IDialogService _dialogService;
    private readonly IPolicyRepository _repository;
    private readonly IAppIconService _iconService;
    private readonly ISmartCaptureService _captureService;
    private readonly IInterceptEngine _engine;

    private int _totalInterceptCount;
    public int TotalInterceptCount { get => _totalInterceptCount; set => SetProperty(ref _totalInterceptCount, value); }

    public ObservableCollection<WindowNode> InterceptedList { get; } = new();
    public ObservableCollection<WindowNode> TrustedList { get; } = new();

    public DelegateCommand ManualInterceptCommand { get; }
    public DelegateCommand SmartCaptureCommand { get; }
    public DelegateCommand SuperInterceptCommand { get; }

    public PopupBlockerCenterViewModel(
        IDialogService dialogService,
        IPolicyRepository repository, IAppIconService iconService,
        ISmartCaptureService captureService, IInterceptEngine engine)
    {
        _dialogService = dialogService;
        _repository = repository;
        _iconService = iconService;
        _captureService = captureService;
        _engine = engine;

        ManualInterceptCommand = new DelegateCommand(OnManualIntercept);
        SmartCaptureCommand = new DelegateCommand(OnSmartCapture);
        SuperInterceptCommand = new DelegateCommand(() => MessageBox.Show("超级拦截开发中..."));
    }

    /// <summary>
    /// IsNavigationTarget returns true, so the same instance is reused and reloads on each visit.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext) { _ = RefreshDashboardAsync(); }
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;
    public void OnNavigatedFrom(NavigationContext navigationContext) { }

    private async Task RefreshDashboardAsync()
    {
        var allRules = await Task.Run(() => _repository.GetAllRules());
        // The lists are cleared and the total set in one UI-thread call before any node is built.
        // The total includes rules whose action is None.
        Application.Current.Dispatcher.Invoke(() =>
        {
            InterceptedList.Clear(); TrustedList.Clear();
            // 累计总数由数据库直接计算，无论跨年跨月永远准确累加
            TotalInterceptCount = allRules.Sum(r => r.TotalIntercepts);
        });

        foreach (var rule in allRules.Where(r => r.Action != RuleAction.None))
        {
            // Built for Blacklist and Whitelist rules only, so any other action is shown as
            // trusted.
            var node = new WindowNode
            {
                Title = rule.WindowTitle,
                ProcessName = rule.ProcessName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? rule.ProcessName : rule.ProcessName + ".exe",
                ProcessPath = rule.ProcessPath,
                WmClass = rule.WmClass,
                PolicyStatus = rule.Action == RuleAction.Blacklist ? "拦截中" : "已信任",
                StatusCode = rule.Action == RuleAction.Blacklist ? 1 : 2,
                StatsDisplay = $"今日累计拦截: {(rule.LastInterceptDate == DateTime.Now.ToString("yyyy-MM-dd") ? rule.DailyIntercepts : 0)}",
                UpdatedAtDisplay = $"最后修改: {rule.UpdatedAt:yyyy-MM-dd}"
            };

            // Loading the icon is fire-and-forget, and a null result leaves AppIcon untouched.
            _ = Task.Run(async () =>
            {
                var icon = await _iconService.GetProcessIconAsync(rule.ProcessName, rule.ProcessPath);
                if (icon != null) Application.Current.Dispatcher.Invoke(() => { node.AppIcon = icon; });
            });

            // Adds each node in its own UI-thread call, so the lists fill one row at a time.
            Application.Current.Dispatcher.Invoke(() => { if (rule.Action == RuleAction.Blacklist) InterceptedList.Add(node); else TrustedList.Add(node); });
        }
    }

    /// <summary>
    /// Refreshes only when the dialog reports OK, either after a batch change or a single-window
    /// action.
    /// </summary>
    private void OnManualIntercept() { _dialogService.ShowDialog("ManualInterceptDialogView", null, r => { if (r.Result == ButtonResult.OK) _ = RefreshDashboardAsync(); }); }

    private void OnSmartCapture()
    {
        // Ignores the command while a capture is running, so a second capture cannot start.
        if (_captureService.IsCapturing) return;
        Application.Current.MainWindow.WindowState = WindowState.Minimized;
        // The first callback receives the picked window and shows the confirm mask. The second
        // callback only restores the main window.
        _captureService.StartCapture(info =>
        {
            var mask = new CaptureMaskWindow(info);
            mask.Closed += (s, ev) =>
            {
                // Only a confirmed mask stores a block rule, reloads the engine and refreshes. The
                // main window is restored either way.
                if (mask.IsConfirmed)
                {
                    _repository.SetRule(RuleAction.Blacklist, info.ProcessName, info.ProcessPath, info.ClassName, info.Title, info.IsChildWindow);
                    _engine.ReloadPolicies();
                    _ = RefreshDashboardAsync();
                }
                Application.Current.MainWindow.Show(); Application.Current.MainWindow.WindowState = WindowState.Normal; Application.Current.MainWindow.Activate();
            };
            mask.Show();
        }, () => { Application.Current.MainWindow.Show(); Application.Current.MainWindow.WindowState = WindowState.Normal; Application.Current.MainWindow.Activate(); });
    }
}
