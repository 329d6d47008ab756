// Stand-in for the Edge WebView2 control and WebView2.DevTools.Dom: there is no browser engine
// here. The control loads an address over HTTP, keeps the page's HTML and shows the address and
// the page's text; the DevTools context reads that HTML.
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// Acts as a browser view with no engine: setting Source fetches the address over HTTP, keeps
    /// its HTML and raises NavigationCompleted, and a newer navigation or Stop drops an older
    /// fetch's result. CoreWebView2 exists from construction here, unlike the real control, which
    /// sets it only after initialization.
    /// </summary>
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; set; }
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 View;

        public CoreWebView2(WinForms.WebView2 view) => View = view;

        public void OpenDevToolsWindow() => new Form
        {
            Text = "DevTools " + View.Source,
            Controls = { new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Text = View.Html } }
        }.Show();
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly TextBox Page = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
        private Uri source;
        private int navigation;

        public string Html { get; private set; } = "";
        public CoreWebView2 CoreWebView2 { get; }
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public WebView2()
        {
            Controls.Add(Page);
            CoreWebView2 = new CoreWebView2(this);
        }

        public Uri Source
        {
            get => source;
            set
            {
                if (InvokeRequired)
                {
                    Invoke(new Action(() => Source = value));
                    return;
                }
                source = value;
                Navigate(value, ++navigation);
            }
        }

        public void Stop() => navigation++;

        private async void Navigate(Uri uri, int id)
        {
            var args = new CoreWebView2NavigationCompletedEventArgs();
            string html;
            try
            {
                using (var response = await Http.GetAsync(uri))
                {
                    args.IsSuccess = response.IsSuccessStatusCode;
                    html = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                html = ex.Message;
            }
            if (id != navigation || IsDisposed)
                return;
            Html = html;
            Page.Text = uri + Environment.NewLine + Regex.Replace(html, "<[^>]*>", " ");
            NavigationCompleted?.Invoke(this, args);
        }
    }
}

namespace WebView2.DevTools.Dom
{
    public class WebView2DevToolsContext
    {
        private readonly Microsoft.Web.WebView2.WinForms.WebView2 View;

        public WebView2DevToolsContext(Microsoft.Web.WebView2.WinForms.WebView2 view) => View = view;

        public Task<string> GetContentAsync() => Task.FromResult(View.Html);

        public Task ResetAsync()
        {
            View.Source = View.Source;
            return Task.CompletedTask;
        }

        public Task DisposeAsync() => Task.CompletedTask;
    }
}
