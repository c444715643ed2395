using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuaveTro.Infrastructure.Services
{
    /// <summary>
    /// 通知窗口的计次播放。取消时一律抛 TaskCanceledException：调用方（async void）只捕获这一种。
    /// </summary>
    public static class NoticePlaybackHelper
    {
        public static string FormatPlayCount(int current, int total) => $"{current}/{total}";

        public static Task DelaySecondsAsync(int seconds, CancellationToken token) => Task.Delay(TimeSpan.FromSeconds(seconds), token);

        /// <summary>
        /// 依次播放 totalPlays 次，每次 await onPlay(第几次, 总次数)
        /// </summary>
        public static async Task RunCountedPlaysAsync(int totalPlays, Func<int, int, Task> onPlay, CancellationToken token)
        {
            for (int current = 1; current <= totalPlays; current++)
            {
                if (token.IsCancellationRequested) throw new TaskCanceledException();
                try { await onPlay(current, totalPlays); }
                catch (OperationCanceledException ex) when (!(ex is TaskCanceledException)) { throw new TaskCanceledException(ex.Message, ex); }
            }
        }
    }
}
