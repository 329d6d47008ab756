/*
 * Hosts an embedded WebView2 browser for one account and drives a scraping session through it,
 * with buttons to start, stop and resume, and shared state held in the Session object.
 * SetupBrowser builds the browser and subscribes its events; when the driver-initiated event
 * fires, Browser.Driver is copied into Driver, which later handlers need. Start runs login on a
 * background task, StartScrape prepares the session and navigates to the search page, and Stop or
 * StopScrape ends it. Two timers save progress periodically, and SaveSession writes Session to a
 * JSON file named by its Id.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using WebView2.DevTools.Dom;
using Timer = System.Windows.Forms.Timer;

namespace Obsalin
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class FrmAutoscout24Ch : FrmWithCallBack
    {
        private System.ComponentModel.IContainer components = null;

        // Declare
        private AxLog Log;

        private AxScrape Result;
        private AxBrowser Browser;
        /// <summary>
        /// Holds the state the handlers share: the processing flag, limits, category, list ids and
        /// counters; SaveSession serializes it whole.
        /// </summary>
        private AppSession Session;
        public Account Account;

        public object FrmMenu;
        public int ToolId = 98;
        public string ToolCode = "";
        public string ToolName = "";
        public string UrlUtama = "";
        public int CountNewMessage = 0;
        private WebView2DevToolsContext Driver;

        private bool IsLastSessionNotCompleted = false;
        private DateTime LastUpdateSession = DateTime.Now;
        private List<string> LstStr = [];
        private readonly HtmlParser Parser = new();
        /// <summary>
        /// Created disabled with a 30000 ms interval; StartScrape starts it.
        /// </summary>
        private readonly System.Timers.Timer timerSaveSetting = new()
        {
            Interval = 30000,
            Enabled = false
        };
        /// <summary>
        /// Created disabled with a 3000 ms interval; StartScrape starts it, and
        /// BtnOtherOptions_Click starts it again while a session is processing.
        /// </summary>
        private readonly System.Timers.Timer timerSaveToDb = new()
        {
            Interval = 3000,
            Enabled = false
        };

        private UISplitContainer MainContainer;
        private UITabControl Tab1;
        private TabPage TabProcess;
        private TabPage TabResult;
        private TabPage TabLogs;
        private UIButton BtnProses;
        private UICheckBox IsLoadImages;
        private UIButton BtnExportToExcel;
        private UILabel LblOptions;
        private UILabel LblLimitResults;
        private UITextBox LimitResults;
        private UILabel LblData;
        private UICheckBox IsDebug;
        private UIButton BtnActions;
        private UIProcessBar Progres;
        private UIButton BtnOtherOptions;
        private UIProgressIndicator Waiting;
        private Timer TimerWaiting;
        private UIComboBox Category;
        private UILabel LblCategory;
        private UIButton BtnContinue;
        private UILabel LblSaveToList;
        private UIComboTreeView SaveToList;
        private UISymbolButton BtnAddList;
        private UISymbolButton BtnRefreshList;
        private UIContextMenuStrip MnActions;
        private ToolStripMenuItem MnClearCache;
        private ToolStripMenuItem MnTest;

        public FrmAutoscout24Ch(Account account, object frmMenu)
        {
            InitializeComponent();
            Attach(account, frmMenu);
        }

        private void BtnProses_Click(object sender, EventArgs e)
        {
            // The same button toggles: it starts when nothing is processing and stops otherwise,
            // so a second click on a running session stops it.
            if (!Session.IsProcessing)
                BtnStart_Click(sender, e);
            else
            {
                StopScrape();
                AddLog(BaseConfig<TranslationText>.Current.StopByUser, $"⠻⠜⠔⠝", true);
            }
        }

        private void BtnContinue_Click(object sender, EventArgs e)
        {
            // RestoreLastState is marshalled onto the UI thread with Invoke.
            this.Invoke(new Action(RestoreLastState));
        }

        private async void BtnAddList_Click(object sender, EventArgs e)
        {
            await SetDataList(false);
        }

        private async void BtnRefreshList_Click(object sender, EventArgs e)
        {
            await SetDataList(true);
        }

        private void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            Result.ExportData("");
        }

        private void BtnActions_Click(object sender, EventArgs e)
        {
            BtnActions.ShowContextMenuStrip(MnActions, 0, BtnActions.Height);
        }

        private async void BtnOtherOptions_Click(object sender, EventArgs e)
        {
            // Driver is read once into a local so that the null check and the call below use the
            // same instance.
            var driver = Driver;
            if (driver == null)
                return;
            // AxMessageBoxService keeps its inputs in static members, so they are set before the
            // page source is fetched and cleared afterwards; this stops a later call from seeing
            // this operation's name, URL or page source.
            AxMessageBoxService.OperationName = "Ga";
            AxMessageBoxService.Url = Browser.WebView.Source.ToString();
            await AxMessageBoxService.GetPartialPageSourceAsync(driver, "body", Account);
            AxMessageBoxService.Show(Session, Parser);
            AxMessageBoxService.OperationName = "";
            AxMessageBoxService.Url = "";
            AxMessageBoxService.PageSource = "";
            // Saving is turned back on only while a session is running, so the database timer is
            // not started outside a session.
            if (Session.IsProcessing)
            {
                timerSaveToDb.Start();
                Result.IsAllowSaveToFile = true;
            }
        }

        private async void MnClearCache_Click(object sender, EventArgs e)
        {
            // The browser cache is cleared before the driver is reset.
            await Browser.SessionService.ClearCache();
            await Driver.ResetAsync();
        }

        private void MnTest_Click(object sender, EventArgs e)
        {
        }

        private async void Category_SelectedIndexChanged(object sender, EventArgs e)
        {
            await SetDataList();
        }

        private void LimitResults_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marking the key as handled keeps the text box from acting on Enter itself; Enter
                // then works like a click on the start/stop button, so it also stops a running
                // session.
                e.Handled = true;
                BtnProses_Click(this, e);
            }
        }

        private void LimitResults_TextChanged(object sender, EventArgs e)
        {
            // TargetLimit changes only for non-empty numeric text; clearing the box or typing
            // letters keeps the previous limit.
            if (string.IsNullOrEmpty(LimitResults.Text) == false)
                if (LimitResults.Text.IsNumber())
                    Session.TargetLimit = Convert.ToInt32(LimitResults.Text);
        }

        private void IsDebug_CheckedChanged(object sender, EventArgs e)
        {
            Session.IsDebug = IsDebug.Checked;
            // The debug flag lives in both Session and the browser config, and the browser part is
            // skipped while Browser has not been created.
            if (Browser != null) Browser.Cfg.IsDebug = IsDebug.Checked;
        }

        private void IsLoadImages_CheckedChanged(object sender, EventArgs e)
        {
            if (Browser != null) Browser.Cfg.IsAllowImages = IsLoadImages.Checked;
        }

        private void TimerWaiting_Tick(object sender, EventArgs e)
        {
            this.Invoke(new Action(HideWaitingIndicator));
        }

        private void OnBrowserInitiated()
        {
            try
            {
                // ApplyFilterUrls runs on the UI thread, and any exception from Invoke is
                // swallowed so that the browser event never throws.
                this.Invoke(new Action(ApplyFilterUrls));
            }
            catch
            {
            }
        }

        private async void OnBrowserReady()
        {
            int id = 0;
            try
            {
                var driver = Driver;
                if (driver == null)
                    return;
                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                App.Error(ex, $"OnBrowserReady ({id})");
            }
        }

        private async void OnDriverInitiated()
        {
            int id = 0;
            try
            {
                // This assignment is what fills the Driver field; until this handler runs, Driver
                // stays null and handlers such as BtnOtherOptions_Click return early.
                var driver = Driver = Browser.Driver;
                if (driver == null)
                    return;
                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                App.Error(ex, $"OnWebViewInitiated ({id})");
            }
        }

        private void OnResponseFiltered(object sender, ObsalinEventArgs e)
        {
        }

        private void OnResultOpenUrl(object sender, string e) => Browser.WebView.Source = new Uri(e);

        private void OnTimerSaveToDb(Object source, EventArgs e)
        {
            try
            {
                // The timer is stopped while saving and restarted in finally, so saves don't
                // overlap and the timer keeps running even when a save throws.
                timerSaveToDb.Stop();
                SaveToMyObsaLin();
            }
            catch
            {
            }
            finally
            {
                timerSaveToDb.Start();
            }
        }

        private void SetupBrowser()
        {
            // id records how far setup got, so the error log line shows which step failed: 1 for
            // config and construction, 2 for event subscription, 3 for adding the view.
            int id = 0;
            try
            {
                id = 1;
                // The session folder is built from App.PathSessions, the account code and the
                // account id, giving each account its own browser profile folder.
                string folder = $"{App.PathSessions}" + $"{Account.Code}" + "퇢" + $"{Account.Id}" + "ྚ";
                string category = GetCategoryId(Session.Category);
                string opening = UrlUtama + "Ꚙ" + category;
                // Automatic browser and driver start-up are both off, so creating AxBrowser does
                // not start them; the events below report when each is ready.
                var info = new ObsalinBrowserConfig
                {
                    IsDefaultImageDetection = true,
                    SessionFolder = folder,
                    OpeningUrl = opening,
                    AutoInitBrowser = false,
                    AutoInitDriver = false,
                    AutoOpenDevTools = false,
                    IsAllowImages = IsLoadImages.Checked,
                    DeleteFolderBeforeStart = false,
                    IsDebug = IsDebug.Checked,
                };
                Browser = new AxBrowser(info);
                id = 2;
                Browser.BrowserInitiated += OnBrowserInitiated;
                Browser.BrowserReady += OnBrowserReady;
                Browser.DriverInitiated += OnDriverInitiated;
                Browser.ResponseFiltered += OnResponseFiltered;
                id = 3;
                // The WebView is placed in the left panel of the split container.
                MainContainer.Panel1.Controls.Add(Browser.WebView);
            }
            catch (Exception ex)
            {
                AddLog($"E Browser -> {id} | {ex.Message}", "ᕖᕡᕡᕼᕡ", true);
            }
        }

        private async void StartScrape()
        {
            string Kategori = GetCategoryId(Session.Category);
            // Only "NewSession" gets a new Id; "LoopScrape" keeps the Id and resets the message
            // counter, and any other state keeps both unchanged.
            switch (Session.State)
            {
                case "NewSession":
                    // Id joins ToolId, the account id and a timestamp down to the minute, so two
                    // new sessions for one account within the same minute get the same Id and the
                    // same JSON file.
                    Session.Id = $"{ToolId}{Account.Id}{DateTime.Now:yyyyMMddHHmm}";
                    break;

                case "LoopScrape":
                    CountNewMessage = 0;
                    break;
            }
            Session.StartTime = DateTime.Now;
            await SetDataList();
            Log = new AxLog(Account.Status, LblData);
            Session.IsProcessing = true;
            timerSaveToDb.Start();
            timerSaveSetting.Start();
            Result.IsAllowSaveToFile = true;
            // The session is saved once after it is marked as processing, so the JSON file on disk
            // shows the running state from the start.
            SaveSession();
            string url = $"{UrlUtama}search?atype=Ꚙ&cat={Kategori}&paintTypes=metallized&damage=undamaged&sort=4&";
            Session.Url = url;
            // Navigation happens only when the browser is not already on this URL, so restarting
            // on the same search does not reload the page.
            if (Browser.WebView.Source.ToString() != url)
                Browser.WebView.Source = new Uri(url);
            Browser.OpenDevToolsWindow();
        }

        private void StopScrape()
        {
            this.Invoke(new Action(ApplyStoppedState));
        }

        public async void SaveSession(bool SaveData = false)
        {
            try
            {
                string jsonString = JsonConvert.SerializeObject(Session, Formatting.Indented);
                string fileName = $@"{App.PathSessions}\{Session.Id}.json";
                System.IO.File.WriteAllText(fileName, jsonString);
                // Result data is saved only when asked; the log is always saved.
                if (SaveData) await Result?.SaveData();
                await Log?.SaveData();
                // IsChanged is cleared only after the file and the data saves succeed; on an
                // exception it keeps its value and the error goes to App.Error.
                Session.IsChanged = false;
            }
            catch (Exception ex)
            {
                App.Error(ex);
            }
        }

        public async void SaveToMyObsaLin()
        {
            try
            {
                new { UrlUtama = Session.Url, MessageRead = Session.ResultCount, MessageSent = Session.ResultSent, Category = 2 }.SaveToMyObsaLin(Session);
            }
            catch (Exception ex)
            {
                Session.AddLog("ModPostMitra", ex.Message, true);
            }
        }

        public async Task SetDataList(bool CallFromRefresh = false)
        {
            try
            {
                using var http = new System.Net.Http.HttpClient();
                // The lists come from the API as a JSON array of objects with "id" and "name";
                // parsing happens before the tree is cleared, so if the request or the parse
                // fails, the old nodes stay in place.
                var lists = JArray.Parse(await http.GetStringAsync($"{App.UrlApi}lists?account={Account.Id}"));
                SaveToList.Nodes.Clear();
                foreach (var list in lists)
                    SaveToList.Nodes.Add(new TreeNode((string)list["name"]) { Name = (string)list["id"], Checked = Session.ListIds.Contains((string)list["id"]) });
                // The count is logged only for an explicit refresh, not when the list is reloaded
                // by a category change or a session start.
                if (CallFromRefresh)
                    AddLog($"{lists.Count} lists loaded.", AppLogLevel.Info.ToString(), true);
            }
            catch (Exception ex)
            {
                AddLog($"Lists not loaded: {ex.Message}", AppLogLevel.Error.ToString(), true);
            }
        }

        public async void Start()
        {
            // The whole login sequence runs inside Task.Run, off the UI thread.
            await Task.Run(async () =>
            {
                await SiteLogin.Begin(Account);
                var alamat = $"https://{ToolCode}/{Account.Id}/";
                // When the account address fails IsValidUrl, the login page is opened and the code
                // waits, first with a 10000 timeout and then up to 30 for the login form to become
                // visible, before SiteLogin.End is called.
                if (!await alamat.IsValidUrl())
                {
                    await Browser.OpenUrlWait(alamat, $"{UrlUtama}login/login?role=customer", new() { "https://customer-api.autoscout24.id/configurations" }, 10000);
                    await Driver.WaitForVisible(SiteLogin.FormSelector, new Dictionary<string, string>() { ["P"] = "1" }, null, 30);
                    SiteLogin.End();
                }
                // These three steps run in this order on the shared Driver after login, each keyed
                // by ToolCode and the account.
                await SaveEncoded.Save(Driver, $"{ToolCode}", Account);
                await SaveRender.Save(Driver, $"{ToolCode}", Account);
                await RemoveEventListener.Apply(Driver, $"{ToolCode}", "", Account);
                Session.LastProcess = "";
            });
        }

        public void Stop()
        {
            // The processing flag is cleared first, before the log, results, driver and browser
            // are stopped and disposed.
            Session.IsProcessing = false;
            this.Log?.Stop();
            Result?.Stop();
            Driver?.DisposeAsync();
            Browser?.DisposeBrowser();
        }

        public void ResetCount() => this.CountNewMessage = 0;
    }
}
