using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LockScreen.Utils
{
    public static class HttpRequest
    {
        public static async Task<string> SendPostAsync(string url, string json, CancellationToken token)
        {
            using (var client = new HttpClient())
            using (var response = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"), token))
                return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }
    }
}
