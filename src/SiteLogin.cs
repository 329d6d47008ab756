/*
 * Helpers for the account's sign-in and for keeping the loaded page on disk. SiteLogin remembers
 * the account passed to Begin and marks its status, so End has to follow a Begin. SaveRender
 * writes the page as HTML under a name built from a code and the account id. RemoveEventListener
 * rereads that same file, strips inline handler attributes and writes it back, so SaveRender must
 * run first with the same code. SaveEncoded stores the page as Base64 text of its UTF-8 bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AngleSharp.Html.Parser;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    /// <summary>The sign-in to the listing site, shown in the account's status.</summary>
    public static class SiteLogin
    {
        public const string FormSelector = "form.login";
        private static Account Account;

        public static async Task Begin(Account account)
        {
            Account = account;
            account.Status.Text = "Login";
        }

        /// <summary>
        /// Uses the account stored by Begin, which is null until Begin has run.
        /// </summary>
        public static void End() => Account.Status.Text = "Ready";
    }

    /// <summary>Keeps the loaded page, Base64 encoded, in the sessions folder.</summary>
    public static class SaveEncoded
    {
        public static async Task Save(WebView2DevToolsContext driver, string code, Account account) =>
            File.WriteAllText($"{App.PathSessions}{code}_{account.Id}.b64",
                Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(await driver.GetContentAsync())));
    }

    /// <summary>Keeps the loaded page in the sessions folder.</summary>
    public static class SaveRender
    {
        /// <summary>
        /// Shared by the save and the cleanup so both use one path; code x with account 7 gives
        /// x_7.html in the sessions folder.
        /// </summary>
        public static string FileName(string code, Account account) => $"{App.PathSessions}{code}_{account.Id}.html";

        public static async Task Save(WebView2DevToolsContext driver, string code, Account account) =>
            File.WriteAllText(FileName(code, account), await driver.GetContentAsync());
    }

    /// <summary>Removes the event handler attributes (on...) from the kept page.</summary>
    public static class RemoveEventListener
    {
        public static async Task Apply(WebView2DevToolsContext driver, string code, string selector, Account account)
        {
            var file = SaveRender.FileName(code, account);
            var document = new HtmlParser().ParseDocument(File.ReadAllText(file));
            // An empty selector means every element.
            foreach (var element in document.QuerySelectorAll(string.IsNullOrEmpty(selector) ? "*" : selector))
                foreach (var attribute in element.Attributes.Where(a => a.Name.StartsWith("on")).ToList())
                    element.RemoveAttribute(attribute.Name);
            // Writes only the document element, so any doctype is dropped.
            File.WriteAllText(file, document.DocumentElement.OuterHtml);
        }
    }
}
