/*
 * Shared helpers: a digits-only test, a reachability check, a JSON post to the service, an upload
 * of a session's figures, a flat walk over tree nodes, and a wait that polls the browser's page
 * until a matching element appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using AngleSharp.Html.Parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    public static class Extensions
    {
        /// <summary>
        /// An empty string is not a number; "123" is, while "12a" and "-1" are not.
        /// </summary>
        public static bool IsNumber(this string text) => text.Length > 0 && text.All(char.IsDigit);

        public static async Task<bool> IsValidUrl(this string url)
        {
            try
            {
                // Any network error, or the ten-second timeout, gives false instead of throwing.
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                using (var response = await http.GetAsync(url))
                    return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        public static async Task<JToken> PostJson(string url, object data)
        {
            using (var http = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                var response = await http.PostAsync(url, content);
                // A non-success status throws, so a caller gets either parsed JSON or an
                // exception.
                response.EnsureSuccessStatusCode();
                return JToken.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>Sends the figures of a session to the account service.</summary>
        public static Task SaveToMyObsaLin(this object figures, AppSession session)
        {
            var data = JObject.FromObject(figures);
            // Replaces any SessionId already present in figures before posting to the stats
            // address.
            data["SessionId"] = session.Id;
            return PostJson($"{App.UrlApi}stats", data);
        }

        /// <summary>
        /// Depth first, with each node before its children; a root A with child B and grandchild C
        /// gives A, B, C.
        /// </summary>
        public static IEnumerable<TreeNode> Descendants(this TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Descendants()));

        /// <summary>Polls the page until an element fits selector, attributes and text (when given).</summary>
        public static async Task<bool> WaitForVisible(this WebView2DevToolsContext driver, string selector,
            Dictionary<string, string> attributes, string text, int seconds)
        {
            var parser = new HtmlParser();
            // Checks at once and then after each half-second pause until the deadline; with
            // seconds 5 that is about ten checks before it returns false.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; await Task.Delay(500))
            {
                var document = parser.ParseDocument(await driver.GetContentAsync());
                if (document.QuerySelectorAll(selector).Any(e =>
                        attributes.All(a => e.GetAttribute(a.Key.ToLowerInvariant()) == a.Value)
                        && (text == null || e.TextContent.Contains(text))))
                    return true;
            }
            return false;
        }
    }
}
