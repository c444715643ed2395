/*
 * Sends JSON-oriented HTTP requests with HttpWebRequest. Each static method builds a fresh
 * request, sends an optional UTF-8 body and reads the whole response into a string. The methods
 * share no state and differ mainly in how failures surface. SendPostJson, SendPutJson and
 * SendGetJson catch everything, return the body of an error response when the server sent one, and
 * otherwise log through AppLog and return an empty string. SendGetByFullUrl and SendGet also
 * swallow errors but only print them to the console. SendPost and the async methods print and
 * rethrow, and the token-taking POST lets exceptions pass untouched.
 */
using WelriVan.Infrastructure.Extension;
using WelriVan.Infrastructure.Logging;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelriVan.Infrastructure.Utils
{
    /// <summary>
    /// Holds no fields; every method is static and creates and configures its own request object.
    /// </summary>
    public class HttpRequest
    {
        /// <summary>
        /// 发送HTTP POST JSON 请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="jsonData">Json数据</param>
        /// <param name="timeoutMs">超时时间（毫秒），默认 5000ms</param>
        /// <returns>服务器响应内容</returns>
        public static string SendPostJson(string url, string jsonData, int timeoutMs = 5000)
        {
            // Stays empty unless a body is read, so a failure with no error body returns an empty
            // string rather than null.
            string result = string.Empty;

            try
            {
                // A null or malformed url, or a non-HTTP scheme, makes this line throw; the
                // general catch below logs it and the method returns an empty string.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "POST";
                // With the default 5000 ms, getting the request stream and the response each get
                // up to five seconds, and so does each later read or write on those streams.
                webRequest.Timeout = timeoutMs;          // 请求超时时间
                webRequest.ReadWriteTimeout = timeoutMs; // 读写超时时间

                webRequest.Headers.Add("x-requested-with", "XMLHttpRequest");
                // Turns off the Expect: 100-continue handshake, so the body goes out with the
                // headers instead of waiting for an interim server reply. The setting lives on the
                // ServicePoint, which requests to the same server share.
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.ContentType = "application/json;charset=utf-8";
                webRequest.Accept = "*/*";
                webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";

                // 写入请求数据
                byte[] data = Encoding.UTF8.GetBytes(jsonData ?? "");
                // ContentLength must be the byte count, not the character count: a 2-character
                // Chinese string is 6 UTF-8 bytes. A null jsonData sends an empty body of length
                // 0.
                webRequest.ContentLength = data.Length;
                // Disposing the request stream finishes the body before GetResponse is called.
                using (var reqStream = webRequest.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }

                // 获取响应
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    // The body is decoded as UTF-8 whatever charset the server declares.
                    result = reader.ReadToEnd();
                }
            }
            catch (WebException webEx)
            {
                // 非 200 响应会抛出 WebException
                var response = webEx.Response as HttpWebResponse;
                // Response is null for failures with no HTTP reply, such as a timeout or a name
                // resolution error, so nothing is read and the error is logged.
                if (response != null)
                {
                    // Reading the error body can itself fail; that failure is dropped so the
                    // method still returns normally.
                    try
                    {
                        using (var responseStream = response.GetResponseStream())
                        using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                    catch { }
                }

                // Logs only when no error body was recovered. An error response with content
                // therefore returns that content unlogged, and the return value alone does not
                // tell it apart from a success body.
                if (string.IsNullOrEmpty(result))
                    AppLog.Error("SendPostJson WebException: " + webEx.Message, webEx, "[HttpRequest]");
            }
            catch (Exception ex)
            {
                // Non-web failures such as a bad url are logged and yield the empty result; the
                // exception is not rethrown.
                AppLog.Error("SendPostJson Exception: " + ex.Message, ex, "[HttpRequest]");
            }

            return result;
        }




        /// <summary>
        /// Follows the same sequence as SendPostJson but with the PUT method: fixed JSON headers, a
        /// UTF-8 body, the whole response as a string, an error body when present, and otherwise an
        /// empty string with an AppLog entry.
        /// </summary>
        public static string SendPutJson(string url, string jsonData, int timeoutMs = 5000)
        {
            string result = string.Empty;

            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "PUT";
                webRequest.Timeout = timeoutMs;          // 请求超时时间
                webRequest.ReadWriteTimeout = timeoutMs; // 读写超时时间

                webRequest.Headers.Add("x-requested-with", "XMLHttpRequest");
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.ContentType = "application/json;charset=utf-8";
                webRequest.Accept = "*/*";
                webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";

                // 写入请求数据
                byte[] data = Encoding.UTF8.GetBytes(jsonData ?? "");
                // Uses the byte length as in SendPostJson; a null jsonData gives an empty body.
                webRequest.ContentLength = data.Length;
                using (var reqStream = webRequest.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }

                // 获取响应
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch (WebException webEx)
            {
                // 非 200 响应会抛出 WebException
                var response = webEx.Response as HttpWebResponse;
                if (response != null)
                {
                    try
                    {
                        using (var responseStream = response.GetResponseStream())
                        using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                    catch { }
                }

                // As in SendPostJson, an entry is logged only if the error response had no
                // readable body.
                if (string.IsNullOrEmpty(result))
                    AppLog.Error("SendPutJson WebException: " + webEx.Message, webEx, "[HttpRequest]");
            }
            catch (Exception ex)
            {
                AppLog.Error("SendPutJson Exception: " + ex.Message, ex, "[HttpRequest]");
            }

            return result;
        }







        /// <summary>
        /// GET counterpart of SendPostJson, with the same timeouts and error handling. fullUrl must
        /// already carry any query string. No body is written, so ContentType only labels the
        /// request. The x-requested-with header and the Expect100Continue setting are not applied
        /// here.
        /// </summary>
        public static string SendGetJson(string fullUrl, int timeoutMs = 5000)
        {
            string result = string.Empty;

            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(fullUrl);
                webRequest.Method = "GET";
                webRequest.Timeout = timeoutMs;          // 请求超时时间
                webRequest.ReadWriteTimeout = timeoutMs; // 读写超时时间

                webRequest.ContentType = "application/json;charset=utf-8";
                webRequest.Accept = "*/*";
                webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";

                // 获取响应
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch (WebException webEx)
            {
                // 非200响应会抛出 WebException，尝试读取响应体
                var response = webEx.Response as HttpWebResponse;
                if (response != null)
                {
                    try
                    {
                        using (var responseStream = response.GetResponseStream())
                        using (var reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                    catch { }
                }

                // An error status with a body returns that body; only an empty result is logged.
                if (string.IsNullOrEmpty(result))
                    AppLog.Error("SendGetJson WebException: " + webEx.Message, webEx, "[HttpRequest]");
            }
            catch (Exception ex)
            {
                AppLog.Error("SendGetJson Exception: " + ex.Message, ex, "[HttpRequest]");
            }

            return result;
        }







        /// <summary>
        /// 发送HTTP GET请求（完整URL）
        /// </summary>
        /// <param name="fullUrl">完整的请求地址（包含参数）</param>
        /// <returns>服务器响应内容</returns>
        public static string SendGetByFullUrl(string fullUrl)
        {
            string result = string.Empty;
            StreamReader streamReader = null;

            try
            {

                // No Timeout or ReadWriteTimeout is set, so HttpWebRequest's defaults apply, which
                // is 100 seconds for the response.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(fullUrl);
                webRequest.Method = "GET";


                webRequest.ContentType = @"application/json;charset=utf-8";
                webRequest.Accept = @"*/*";
                webRequest.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";

                // An error status throws here. Unlike in SendGetJson, the error body is not read,
                // and the method returns an empty string.
                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));

                result = streamReader.ReadToEnd();

                // On success this closes the reader, stream and response in order. If an exception
                // happens earlier, the catch closes any error response and finally closes the
                // reader if it was created.
                streamReader.Close();
                responseStream.Close();
                httpWebResponse.Close();

            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                // Errors go only to the console, not to AppLog, and are not rethrown.
                Console.WriteLine("SendGetByFullUrl 异常：" + ex.Message);
            }
            finally
            {
                // After the success path, a second Close on the reader has no effect, so this
                // check only matters when an exception left the reader open.
                if (streamReader != null)
                    streamReader.Close();
            }


            return result;
        }



        public static string SendGet(string url, string param)
        {
            string result = string.Empty;
            StreamReader streamReader = null;

            try
            {
                string urlNameString = url + "/" + param;
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(urlNameString);
                webRequest.Method = "GET";


                webRequest.ContentType = @"application/json;charset=utf-8";
                webRequest.Accept = @"*/*";
                webRequest.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";

                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));

                result = streamReader.ReadToEnd();



                streamReader.Close();
                responseStream.Close();
                httpWebResponse.Close();

                // Clearing streamReader makes the finally block skip a second Close on the success
                // path.
                streamReader = null;
                responseStream = null;
                httpWebResponse = null;


            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                Console.WriteLine("发送GET请求出现异常：" + ex.Message);
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }


            return result;
        }




        /// <summary>
        /// Synchronous POST that, unlike SendPostJson, sets no timeouts, writes the body through a
        /// StreamWriter, and rethrows every exception after printing it, so error statuses reach
        /// the caller as WebException.
        /// </summary>
        public static string SendPost(string url, string jsonData)
        {

            string result = string.Empty;
            try
            {
                // A new CookieContainer for each call: cookies the server sets are captured for
                // this response only and are not sent on later calls.
                CookieContainer cookie = new CookieContainer();
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

                webRequest.Method = "POST";


                webRequest.Headers.Add("x-requested-with", "XMLHttpRequest");
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.ContentType = "application/json;charset=utf-8";
                webRequest.Accept = @"*/*";
                webRequest.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";
                // jsonData must not be null here. The count matches what the StreamWriter writes,
                // because StreamWriter(Stream) encodes UTF-8 without a byte order mark.
                webRequest.ContentLength = Encoding.UTF8.GetByteCount(jsonData);
                webRequest.CookieContainer = cookie;

                using (StreamWriter requestWriter = new StreamWriter(webRequest.GetRequestStream()))
                {
                    requestWriter.Write(jsonData);
                }

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                // Fills webResponse.Cookies from the container for the final response URI; only
                // the body string is returned.
                webResponse.Cookies = cookie.GetCookies(webResponse.ResponseUri);


                using (Stream s = webResponse.GetResponseStream())
                {
                    // The reader detects the encoding from a byte order mark and otherwise reads
                    // UTF-8.
                    using (StreamReader sr = new StreamReader(s))
                    {
                        result = sr.ReadToEnd();
                        sr.Close();
                    }
                    s.Close();
                }

                webResponse.Close();

                webResponse = null;
                webRequest = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("发送POST请求出现异常：" + ex.Message);
                // throw; without an argument keeps the original stack trace.
                throw;

            }
            return result;
        }





        /// <summary>
        /// Async form of SendGet, with the same url + "/" + param address and headers. It sets no
        /// timeouts and takes no cancellation token, and every exception is printed and rethrown
        /// rather than swallowed.
        /// </summary>
        public static async Task<string> SendGetAsync(string url, string param)
        {
            string result = string.Empty;
            StreamReader streamReader = null;

            try
            {
                string urlNameString = url + "/" + param;
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(urlNameString);
                webRequest.Method = "GET";

                webRequest.ContentType = @"application/json;charset=utf-8";
                webRequest.Accept = @"*/*";
                webRequest.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";

                // Awaiting GetResponseAsync frees the calling thread while it waits; an error
                // status surfaces as WebException in the general catch.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await webRequest.GetResponseAsync())
                {
                    Stream responseStream = httpWebResponse.GetResponseStream();
                    streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));

                    result = await streamReader.ReadToEndAsync();

                    streamReader.Close();
                    responseStream.Close();
                }
            }
            catch (OperationCanceledException ex)
            {
                // 处理请求被取消的异常
                Console.WriteLine(ex);
                // Rethrows so callers see the cancellation unchanged. This catch must sit before
                // the general one, because C# rejects a catch for a derived exception type placed
                // after its base type.
                throw;
            }
            catch (Exception ex)
            {
                // 处理请求出现的异常
                Console.WriteLine("发送GET请求出现异常：" + ex.Message);
                throw;
            }
            finally
            {
                // On the success path the reader is already closed, and a second Close has no
                // effect.
                streamReader?.Close();
            }

            return result;
        }


        /// <summary>
        /// 带取消功能的异步 GET 请求
        /// </summary>
        public static async Task<string> SendGetAsync(string url, string param, CancellationToken cancellationToken)
        {
            string result = string.Empty;
            StreamReader streamReader = null;

            try
            {
                string urlNameString = url + "/" + param;
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(urlNameString);
                webRequest.Method = "GET";

                webRequest.ContentType = @"application/json;charset=utf-8";
                webRequest.Accept = @"*/*";
                webRequest.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";

                // Only the wait for the response is tied to cancellationToken. The body read below
                // takes no token, so once headers arrive the read completes or fails on its own.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await webRequest.GetResponseAsync().WithCancellation(cancellationToken))
                {
                    Stream responseStream = httpWebResponse.GetResponseStream();
                    streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));

                    result = await streamReader.ReadToEndAsync();

                    streamReader.Close();
                    responseStream.Close();
                }
            }
            catch (OperationCanceledException ex)
            {
                // 处理请求被取消的异常
                Console.WriteLine(ex);
                // Prints the whole exception rather than just its message, then rethrows, so
                // callers catching OperationCanceledException see it as is.
                throw;
            }
            catch (Exception ex)
            {
                // 处理请求出现的异常
                Console.WriteLine("发送GET请求出现异常：" + ex.Message);
                throw;
            }
            finally
            {
                streamReader?.Close();
            }

            return result;
        }





        /// <summary>
        /// Async form of SendPost: a new cookie container for each call, no timeouts, no
        /// cancellation token, and every exception printed and rethrown.
        /// </summary>
        public static async Task<string> SendPostAsync(string url, string jsonData)
        {

            string result = string.Empty;
            try
            {
                CookieContainer cookie = new CookieContainer();
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

                webRequest.Method = "POST";

                webRequest.Headers.Add("x-requested-with", "XMLHttpRequest");
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.ContentType = "application/json;charset=utf-8";
                webRequest.Accept = "*/*";
                webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";
                // jsonData must not be null; the count matches the UTF-8 output of the
                // StreamWriter below.
                webRequest.ContentLength = Encoding.UTF8.GetByteCount(jsonData);
                webRequest.CookieContainer = cookie;

                // Disposing the writer flushes the body and closes the request stream before the
                // response is requested.
                using (StreamWriter requestWriter = new StreamWriter(await webRequest.GetRequestStreamAsync()))
                {
                    requestWriter.Write(jsonData);
                }

                // The nested usings dispose the response, stream and reader even when reading
                // fails.
                using (HttpWebResponse webResponse = (HttpWebResponse)await webRequest.GetResponseAsync())
                {

                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            result = await reader.ReadToEndAsync();
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // 处理请求被取消的异常
                Console.WriteLine(ex);
                throw;
            }
            catch (Exception ex)
            {
                // 处理请求出现的异常
                Console.WriteLine("发送POST请求出现异常：" + ex.Message);
                throw;
            }
            return result;
        }




        /// <summary>
        /// POST JSON; the token abandons the wait for the response with OperationCanceledException,
        /// and a non-success status throws WebException.
        /// </summary>
        public static async Task<string> SendPostAsync(string url, string jsonData, CancellationToken cancellationToken)
        {
            // Unlike the other POST helpers, this one has no try/catch and sets no timeouts. It
            // sends no user agent, no x-requested-with header and no cookies, and every exception
            // reaches the caller unchanged.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ServicePoint.Expect100Continue = false;
            webRequest.ContentType = "application/json;charset=utf-8";
            webRequest.Accept = "*/*";
            // A null jsonData sends an empty body. ContentLength is the UTF-8 byte count, for
            // example 7 for {"a":1}.
            byte[] data = Encoding.UTF8.GetBytes(jsonData ?? "");
            webRequest.ContentLength = data.Length;

            // The token is passed to the wait for the request stream and to WriteAsync, as well as
            // to the response wait below.
            using (Stream requestStream = await webRequest.GetRequestStreamAsync().WithCancellation(cancellationToken))
            {
                await requestStream.WriteAsync(data, 0, data.Length, cancellationToken);
            }
            using (HttpWebResponse webResponse = (HttpWebResponse)await webRequest.GetResponseAsync().WithCancellation(cancellationToken))
            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
            {
                // Returning inside the usings disposes the reader and response after the read
                // completes; the read itself takes no token.
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Same as the two-argument SendPostAsync, plus an Authorization header. A null third
        /// argument selects this overload, because null cannot convert to CancellationToken. There
        /// is no separate cancellation catch; every exception is printed and rethrown.
        /// </summary>
        public static async Task<string> SendPostAsync(string url, string jsonData, string token)
        {

            string result = string.Empty;
            try
            {
                CookieContainer cookie = new CookieContainer();
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

                webRequest.Method = "POST";

                webRequest.Headers.Add("x-requested-with", "XMLHttpRequest");
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.ContentType = "application/json;charset=utf-8";
                webRequest.Accept = "*/*";
                // token is sent exactly as given, so a bearer token must already carry its "Bearer
                // " prefix.
                webRequest.Headers.Add("Authorization", token);
                webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1;SV1)";
                // jsonData must not be null; the byte count matches the StreamWriter's UTF-8
                // output.
                webRequest.ContentLength = Encoding.UTF8.GetByteCount(jsonData);
                webRequest.CookieContainer = cookie;

                using (StreamWriter requestWriter = new StreamWriter(await webRequest.GetRequestStreamAsync()))
                {
                    requestWriter.Write(jsonData);
                }

                using (HttpWebResponse webResponse = (HttpWebResponse)await webRequest.GetResponseAsync())
                {

                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            result = await reader.ReadToEndAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 处理请求出现的异常
                Console.WriteLine("发送POST请求出现异常：" + ex.Message);
                throw;
            }
            return result;
        }




    }
}
