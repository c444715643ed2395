/*
 * Lets a caller stop waiting on a task once a token is cancelled; the task itself keeps running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelriVan.Infrastructure.Extension
{
    /// <summary>
    /// Task 扩展方法
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Task 扩展方法：支持取消
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            // Cancellation completes this helper task; Task.WhenAny then returns it instead of the
            // real task, and that raises the OperationCanceledException.
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                if (task != await Task.WhenAny(task, tcs.Task))
                    throw new OperationCanceledException(cancellationToken);
            }

            // Awaiting the finished task again unwraps its result or rethrows its own exception.
            return await task;
        }
    }
}
