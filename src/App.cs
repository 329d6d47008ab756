/*
 * Holds shared paths, service addresses and small helpers. These are the sessions folder under the
 * user's application data, two addresses read from app settings, an error log and a debug page
 * dump in that folder, default interface texts, and a form base that forwards a callback to a
 * delegate.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using Sunny.UI;

namespace Obsalin
{
    public static class App
    {
        /// <summary>
        /// Runs once, when App is first used. CreateDirectory makes Obsalin\Sessions if it is
        /// absent and returns it. The trailing separator lets callers append a file name directly,
        /// as in PathSessions + "error.log".
        /// </summary>
        public static string PathSessions { get; set; } = Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obsalin", "Sessions")).FullName + Path.DirectorySeparatorChar;
        public static string UrlUtama { get; set; } = ConfigurationManager.AppSettings["UrlUtama"];
        public static string UrlApi { get; set; } = ConfigurationManager.AppSettings["UrlApi"];

        public static void Error(Exception ex, string where = "")
        {
            // A failure to write the log is swallowed, so reporting an error never throws in turn.
            // Each entry is one line that starts with a sortable timestamp.
            try
            {
                File.AppendAllText(PathSessions + "error.log", $"{DateTime.Now:s} {where} {ex}{Environment.NewLine}");
            }
            catch
            {
            }
        }
    }

    public static class Config
    {
        /// <summary>
        /// Overwrites one file for each page and item pair; for example, page 2 and item 5 give
        /// debug_2_5.html.
        /// </summary>
        public static void Debug(string text, int page, int item) =>
            File.WriteAllText($"{App.PathSessions}debug_{page}_{item}.html", text);
    }

    public enum AppLogLevel { Info, Error }

    public static class AccountNameCallSites
    {
        public static CallSite<Action<CallSite, object, Account, string>> NameSetSite;
    }

    public class TranslationText : BaseConfig<TranslationText>
    {
        public string StopByUser { get; set; } = "Stopped by the user.";
        public string ReadyToStart { get; set; } = "Ready to start.";
        public string SessionNotCompleted { get; set; } = "The last session was not completed. Continue it?";
        public string SelectListBeforeStart { get; set; } = "Select a list to save to before starting.";
        public string Starting { get; set; } = "Starting...";
        public string Start { get; set; } = "Start";
        public string Stop { get; set; } = "Stop";
    }

    /// <summary>A form that the page's script calls back through the browser's host object.</summary>
    public class FrmWithCallBack : UIForm
    {
        public Action<object> JSCallback;

        /// <summary>
        /// Does nothing while no callback is assigned.
        /// </summary>
        public void CallBack(object arg) => JSCallback?.Invoke(arg);
    }
}
