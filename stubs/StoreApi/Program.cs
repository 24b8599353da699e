// Stand-in for the Hangar and Spiget web APIs, which these machines cannot reach: one small server
// that answers the requests the stores make from its own data.json, with real name matching and
// paging. It is not either service. Usage: dotnet run --project stubs/StoreApi [PREFIX]
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

// Runs an HttpListener loop on a background task and answers each request path with JSON from the
// embedded data.json. Unknown paths and ids get 404 with an empty object.
var prefix = args.FirstOrDefault() ?? "http://127.0.0.1:5080/";
StoreApiServer.Start(prefix);
Console.WriteLine($"Store API stand-in listening on {prefix}");
Thread.Sleep(Timeout.Infinite);

public static class StoreApiServer
{
    static readonly JObject Data = JObject.Parse(new StreamReader(typeof(StoreApiServer).Assembly.GetManifestResourceStream("data.json")!).ReadToEnd());

    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var response = context.Response;
                try
                {
                    var body = Answer(context.Request.Url!.AbsolutePath, context.Request.QueryString, response.Headers);
                    response.StatusCode = body == null ? 404 : 200;
                    await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body?.ToString() ?? "{}"));
                }
                catch (Exception e) when (e is FormatException or ArgumentException or ArithmeticException)
                {
                    response.StatusCode = 400; // a paging parameter missing or not a positive number
                }
                response.Close();
            }
        });
        return listener;
    }

    static JToken? Answer(string path, NameValueCollection query, WebHeaderCollection headers)
    {
        var projects = Data["hangar"]!.Children<JObject>();
        var resources = Data["spiget"]!.Children<JObject>();
        int Number(string name) => int.Parse(query[name]!);
        JObject? ById(IEnumerable<JObject> items, string id) => items.FirstOrDefault(i => (string?)i["id"] == id);
        IEnumerable<JObject> Named(IEnumerable<JObject> items, string term) =>
            items.Where(i => ((string)i["name"]!).Contains(term, StringComparison.OrdinalIgnoreCase));
        Match m;

        if (path.EndsWith("/hangar/api/v1/projects/search"))
        {
            var found = Named(projects, query["query"] ?? "").ToList();
            // The pagination here carries only count, unlike Hangar's, which also reports limit
            // and offset.
            return new JObject { ["result"] = new JArray(found.Skip(Number("offset")).Take(Number("limit")).Select(WithoutVersions)), ["pagination"] = new JObject { ["count"] = found.Count } };
        }
        if ((m = Regex.Match(path, "/hangar/api/v1/projects/([^/]+)(/versions)?$")).Success)
        {
            var project = ById(projects, Uri.UnescapeDataString(m.Groups[1].Value));
            if (project == null)
                return null;
            return m.Groups[2].Success ? new JArray(project["versions"]!.Take(Number("limit"))) : WithoutVersions(project);
        }
        if ((m = Regex.Match(path, "/spiget/v2/search/resources/([^/]+)$")).Success)
        {
            var found = Named(resources, Uri.UnescapeDataString(m.Groups[1].Value)).ToList();
            int size = Number("size"), page = Number("page");
            headers["X-Page-Count"] = ((found.Count + size - 1) / size).ToString();
            return new JArray(found.Skip((page - 1) * size).Take(size));
        }
        if ((m = Regex.Match(path, "/spiget/v2/resources/([^/]+)$")).Success)
            return ById(resources, m.Groups[1].Value);
        return path.EndsWith("/spiget/v2/categories") ? Data["spigetCategories"] : null;
    }

    // A project is answered without its versions, which only the versions request gives.
    static JObject WithoutVersions(JObject project)
    {
        var copy = (JObject)project.DeepClone();
        copy.Remove("versions");
        return copy;
    }
}
