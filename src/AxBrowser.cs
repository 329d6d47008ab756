/*
 * Wraps a WebView2 control with a DevTools context and raises events as it starts and loads pages.
 * InitBrowser prepares the session folder and sets the first address. Each finished navigation
 * raises BrowserReady, raises ResponseFiltered when the address contains an entry of FilterUrls,
 * and passes the address to the hosting form once a driver exists. OpenUrlWait sets up the browser
 * and driver on demand, then navigates and waits for an expected address within a time limit.
 * AxSessionService deletes the files under the same session folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using WebView2.DevTools.Dom;
using WebView = Microsoft.Web.WebView2.WinForms.WebView2;

namespace Obsalin
{
    /// <summary>The embedded browser: its view, its driver and the events the tool listens to.</summary>
    public class AxBrowser
    {
        public ObsalinBrowserConfig Cfg;
        public WebView WebView = new WebView { Dock = DockStyle.Fill };
        public WebView2DevToolsContext Driver;
        public AxSessionService SessionService;
        /// <summary>
        /// Substrings matched against each loaded address; an empty list never raises
        /// ResponseFiltered.
        /// </summary>
        public List<string> FilterUrls = new List<string>();

        public event Action BrowserInitiated;
        public event Action BrowserReady;
        public event Action DriverInitiated;
        public event EventHandler<ObsalinEventArgs> ResponseFiltered;

        public AxBrowser(ObsalinBrowserConfig cfg)
        {
            Cfg = cfg;
            SessionService = new AxSessionService(cfg);
            WebView.NavigationCompleted += OnNavigationCompleted;
        }

        /// <summary>
        /// The folder is emptied only when the config asks for it and is created in any case.
        /// Setting Source starts the navigation, so OnNavigationCompleted fires afterwards.
        /// </summary>
        public async Task InitBrowser()
        {
            if (Cfg.DeleteFolderBeforeStart && Directory.Exists(Cfg.SessionFolder))
                Directory.Delete(Cfg.SessionFolder, true);
            Directory.CreateDirectory(Cfg.SessionFolder);
            BrowserInitiated?.Invoke();
            WebView.Source = new Uri(Cfg.OpeningUrl);
        }

        private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var address = WebView.Source.ToString();
            BrowserReady?.Invoke();
            if (FilterUrls.Any(address.Contains))
                ResponseFiltered?.Invoke(this, new ObsalinEventArgs { Url = address });
            // The form is not called back until InitDriver has run, and a host form that is not a
            // FrmWithCallBack is skipped.
            if (Driver != null)
                (WebView.FindForm() as FrmWithCallBack)?.CallBack(address);
        }

        /// <summary>
        /// The script argument is not used here, and the result is always true.
        /// </summary>
        public async Task<bool> InitDriver(string script)
        {
            Driver = new WebView2DevToolsContext(WebView);
            DriverInitiated?.Invoke();
            return true;
        }

        /// <summary>Opens url and waits for a loaded address that fits, or for the timeout.</summary>
        private async Task<bool> OpenAndWait(string url, Func<string, bool> fits, int ms)
        {
            // The temporary handler completes the task on the first loaded address that fits, and
            // TrySetResult ignores later matches. The handler is removed after either outcome, so
            // later navigations leave the finished task alone.
            var loaded = new TaskCompletionSource<bool>();
            EventHandler<CoreWebView2NavigationCompletedEventArgs> handler = (s, e) =>
            {
                if (fits(WebView.Source.ToString()))
                    loaded.TrySetResult(true);
            };
            WebView.NavigationCompleted += handler;
            WebView.Source = new Uri(url);
            // True only if a fitting address loads within ms milliseconds; with ms 30000, a page
            // that finishes after 40 seconds gives false.
            var done = await Task.WhenAny(loaded.Task, Task.Delay(ms)) == loaded.Task;
            WebView.NavigationCompleted -= handler;
            return done;
        }

        /// <summary>
        /// Accepts any address, so this just waits for the next finished navigation.
        /// </summary>
        public Task NavigateAndWaitAsync(string url, int ms) => OpenAndWait(url, a => true, ms);

        public async Task OpenUrlWait(string url, string waitUrl, List<string> responses, int ms)
        {
            if (WebView.Source == null)
                await InitBrowser();
            if (Driver == null)
                await InitDriver("");
            // Succeeds when the loaded address begins with waitUrl or with any entry of responses.
            // If that does not happen within ms, waitUrl itself is opened and awaited once more,
            // and that result is not checked.
            if (!await OpenAndWait(url, a => a.StartsWith(waitUrl) || responses.Any(a.StartsWith), ms))
                await NavigateAndWaitAsync(waitUrl, ms);
        }

        public void OpenDevToolsWindow()
        {
            if (Cfg.IsDebug)
                WebView.CoreWebView2.OpenDevToolsWindow();
        }

        /// <summary>
        /// Clearing Driver stops OnNavigationCompleted from calling the form back. The view is
        /// detached from its parent before it is disposed.
        /// </summary>
        public void DisposeBrowser()
        {
            Driver = null;
            WebView.Parent?.Controls.Remove(WebView);
            WebView.Dispose();
        }
    }

    /// <summary>The browser's stored session: its cache files under the session folder.</summary>
    public class AxSessionService
    {
        private readonly ObsalinBrowserConfig Cfg;

        public AxSessionService(ObsalinBrowserConfig cfg) => Cfg = cfg;

        /// <summary>
        /// Runs on a worker thread and deletes every file in all subfolders, but leaves the folders
        /// themselves.
        /// </summary>
        public Task ClearCache() => Task.Run(() =>
        {
            foreach (var file in Directory.GetFiles(Cfg.SessionFolder, "*", SearchOption.AllDirectories))
                File.Delete(file);
        });
    }
}
