using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuaveTro.PopupBlocker.Domain.Enums;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Domain.Models;
using QuaveTro.TanChuangLanJie.WorkControl;
using WindowInfo = QuaveTro.PopupBlocker.Domain.Models.WindowInfo;
using WelriVan.Infrastructure.Logging;

namespace QuaveTro.PopupBlocker.Core
{
    /// <summary>
    /// Twice a second, checks the windows the scanner lists against the blacklist rules: a window a rule
    /// names is hidden and sent WM_CLOSE (as 008's WindowFind did), and counted once for that rule, in the
    /// rule's counters and in 008's day log TanChuangAddlogs (which the report manager reads).
    /// </summary>
    public class InterceptEngine : IInterceptEngine
    {
        private const string LogPrefix = "[弹窗拦截-引擎] ";
        private readonly IPolicyRepository _repository;
        private readonly IWindowScanner _scanner;
        private volatile List<InterceptRule> _rules = new List<InterceptRule>();
        /// <summary>Windows already intercepted, so one that ignores WM_CLOSE is not counted on every pass.</summary>
        private HashSet<IntPtr> _handled = new HashSet<IntPtr>();
        private Timer _timer;
        private int _busy;

        public InterceptEngine(IPolicyRepository repository, IWindowScanner scanner)
        {
            _repository = repository;
            _scanner = scanner;
        }

        public void Start()
        {
            ReloadPolicies();
            if (_timer == null) _timer = new Timer(_ => Tick(), null, 0, 500);
        }

        public void ReloadPolicies() => _rules = _repository.GetAllRules().Where(r => r.Action == RuleAction.Blacklist).ToList();

        private void Tick()
        {
            if (Interlocked.Exchange(ref _busy, 1) == 1) return;
            try { Sweep(_scanner.GetAllValidWindows(), CloseWindow); }
            catch (Exception ex) { AppLog.Error("扫描窗口失败。", ex, LogPrefix); }
            finally { _busy = 0; }
        }

        /// <summary>Closes and counts each listed window that a blacklist rule names; returns how many.</summary>
        public int Sweep(IEnumerable<WindowInfo> windows, Action<IntPtr> close)
        {
            var rules = _rules;
            var handled = new HashSet<IntPtr>();
            int count = 0;
            foreach (var window in windows)
            {
                var rule = rules.FirstOrDefault(r => Matches(r, window));
                if (rule == null) continue;
                handled.Add(window.Hwnd);
                if (_handled.Contains(window.Hwnd)) continue;
                close(window.Hwnd);
                _repository.RecordIntercept(rule.Id);
                WindowFind.WriteLanJieLogs(rule.Id, DateTime.Now.ToString("yyyy-MM-dd"), window.Title, window.ClassName, window.ProcessName, window.ProcessName);
                count++;
            }
            _handled = handled;
            return count;
        }

        /// <summary>
        /// Same title, same class where the rule has one, and the same program: by path, or by name when
        /// the rule's path is unknown (as the manual dialog groups them).
        /// </summary>
        private static bool Matches(InterceptRule rule, WindowInfo window)
        {
            if (rule.WindowTitle != window.Title) return false;
            if (!string.IsNullOrEmpty(rule.WmClass) && rule.WmClass != window.ClassName) return false;
            bool byName = rule.ProcessPath == "Unknown" || string.IsNullOrWhiteSpace(rule.ProcessPath);
            return byName ? string.Equals(rule.ProcessName, window.ProcessName, StringComparison.OrdinalIgnoreCase)
                          : string.Equals(rule.ProcessPath, window.ProcessPath, StringComparison.OrdinalIgnoreCase);
        }

        private static void CloseWindow(IntPtr hWnd)
        {
            mouseFindWindows.ShowWindow(hWnd, 0);
            WindowFind.PostMessage(hWnd, WindowFind.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
