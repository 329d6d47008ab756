// Stand-in for the listing site and the account service that the tool talks to: one small
// HttpListener server whose answers are computed from a JSON data file and from what was posted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Serves a small listing site from a JSON file: /search lists listings five at a time with a Next
/// link, /d/{id} shows one listing or a 404, /login/login gives a sign-in form, and /api/ keeps
/// posted stats and leads in memory. Each request is answered on its own task under one lock on
/// Leads, so lists and stats change one request at a time. Posted leads are matched per list by
/// Url: new ones are inserted, equal ones ignored, changed ones replaced, and the three counts are
/// returned.
/// </summary>
public class StubServer
{
    private const int PageSize = 5;
    private readonly JObject Data;
    private readonly Dictionary<string, List<JObject>> Leads = new Dictionary<string, List<JObject>>();
    private readonly List<JToken> Stats = new List<JToken>();
    private readonly HttpListener Listener = new HttpListener();

    private StubServer(string dataFile) => Data = JObject.Parse(File.ReadAllText(dataFile));

    /// <summary>Starts the server on http://localhost:{port}/ and returns at once.</summary>
    public static HttpListener Start(int port, string dataFile)
    {
        var server = new StubServer(dataFile);
        server.Listener.Prefixes.Add($"http://localhost:{port}/");
        server.Listener.Start();
        Task.Run(server.Serve);
        return server.Listener;
    }

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        Start(port, args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
        Console.WriteLine($"Stand-in server on http://localhost:{port}/");
        Thread.Sleep(Timeout.Infinite);
    }

    private async Task Serve()
    {
        while (Listener.IsListening)
        {
            var context = await Listener.GetContextAsync();
            var _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath;
        string type = "text/html", body;
        var status = 200;
        lock (Leads)
        {
            if (path == "/search")
                body = Search(request.QueryString["cat"] ?? "", int.TryParse(request.QueryString["page"], out var page) ? Math.Max(page, 1) : 1);
            else if (path.StartsWith("/d/"))
            {
                var listing = Listings("").FirstOrDefault(l => (string)l["id"] == path.Substring(3));
                body = listing == null ? Page("Not found", "") : Detail(listing);
                status = listing == null ? 404 : 200;
            }
            else if (path == "/login/login")
                body = Page("Sign in", "<form class=\"login\" p=\"1\" onsubmit=\"return false\"><input name=\"user\" onfocus=\"this.select()\"> <button>Sign in</button></form>");
            else if (path.StartsWith("/api/"))
            {
                type = "application/json";
                body = Api(path.Substring(5), request).ToString();
            }
            else
                body = Page("Listing site", "<a href=\"/search\">Search all listings</a>");
        }
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = type + "; charset=utf-8";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private IEnumerable<JToken> Listings(string cat) => Data["listings"].Where(l => cat == "" || (string)l["cat"] == cat);

    private static string Page(string title, string body) =>
        $"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>";

    private string Search(string cat, int page)
    {
        var all = Listings(cat).ToList();
        var links = all.Skip((page - 1) * PageSize).Take(PageSize)
            .Select(l => $"<li><a class=\"listing\" href=\"/d/{l["id"]}\">{WebUtility.HtmlEncode((string)l["title"])}</a></li>");
        var next = all.Count > page * PageSize ? $"<a class=\"next\" href=\"/search?cat={Uri.EscapeDataString(cat)}&page={page + 1}\">Next</a>" : "";
        return Page($"Search, page {page}", $"<ul>{string.Concat(links)}</ul>{next}");
    }

    private static string Detail(JToken l)
    {
        string Span(string name) => $"<span class=\"{name}\">{WebUtility.HtmlEncode((string)l[name])}</span> ";
        var phone = (string)l["phone"];
        var call = string.IsNullOrEmpty(phone) ? "" : $"<a class=\"phone\" href=\"tel:{phone.Replace(" ", "")}\">{phone}</a>";
        return Page((string)l["title"], Span("price") + Span("seller") + Span("city") + call);
    }

    private JToken Api(string name, HttpListenerRequest request)
    {
        var posted = request.HttpMethod == "POST" ? JToken.Parse(new StreamReader(request.InputStream).ReadToEnd()) : null;
        switch (name)
        {
            case "lists":
                return Data["lists"];
            case "stats":
                if (posted != null)
                    Stats.Add(posted);
                return new JArray(Stats);
            case "leads" when posted == null:
                return new JArray(Leads.TryGetValue(request.QueryString["list"] ?? "", out var kept) ? kept : new List<JObject>());
            case "leads":
                int insert = 0, update = 0, ignored = 0;
                foreach (var list in posted["lists"].Select(l => (string)l))
                {
                    if (!Leads.ContainsKey(list))
                        Leads[list] = new List<JObject>();
                    foreach (JObject lead in posted["leads"])
                    {
                        var index = Leads[list].FindIndex(k => (string)k["Url"] == (string)lead["Url"]);
                        if (index < 0)
                        {
                            Leads[list].Add(lead);
                            insert++;
                        }
                        else if (JToken.DeepEquals(Leads[list][index], lead))
                            ignored++;
                        else
                        {
                            Leads[list][index] = lead;
                            update++;
                        }
                    }
                }
                return new JObject { ["insert"] = insert, ["update"] = update, ["ignored"] = ignored };
            default:
                return new JObject { ["error"] = "unknown" };
        }
    }
}
