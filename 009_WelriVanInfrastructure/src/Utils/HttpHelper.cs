using System.Threading;

namespace WelriVan.Infrastructure.Utils
{
    public class HttpHelper
    {
        /// <summary>
        /// GET 请求并返回响应体；没有响应时每隔 retryIntervalSeconds 秒重试，最多再试 maxRetryCount 次，
        /// 仍失败则返回空字符串。
        /// </summary>
        public string GetHttpResponse(string url, int timeoutMs, int maxRetryCount, int retryIntervalSeconds)
        {
            for (int attempt = 0; ; attempt++)
            {
                string body = HttpRequest.SendGetJson(url, timeoutMs);
                if (!string.IsNullOrEmpty(body) || attempt >= maxRetryCount) return body;
                Thread.Sleep(retryIntervalSeconds * 1000);
            }
        }
    }
}
