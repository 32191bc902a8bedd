// Stand-in for the Lanrolin cloud REST API (HttpListener on 127.0.0.1): every endpoint LanrolinCloudProvider calls,
// answered from data/cloud.json as {status, data, message}; POSTs are applied in memory. Media URLs in the data are
// written "{data}/..." (file:// URLs of the placeholder files in data/) or "{server}/..." (served here).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public class CloudServer
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _dataFolder;
        protected readonly JObject _data;
        readonly ConcurrentDictionary<string, JObject> _sessions = new ConcurrentDictionary<string, JObject>();
        readonly object _lock = new object();

        /// <summary>What the visitors did, as (user login, action, value): visit, leave, updateavatar, addusercontact, pickitem, pushcontent.</summary>
        public readonly ConcurrentQueue<(string user, string action, string value)> Log = new ConcurrentQueue<(string, string, string)>();

        public CloudServer(string dataFolder, int port) : this(dataFolder, port, "cloud.json") { }

        protected CloudServer(string dataFolder, int port, string dataFile)
        {
            _dataFolder = Path.GetFullPath(dataFolder);
            Port = port;
            _data = JObject.Parse(File.ReadAllText(Path.Combine(_dataFolder, dataFile)));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Stop() => _listener.Close();

        void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/');
                if (path.StartsWith("api/"))
                {
                    var query = context.Request.QueryString;
                    var form = ReadForm(context.Request);
                    object answer;
                    lock (_lock) answer = Answer(path.Substring(4).Trim('/'), query, form);
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(Expand(JsonConvert.SerializeObject(answer))));
                }
                else
                {
                    string file = Path.GetFullPath(Path.Combine(_dataFolder, path));
                    if (file.StartsWith(_dataFolder) && File.Exists(file))
                        Reply(context, 200, "application/octet-stream", file.EndsWith(".json") || file.EndsWith(".txt")
                            ? Encoding.UTF8.GetBytes(Expand(File.ReadAllText(file))) : File.ReadAllBytes(file));
                    else
                        Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"cloud: {e}");
                Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
        }

        static void Reply(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>The media URLs of the data: placeholder files here ({data}) or files this server serves ({server}).</summary>
        string Expand(string text) => text
            .Replace("{data}", new Uri(_dataFolder + Path.DirectorySeparatorChar).AbsoluteUri.TrimEnd('/'))
            .Replace("{server}", BaseUrl.TrimEnd('/'));

        static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            if (!request.HasEntityBody) return form;
            byte[] body;
            using (var memory = new MemoryStream()) { request.InputStream.CopyTo(memory); body = memory.ToArray(); }
            string type = request.ContentType ?? "";
            if (type.StartsWith("multipart/form-data"))
            {
                string boundary = "--" + type.Split("boundary=")[1].Trim('"');
                string text = Encoding.Latin1.GetString(body);
                foreach (string part in text.Split(boundary).Skip(1))
                {
                    int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (headerEnd < 0) continue;
                    string headers = part.Substring(0, headerEnd);
                    string value = part.Substring(headerEnd + 4);
                    if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                    string name = Regex.Match(headers, "[; ]name=\"?([^\";\r\n]*)").Groups[1].Value;
                    Match file = Regex.Match(headers, "filename=\"?([^\";\r\n]*)");
                    string fileName = file.Success ? file.Groups[1].Value : null;
                    if (fileName != null) { form[name] = Convert.ToBase64String(Encoding.Latin1.GetBytes(value)); form[name + ".filename"] = fileName; }
                    else form[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
                }
            }
            else
            {
                foreach (string pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split('=', 2);
                    form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
                }
            }
            return form;
        }

        protected static object Ok(object data) => new { status = true, data, message = "" };
        protected static object Fail(string message) => new { status = false, data = (object)null, message };

        protected JArray Table(string name) => (JArray)_data[name];
        JObject Find(string table, int id) => Table(table).Cast<JObject>().FirstOrDefault(o => (int)o["Id"] == id);
        protected static int Id(System.Collections.Specialized.NameValueCollection query) => int.TryParse(query["id"], out int id) ? id : -1;

        protected virtual object Answer(string endpoint, System.Collections.Specialized.NameValueCollection query, Dictionary<string, string> form)
        {
            if (endpoint == "token")
            {
                string login = query["username"] ?? "", password = query["password"] ?? "";
                if (login.Length == 0 || password.Length == 0) return Fail("Enter your e-mail and password");
                JObject found = Table("users").Cast<JObject>().FirstOrDefault(u => string.Equals((string)u["login"], login, StringComparison.OrdinalIgnoreCase));
                if (found == null || (string)found["password"] != password) return Fail("Incorrect e-mail or password");
                string token = Guid.NewGuid().ToString("N");
                _sessions[token] = found;
                return Ok(new Dictionary<string, string> { ["token"] = token });
            }

            if (!_sessions.TryGetValue(query["access-token"] ?? "", out JObject user)) return Fail("Unauthorized: log in again");
            string login_ = (string)user["login"];

            switch (endpoint)
            {
                case "profile":
                    return Ok(user["profile"]);
                case "inventory":
                    return Ok(user["inventory"] ?? new JArray());
                case "exhibitions":
                    return Ok(Table("exhibitions").Select(e => new { Id = (int)e["Id"] }));
                case "exhibitiondata":
                case "exhibitiondatabycode":
                {
                    JObject exhibition = endpoint == "exhibitiondata" ? Find("exhibitions", Id(query))
                        : Table("exhibitions").Cast<JObject>().FirstOrDefault(e => (string)e["code"] == query["code"]);
                    if (exhibition == null) return Fail("Exhibition not found");
                    var copy = (JObject)exhibition.DeepClone();
                    copy["LocalUserExhibitionAccessRole"] = (int?)exhibition["roles"]?[login_] ?? 0;
                    copy.Remove("roles");
                    copy.Remove("code");
                    return Ok(copy);
                }
                case "locationdata":
                    return Find("locations", Id(query)) is JObject location ? Ok(Without(location, "spots")) : Fail("Location not found");
                case "locationspots":
                    return Find("locations", Id(query)) is JObject l ? Ok(l["spots"].Select(s => new { id = (int)s })) : Fail("Location not found");
                case "spotdata":
                    return Find("spots", Id(query)) is JObject spot ? Ok(Without(spot, "stands")) : Fail("Spot not found");
                case "spotstands":
                    return Find("spots", Id(query)) is JObject s2 ? Ok(s2["stands"].Select(id => Without(Find("stands", (int)id), "galleries", "podiums"))) : Fail("Spot not found");
                case "standdata":
                    return Find("stands", Id(query)) is JObject stand ? Ok(Without(stand, "galleries", "podiums")) : Fail("Stand not found");
                case "standgallerylist":
                    return Find("stands", Id(query)) is JObject s3 ? Ok(s3["galleries"].Select(g => Without((JObject)g, "media"))) : Fail("Stand not found");
                case "standgallery":
                    return Slot("galleries", Id(query)) is JObject gallery ? Ok(gallery["media"]) : Fail("Gallery not found");
                case "standpodiumlist":
                    return Find("stands", Id(query)) is JObject s4 ? Ok(s4["podiums"].Select(p => Without((JObject)p, "media"))) : Fail("Stand not found");
                case "standpodium":
                    return Slot("podiums", Id(query)) is JObject podium ? Ok(podium["media"]) : Fail("Podium not found");
                case "updateavatar":
                    user["profile"]["avatar_data"] = form.GetValueOrDefault("data", "");
                    return Logged(login_, endpoint, form.GetValueOrDefault("data", ""));
                case "visit":
                case "leave":
                    return Logged(login_, endpoint, form.GetValueOrDefault("id", ""));
                case "pushcontent":
                    return PushContent(login_, form);
                case "addusercontact":
                    var contacts = (JArray)user["contacts"];
                    string contactId = form.GetValueOrDefault("user_id", "");
                    if (!contacts.Any(c => (string)c["user_id"] == contactId))
                        contacts.Add(new JObject { ["user_id"] = contactId, ["label"] = form.GetValueOrDefault("label", ""), ["comment"] = form.GetValueOrDefault("comment", "") });
                    return Logged(login_, endpoint, contactId);
                case "usercontacts":
                    return Ok(user["contacts"]);
                case "pickitem":
                    string uid = form.GetValueOrDefault("uid", "");
                    var inventory = (JArray)user["inventory"];
                    if (!inventory.Any(i => (string)i["uid"] == uid))
                        inventory.Add(new JObject { ["uid"] = uid, ["count"] = 1, ["name"] = uid, ["id"] = inventory.Count + 1 });
                    return Logged(login_, endpoint, uid);
                default:
                    return Fail($"Unknown method {endpoint}");
            }
        }

        /// <summary>A file (or a catalog item) uploaded into a stand's gallery ("present") or podium ("3d") slot.</summary>
        object PushContent(string login, Dictionary<string, string> form)
        {
            string kind = form.GetValueOrDefault("type") switch { "present" => "galleries", "3d" => "podiums", _ => null };
            JObject stand = Find("stands", int.TryParse(form.GetValueOrDefault("stand_id"), out int standId) ? standId : -1);
            JObject slot = stand == null || kind == null ? null
                : stand[kind].Cast<JObject>().FirstOrDefault(g => (string)g["slot"] == form.GetValueOrDefault("slot"));
            if (slot == null) return Fail("No such stand slot");
            var media = new JObject { ["name"] = form.GetValueOrDefault("name", ""), ["description"] = form.GetValueOrDefault("description", "") };
            // a video link (UploadFileWindow.OnSubmitUrlClick) comes as an .mp4 file holding the link: the link is the item's URL
            if (form.TryGetValue("file", out string file) && Uri.TryCreate(Encoding.UTF8.GetString(Convert.FromBase64String(file)).Trim(), UriKind.Absolute, out Uri link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                media["url"] = link.AbsoluteUri;
            else if (file != null)
            {
                string extension = form.GetValueOrDefault("file.filename", "");
                string stored = Path.Combine("uploads", Guid.NewGuid().ToString("N") + (extension.StartsWith(".") ? extension : Path.GetExtension(extension)));
                Directory.CreateDirectory(Path.Combine(_dataFolder, "uploads"));
                File.WriteAllBytes(Path.Combine(_dataFolder, stored), Convert.FromBase64String(file));
                media["url"] = "{data}/" + stored.Replace(Path.DirectorySeparatorChar, '/');
            }
            else if (int.TryParse(form.GetValueOrDefault("catalog_id"), out int catalogId))
            {
                media["url"] = "";
                media["catalogId"] = catalogId;
            }
            else return Fail("Nothing to upload");
            if (kind == "podiums" && media["catalogId"] == null) media["catalogId"] = -1;
            ((JArray)slot["media"]).Add(media);
            return Logged(login, "pushcontent", (string)media["url"] + " " + (string)media["name"]);
        }

        object Logged(string login, string action, string value)
        {
            Log.Enqueue((login, action, value));
            Console.WriteLine($"cloud: {login} {action} {value}");
            return Ok(null);
        }

        JObject Slot(string kind, int id) =>
            Table("stands").SelectMany(s => s[kind]).Cast<JObject>().FirstOrDefault(g => (int)g["id"] == id);

        static JObject Without(JObject source, params string[] keys)
        {
            var copy = (JObject)source.DeepClone();
            foreach (string key in keys) copy.Remove(key);
            return copy;
        }
    }
}
