/*
 * Runs the scrape as a three-step flow. Step1 reads a search page, collects listing addresses up
 * to the target limit and follows the next-page link. Step2 reads one listing into a lead, then
 * opens the next listing that has no result yet. Step3 posts every lead, with the chosen lists, to
 * the service and stops. Each new page opens after a random wait and only while
 * Session.IsProcessing holds, so clearing that flag ends the chain. Attach resumes an unfinished
 * session from the newest saved file, or starts a new one, and wires the result grid, log and
 * timers to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Sunny.UI;

namespace Obsalin
{
    public partial class FrmAutoscout24Ch : FrmWithCallBack
    {
        /// <summary>
        /// Step holds one of these three values to mark the next handler; ApplyStoppedState resets
        /// it to the first.
        /// </summary>
        private const int Step1_Navigation = 1;
        private const int Step2_Content = 2;
        private const int Step3_Save = 3;
        private int Step = Step1_Navigation;
        private static readonly Random Random = new();
        /// <summary>
        /// Display names mapped to the ids that GetCategoryId returns; any other name gives an
        /// empty id.
        /// </summary>
        private readonly Dictionary<string, string> Categories = new() { ["Cars"] = "1", ["Motorbikes"] = "2", ["Utility vehicles"] = "3" };

        private void Attach(Account account, object frmMenu)
        {
            Account = account;
            FrmMenu = frmMenu;
            ToolName = "Autoscout24.ch";
            UrlUtama = App.UrlUtama;
            ToolCode = new Uri(UrlUtama).Authority;
            // Picks the most recently written session file whose name starts with the tool id and
            // account id; if none is found, a fresh session starts.
            var file = Directory.GetFiles(App.PathSessions, $"{ToolId}{Account.Id}*.json").OrderBy(File.GetLastWriteTime).LastOrDefault();
            var last = file == null ? null : JsonConvert.DeserializeObject<AppSession>(File.ReadAllText(file));
            // A session saved while still processing was interrupted, so it is resumed with the
            // flag cleared and IsLastSessionNotCompleted set. Otherwise a new session reuses the
            // last settings, or defaults, and gets an id that ends in the current time as
            // yyyyMMddHHmm.
            if (last?.IsProcessing == true)
            {
                Session = last;
                Session.IsProcessing = false;
                IsLastSessionNotCompleted = true;
            }
            else
                Session = new AppSession(ToolCode, ToolName, last?.Cfg ?? new AppSettings()) { Id = $"{ToolId}{Account.Id}{DateTime.Now:yyyyMMddHHmm}" };
            // The grid and the log share the session's own lists, so what they gather is saved
            // along with the session.
            Result = new AxScrape(TabResult) { Datas = Session.Results };
            Result.OpenUrl += OnResultOpenUrl;
            Log = new AxLog(Account.Status, LblData) { Datas = Session.Logs };
            Category.Items.AddRange(Categories.Keys.ToArray());
            // An unknown or missing stored category gives -1, which Math.Max turns into the first
            // item.
            Category.SelectedIndex = Math.Max(0, Category.Items.IndexOf(Session.Category));
            JSCallback = h_JSCallback;
            timerSaveToDb.Elapsed += OnTimerSaveToDb;
            timerSaveSetting.Elapsed += (s, e) => SaveSession();
            // The browser is set up only when the form loads, after the controls wired here exist.
            Load += (s, e) =>
            {
                SetupBrowser();
                FrmAutoscout24Ch_Load();
            };
            InitializeControl();
        }

        private void AddLog(string message, string type, bool isShow)
        {
            // Reassigning Datas keeps the log pointed at the session's list, and the flag lets the
            // log's next tick redraw.
            Session.AddLog(type, message, isShow);
            Log.Datas = Session.Logs;
            Log.AdaPerubahan = true;
        }

        /// <summary>
        /// A null name is looked up as an empty string and so also gives an empty id.
        /// </summary>
        private string GetCategoryId(string name) => Categories.TryGetValue(name ?? "", out var id) ? id : "";

        /// <summary>
        /// The stored text may separate addresses with line breaks, commas or semicolons, so "a, b;
        /// c" gives a, b and c. Blank entries are dropped.
        /// </summary>
        private void ApplyFilterUrls() =>
            Browser.FilterUrls = Session.Cfg.FilterUrls.Split(new[] { '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()).ToList();

        private void HideWaitingIndicator()
        {
            Waiting.Visible = false;
            TimerWaiting.Stop();
        }

        private void EnableInputs(bool enabled)
        {
            foreach (var control in new Control[] { Category, LimitResults, SaveToList, BtnAddList, BtnRefreshList, BtnOtherOptions, BtnActions, BtnProses })
                control.Enabled = enabled;
        }

        /// <summary>
        /// Returns the form to idle. It clears the processing flag that the step handlers check,
        /// goes back to step one, re-enables the inputs, stops both timers and saves the session.
        /// </summary>
        private void ApplyStoppedState()
        {
            Session.IsProcessing = false;
            Step = Step1_Navigation;
            EnableInputs(true);
            BtnProses.Text = BaseConfig<TranslationText>.Current.Start;
            BtnExportToExcel.Visible = Result.Datas.Count > 0;
            timerSaveToDb.Stop();
            timerSaveSetting.Stop();
            HideWaitingIndicator();
            SaveSession(true);
        }

        /// <summary>
        /// Restarts an interrupted session from the first page and scroll position with the inputs
        /// locked, keeping the targets and results already collected.
        /// </summary>
        private async void RestoreLastState()
        {
            LimitResults.Text = Session.TargetLimit.ToString();
            IsDebug.Checked = Session.IsDebug;
            IsLoadImages.Checked = Session.IsLoadImage;
            Session.State = "LoopScrape";
            BtnContinue.Visible = false;
            EnableInputs(false);
            Session.Page = 1;
            Session.ScrollKe = 1;
            Session.IsProcessing = true;
            Session.IsStopScroll = false;
            BtnProses.Text = BaseConfig<TranslationText>.Current.Stop;
            timerSaveSetting.Enabled = true;
            timerSaveToDb.Enabled = true;
            // The start button is re-enabled, and scraping begins, only after the driver reports
            // ready.
            if (await Browser.InitDriver(""))
            {
                BtnProses.Enabled = true;
                StartScrape();
            }
        }

        private Task<string> GetHtml() => Driver.GetContentAsync();

        /// <summary>
        /// Resolves a link against the main address, so a relative href such as /d/123 takes the
        /// main address's scheme and host.
        /// </summary>
        private string AbsoluteUrl(string href) => new Uri(new Uri(UrlUtama), href).ToString();

        private async Task OpenAfterWait(string url, int min, int max)
        {
            // Random.Next excludes its upper bound, hence the +1. With min 3 and max 7, the wait
            // is 3 to 7 seconds; a max below min waits exactly min.
            var seconds = Random.Next(min, Math.Max(min, max) + 1);
            if (seconds > 0)
                StartTimerWaiting(seconds);
            await Task.Delay(seconds * 1000);
            // Checked after the wait, so a stop during the delay opens nothing further.
            if (Session.IsProcessing)
                Browser.WebView.Source = new Uri(url);
        }

        /// <summary>Opens the first target after index that has no result yet, or saves when none is left.</summary>
        private async Task OpenNextTarget(int index, int min, int max)
        {
            // Skips the targets up to and including index, and any target that already has a
            // result; an index of -1 starts from the first. When nothing remains, saving follows
            // directly.
            var target = Session.Targets.Skip(index + 1).FirstOrDefault(t => !Result.Datas.Any(r => r.Url == t.Url));
            if (target != null)
                await OpenAfterWait(target.Url, min, max);
            else
            {
                Step = Step3_Save;
                await Step3();
            }
        }

        /// <summary>On a search page: collects listing addresses until the limit, page after page.</summary>
        private async Task Step1()
        {
            // Each step returns at once after a stop, which ends the chain of page loads.
            if (!Session.IsProcessing)
                return;
            var document = Parser.ParseDocument(await GetHtml());
            foreach (var link in document.QuerySelectorAll("a.listing"))
            {
                var url = AbsoluteUrl(link.GetAttribute("href"));
                // Duplicates and links beyond the limit are ignored; with limit 10 and 8 targets,
                // only the first 2 new links on the page are added.
                if (Session.Targets.Count < Session.TargetLimit && !Session.Targets.Any(t => t.Url == url))
                    Session.Targets.Add(new LeadTarget { Url = url, Title = link.TextContent.Trim() });
            }
            var next = document.QuerySelector("a.next")?.GetAttribute("href");
            // Another page opens only while the limit is not yet met, and Step stays at one so
            // that page is read the same way.
            if (Session.Targets.Count < Session.TargetLimit && next != null)
            {
                Session.Page++;
                await OpenAfterWait(AbsoluteUrl(next), Session.Cfg.IntervalNextPageMin, Session.Cfg.IntervalNextPageMax);
                return;
            }
            if (Session.Targets.Count == 0)
                AddLog("No listing found.", AppLogLevel.Info.ToString(), true);
            // With no targets, OpenNextTarget finds nothing and moves straight to saving.
            Step = Step2_Content;
            StartProgress(Session.Targets.Count);
            await OpenNextTarget(-1, Session.Cfg.IntervalListMin, Session.Cfg.IntervalListMax);
        }

        /// <summary>On a listing page: reads the seller and phone into a lead.</summary>
        private async Task Step2()
        {
            if (!Session.IsProcessing)
                return;
            var document = Parser.ParseDocument(await GetHtml());
            // A missing element reads as an empty string instead of failing.
            string Read(string selector) => document.QuerySelector(selector)?.TextContent.Trim() ?? "";
            var cfg = Session.Cfg;
            var url = Browser.WebView.Source.ToString();
            var phone = Read("a.phone");
            // Swaps a known leading prefix for the configured format; with prefix 0 and format
            // +41, a number starting 079 becomes one starting +4179.
            if (!string.IsNullOrEmpty(cfg.FilterPhoneInitial) && phone.StartsWith(cfg.FilterPhoneInitial))
                phone = cfg.PhoneFormat + phone.Substring(cfg.FilterPhoneInitial.Length);
            if (phone == "" && cfg.IsSaveOnlyHasPhone)
                AddLog($"No phone, skipped: {url}", AppLogLevel.Info.ToString(), true);
            else
            {
                Result.Datas.Add(new Lead { Url = url, Title = Read("h1"), Price = Read(".price"), Seller = Read(".seller"), Phone = phone, City = Read(".city") });
                Session.ResultCount++;
                Result.AdaPerubahan = true;
                // Advances once for each saved lead, toward the target count passed to
                // StartProgress.
                Progres.Value++;
                SaveSession();
            }
            // The current address's index lets the search continue after it. If the address is not
            // among the targets, the index is -1 and the search restarts from the first target
            // without a result.
            await OpenNextTarget(Session.Targets.FindIndex(t => t.Url == url), cfg.IntervalDetailMin, cfg.IntervalDetailMax);
        }

        /// <summary>Posts the leads to the checked lists, keeps the counts and stops.</summary>
        private async Task Step3()
        {
            if (!Session.IsProcessing)
                return;
            try
            {
                // The answer must carry numeric insert, update and ignored fields. A failed post
                // or a missing field throws, and finally still stops the scrape.
                var answer = await Extensions.PostJson($"{App.UrlApi}leads", new { lists = Session.ListIds, leads = Result.Datas });
                Session.JmlInsert = (int)answer["insert"];
                Session.JmlUpdate = (int)answer["update"];
                Session.JmlIgnored = (int)answer["ignored"];
                // ResultSent grows across runs by the inserted plus updated counts; ignored leads
                // are not added.
                Session.ResultSent += Session.JmlInsert + Session.JmlUpdate;
                AddLog($"Saved {Result.Datas.Count} results: {Session.JmlInsert} inserted, {Session.JmlUpdate} updated, {Session.JmlIgnored} ignored.", AppLogLevel.Info.ToString(), true);
                await Result.SaveData();
            }
            finally
            {
                StopScrape();
            }
        }
    }
}
