/*
 * Cuts one element out of the page loaded in the browser, then later shows its text in a message
 * box titled with the session name. Both calls share the static PageSource, so
 * GetPartialPageSourceAsync has to run before Show.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using AngleSharp.Html.Parser;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    /// <summary>Shows a part of the loaded page to the user.</summary>
    public static class AxMessageBoxService
    {
        public static string OperationName = "";
        public static string Url = "";
        public static string PageSource = "";

        public static async Task GetPartialPageSourceAsync(WebView2DevToolsContext driver, string selector, Account account)
        {
            var document = new HtmlParser().ParseDocument(await driver.GetContentAsync());
            // Becomes an empty string when no element fits the selector, so Show then displays no
            // body text.
            PageSource = document.QuerySelector(selector)?.OuterHtml ?? "";
        }

        public static void Show(AppSession session, HtmlParser parser)
        {
            var text = parser.ParseDocument(PageSource).Body?.TextContent.Trim();
            MessageBox.Show($"{OperationName}\n{Url}\n\n{text}", session.Name);
        }
    }
}
