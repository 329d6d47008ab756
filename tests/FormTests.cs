/*
 * Drives the tool's main window end to end against the in-process server on port 5091: the static
 * constructor starts it and points the app's URLs at it, each test gets a fresh temporary sessions
 * folder and opens the form on a Windows Forms synchronization context, and Until pumps the
 * message loop while polling a condition. Private fields of the form are read, and sometimes
 * written, by reflection so the tests can press its buttons and check its session, results, logs
 * and saved files. Leads kept by the server are read back over its API and stay in memory for the
 * whole process, so tests use different list ids. Parallel runs are turned off, so tests sharing
 * the server, App's static paths and the UI thread run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MiniExcelLibs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obsalin;
using Sunny.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FormTests
{
    /// <summary>
    /// Base address of the in-process server; the same port appears in the Start call and in the
    /// sign-in page file names checked in the last test.
    /// </summary>
    private const string Url = "http://localhost:5091/";

    static FormTests()
    {
        // Runs once per test process before any test, so every test shares one server and one set
        // of App addresses.
        StubServer.Start(5091, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
        // The first request of the process, made here, keeps the in-process server's start apart from the form's.
        new HttpClient().GetStringAsync(Url).Wait();
        // The site root and its api/ prefix, which the server's Api method answers.
        App.UrlUtama = Url;
        App.UrlApi = Url + "api/";
    }

    /// <summary>
    /// Each test gets a new empty folder under the temp path and sets App.PathSessions to it with a
    /// trailing slash, because the tests build file paths by plain concatenation such as folder +
    /// id + ".json".
    /// </summary>
    private static string NewSessionsFolder() =>
        App.PathSessions = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obsalin-" + Guid.NewGuid())).FullName + "/";

    /// <summary>Creates the window as Program does and shows it.</summary>
    private static FrmAutoscout24Ch Open(Action<FrmAutoscout24Ch> beforeShow = null)
    {
        // Puts a Windows Forms context on the test thread so awaits in the form resume on this
        // thread, whose message loop Until pumps.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        var form = new FrmAutoscout24Ch(new Account { Id = 1, Code = "test", Name = "test", Status = new Label() }, new FrmMenu());
        form.ResetCount();
        beforeShow?.Invoke(form);
        form.Show();
        // Open returns only once the Browser field exists and its view has loaded the server's
        // home page, titled Listing site; the ?. covers the time before Browser is assigned.
        Until(() => Get<AxBrowser>(form, "Browser")?.WebView.Html.Contains("Listing site") == true);
        return form;
    }

    private static void Close(FrmAutoscout24Ch form)
    {
        form.Stop();
        form.Close();
    }

    private static void Until(Func<bool> done, int seconds = 60)
    {
        // Polls every 10 ms for up to the given seconds, pumping queued window messages with
        // DoEvents so UI-thread continuations and timers get to run; the final Assert fails the
        // test if the condition never held.
        for (var end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end; Thread.Sleep(10))
            Application.DoEvents();
        Assert.True(done());
    }

    /// <summary>
    /// Reads an instance field of any visibility by name; GetField gives null for a wrong name,
    /// which then throws a NullReferenceException, and a wrong T throws an InvalidCastException.
    /// </summary>
    private static T Get<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);

    private static AppSession Session(FrmAutoscout24Ch form) => Get<AppSession>(form, "Session");

    /// <summary>
    /// All list, next-page and detail intervals are zero, so runs do not pause between steps; every
    /// other setting keeps its AppSettings default.
    /// </summary>
    private static AppSettings NoWaits() => new AppSettings
    {
        IntervalListMin = 0, IntervalListMax = 0, IntervalNextPageMin = 0, IntervalNextPageMax = 0, IntervalDetailMin = 0, IntervalDetailMax = 0
    };

    /// <summary>Checks the list, types the limit and presses Start; waits until the run has stopped.</summary>
    private static void Run(FrmAutoscout24Ch form, string listId, int limit)
    {
        // Waits for the list tree to fill, then checks only the node whose Name equals listId and
        // unchecks all others.
        var lists = Get<UIComboTreeView>(form, "SaveToList");
        Until(() => lists.Nodes.Count > 0);
        foreach (TreeNode node in lists.Nodes)
            node.Checked = node.Name == listId;
        Get<UITextBox>(form, "LimitResults").Text = limit.ToString();
        Get<UIButton>(form, "BtnProses").PerformClick();
        // The click must set IsProcessing before it returns; the helper then waits up to 60
        // seconds for the run to end.
        Assert.True(Session(form).IsProcessing);
        Until(() => !Session(form).IsProcessing);
    }

    /// <summary>
    /// GET api/leads returns the leads kept for that list, or an empty array for a list the server
    /// has never been sent.
    /// </summary>
    private static JArray Leads(string list) =>
        JArray.Parse(new HttpClient().GetStringAsync($"{Url}api/leads?list={list}").Result);

    [Fact]
    public void Window_opens_at_the_server_page_and_is_ready()
    {
        NewSessionsFolder();
        var form = Open();
        Assert.Contains(Session(form).Logs, l => l.Message == BaseConfig<TranslationText>.Current.ReadyToStart);
        Assert.Equal(3, Get<UIComboTreeView>(form, "SaveToList").Nodes.Count);
        Close(form);
    }

    [Fact]
    public void Start_gathers_listings_over_two_pages_saves_them_to_the_list_and_a_second_run_is_ignored()
    {
        var folder = NewSessionsFolder();
        // Cfg is replaced before Show, so the no-wait settings are in place when the window
        // starts.
        var form = Open(f => Session(f).Cfg = NoWaits());
        // With five listings per server page, a limit of 7 takes five from page 1 and two from
        // page 2, hence Page 2 and seven inserted.
        Run(form, "2", 7);
        var session = Session(form);
        Assert.Equal(7, session.Results.Count);
        Assert.Equal(2, session.Page);
        Assert.Equal(7, session.JmlInsert);
        Assert.Equal(7, Leads("2").Count);
        Assert.Contains(session.Logs, l => l.Message.Contains("7 inserted"));
        // The saved session file may still show the run as active; the test waits until it records
        // IsProcessing false.
        Until(() => !JObject.Parse(File.ReadAllText($"{folder}{session.Id}.json")).Value<bool>("IsProcessing"));

        // The second run posts the same seven leads; the server finds each Url already in list 2
        // with equal content, counts all seven as ignored and still holds seven.
        Run(form, "2", 7);
        Assert.Equal(7, Session(form).JmlIgnored);
        Assert.Equal(7, Leads("2").Count);

        // With an empty limit the click must not start a run, so the Start button stays enabled.
        Get<UITextBox>(form, "LimitResults").Text = "";
        Get<UIButton>(form, "BtnProses").PerformClick();
        Assert.True(Get<UIButton>(form, "BtnProses").Enabled);
        Close(form);
    }

    [Fact]
    public void Phone_rules_skip_and_reformat_and_a_search_without_listing_stops()
    {
        NewSessionsFolder();
        var form = Open(f =>
        {
            // Keeps only listings that have a phone and expects every kept phone to start with
            // "+41 79 " given the "079 " prefix and the format set here.
            var cfg = NoWaits();
            cfg.IsSaveOnlyHasPhone = true;
            cfg.FilterPhoneInitial = "079 ";
            cfg.PhoneFormat = "+41 79 ";
            Session(f).Cfg = cfg;
        });
        Run(form, "1", 4);
        var results = Session(form).Results;
        Assert.Equal(3, results.Count);
        Assert.DoesNotContain(results, r => r.Url.EndsWith("/d/104"));
        Assert.All(results, r => Assert.StartsWith("+41 79 ", r.Phone));

        // Maps a new category name to cat 9 and selects it; the test expects the server's search
        // for that cat to list nothing, so the run ends empty and logs "No listing found.".
        Get<Dictionary<string, string>>(form, "Categories")["Empty"] = "9";
        Get<UIComboBox>(form, "Category").SelectedIndex = Get<UIComboBox>(form, "Category").Items.Add("Empty");
        Run(form, "1", 4);
        Assert.Empty(Session(form).Results);
        Assert.Contains(Session(form).Logs, l => l.Message == "No listing found.");
        Close(form);
    }

    [Fact]
    public void Continue_reads_only_the_listings_left_and_saves_them_all()
    {
        var folder = NewSessionsFolder();
        // A saved session as if stopped mid-run: seven leads wanted for list 3, three already
        // gathered, still marked as processing.
        var saved = new AppSession("test", "test", NoWaits()) { Id = "981202601010000", Category = "Cars", TargetLimit = 7, IsProcessing = true, ListIds = { "3" } };
        saved.Results.AddRange(new[] { 101, 102, 103 }.Select(id => new Lead { Url = $"{Url}d/{id}", Title = "kept" }));
        // Written as {Id}.json in the sessions folder before the form is built, so the form finds
        // it.
        File.WriteAllText($"{folder}{saved.Id}.json", JsonConvert.SerializeObject(saved, Formatting.Indented));

        var form = Open(f =>
        {
            // The form flags the unfinished session while being built; clearing the flag before
            // Show, then making BtnContinue visible and clicking it, lets the test start the
            // resume itself.
            Assert.True(Get<bool>(f, "IsLastSessionNotCompleted"));
            typeof(FrmAutoscout24Ch).GetField("IsLastSessionNotCompleted", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, false);
        });
        var button = Get<UIButton>(form, "BtnContinue");
        button.Visible = true;
        button.PerformClick();
        // Three kept leads plus four newly read give seven distinct Urls; the three titles still
        // "kept" show those listings were not read again.
        Until(() => Session(form).State == "LoopScrape" && !Session(form).IsProcessing);
        var results = Session(form).Results;
        Assert.Equal(7, results.Select(r => r.Url).Distinct().Count());
        Assert.Equal(3, results.Count(r => r.Title == "kept"));
        // All seven, the kept three included, end up posted to list 3 on the server.
        Assert.Equal(7, Leads("3").Count);
        Close(form);
    }

    [Fact]
    public void Export_writes_the_results_to_an_excel_file()
    {
        var folder = NewSessionsFolder();
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        // The window is built but never shown or closed, since only the result grid's export is
        // used.
        var form = new FrmAutoscout24Ch(new Account { Id = 1, Status = new Label() }, new FrmMenu());
        var result = Get<AxScrape>(form, "Result");
        result.Datas.Add(new Lead { Url = $"{Url}d/101", Title = "VW Golf", Phone = "079 1" });
        result.Datas.Add(new Lead { Url = $"{Url}d/102", Title = "BMW 320d", City = "Bern" });
        result.ExportData(folder + "leads.xlsx");
        // Comparing the JSON of both lists checks that every Lead property, including those left
        // null, survives the round trip through MiniExcel.
        Assert.Equal(JsonConvert.SerializeObject(result.Datas), JsonConvert.SerializeObject(MiniExcel.Query<Lead>(folder + "leads.xlsx")));
    }

    [Fact]
    public void Settings_ok_keeps_the_changes_cancel_drops_them_and_a_new_filter_rebuilds_the_browser()
    {
        NewSessionsFolder();
        var form = Open();
        var old = Get<AxBrowser>(form, "Browser");
        void Settings(string button)
        {
            // A timer set up before the click ticks while the settings dialog is open, finds it
            // among the open forms, edits the AppSettings object in its grid and presses the named
            // button; it stops itself, which ends the wait below.
            var timer = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<FrmAutoscout24ChSetting>().FirstOrDefault();
                if (dialog == null)
                    return;
                timer.Stop();
                var cfg = (AppSettings)Get<PropertyGrid>(dialog, "Grid").SelectedObject;
                // The button name goes into the filter so the test can tell which press kept the
                // change, and the value splits on ';' into two entries.
                cfg.FilterUrls = "/d/101;" + button;
                Get<UIButton>(dialog, button).PerformClick();
            };
            Get<UIButton>(form, "BtnSetting").PerformClick();
            Until(() => !timer.Enabled);
        }
        Settings("BtnCancel");
        // Cancel must leave the session's filter empty and keep the same browser object.
        Assert.Equal("", Session(form).Cfg.FilterUrls);
        Assert.Same(old, Get<AxBrowser>(form, "Browser"));

        Settings("BtnOK");
        Assert.Equal("/d/101;BtnOK", Session(form).Cfg.FilterUrls);
        // OK must replace the browser with a new one holding both filter entries.
        Until(() => Get<AxBrowser>(form, "Browser") != old && Get<AxBrowser>(form, "Browser").FilterUrls.Count == 2);
        var browser = Get<AxBrowser>(form, "Browser");
        string filtered = null;
        // Navigating to d/101, which matches the first filter entry, must raise ResponseFiltered
        // with that address.
        browser.ResponseFiltered += (s, e) => filtered = e.Url;
        browser.WebView.Source = new Uri(Url + "d/101");
        Until(() => filtered == Url + "d/101");
        Close(form);
    }

    [Fact]
    public void Clear_cache_empties_the_session_folder_and_reloads_and_other_options_reads_the_body()
    {
        NewSessionsFolder();
        var form = Open();
        var browser = Get<AxBrowser>(form, "Browser");
        // Waited on so the browser's session folder exists and is known before a file is put in
        // it.
        browser.InitDriver("").Wait();
        File.WriteAllText(Path.Combine(browser.Cfg.SessionFolder, "cache.bin"), "x");
        var loads = 0;
        // Clearing the cache must reload the browser exactly once and leave the session folder
        // with no files.
        browser.BrowserReady += () => loads++;
        Get<ToolStripMenuItem>(form, "MnClearCache").PerformClick();
        Until(() => loads == 1 && Directory.GetFiles(browser.Cfg.SessionFolder).Length == 0);

        // Reads the body element of the loaded home page, which must begin with the body tag and
        // the h1 the server writes.
        AxMessageBoxService.GetPartialPageSourceAsync(browser.Driver, "body", null).Wait();
        Assert.StartsWith("<body><h1>Listing site</h1>", AxMessageBoxService.PageSource);
        Close(form);
    }

    [Fact]
    public void Start_signs_in_and_keeps_the_sign_in_page()
    {
        var folder = NewSessionsFolder();
        var form = Open();
        // Signing in must set the account status to Ready and keep the sign-in page as
        // localhost:5091_1.html in the sessions folder, with a .b64 file beside it.
        form.Start();
        Until(() => form.Account.Status.Text == "Ready" && File.Exists($"{folder}localhost:5091_1.html"));
        // The kept file is re-read until the server's onsubmit="return false" is gone, so what is
        // checked is the changed form, <form class="login" p="1">, not the one served.
        Until(() => !File.ReadAllText($"{folder}localhost:5091_1.html").Contains("onsubmit"));
        Assert.Contains("<form class=\"login\" p=\"1\">", File.ReadAllText($"{folder}localhost:5091_1.html"));
        Assert.True(File.Exists($"{folder}localhost:5091_1.b64"));
        Close(form);
    }
}
