// Stands in for CefSharp (CefSharp.Wpf's ChromiumWebBrowser), written from this project's callers (the shell's
// HomeworkDetail): only the members they use. The page is shown by WebView2.
using Microsoft.Web.WebView2.Wpf;

namespace CefSharp.Wpf
{
    /// <summary>The browser control, a WebView2.</summary>
    public class ChromiumWebBrowser : WebView2 { }
}

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        /// <summary>Shows <paramref name="html"/> as the page, once the browser is ready; WebView2 takes the string itself, so <paramref name="base64Encode"/> changes nothing.</summary>
        public static async void LoadHtml(this CefSharp.Wpf.ChromiumWebBrowser browser, string html, bool base64Encode = false)
        {
            try
            {
                await browser.EnsureCoreWebView2Async();
                browser.NavigateToString(html);
            }
            catch (System.Exception ex)
            {
                // As a CefSharp load, a failure (such as no WebView2 runtime) is not thrown to the caller.
                System.Diagnostics.Trace.TraceError("LoadHtml failed: " + ex);
            }
        }
    }
}
