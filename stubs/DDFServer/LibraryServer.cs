// Stand-in for the online device-definition (DDF) library server that DDFAPIClient talks to.
// An HttpListener on a loopback base URL with an in-memory store; every answer is built from what was stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DDFServer
{
    public class LibraryServer : IDisposable
    {
        private static readonly string[] Resources = { "ddfs", "devices", "vendors", "tags", "icons", "images", "comments" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly Dictionary<string, SortedDictionary<int, JObject>> _tables = Resources.ToDictionary(r => r, r => new SortedDictionary<int, JObject>());
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly List<JObject> _users = new List<JObject>();
        private readonly Dictionary<string, JObject> _tokens = new Dictionary<string, JObject>();
        private int _nextId = 1;

        public string BaseUrl { get; }
        /// <summary>Seconds a token stays valid.</summary>
        public int TokenLifetime { get; set; } = 3600;
        /// <summary>Every request as "METHOD /path?query", in order.</summary>
        public List<string> Requests { get; } = new List<string>();
        /// <summary>Mails sent through POST /mail, with the sender's user_id.</summary>
        public List<JObject> Mails { get; } = new List<JObject>();

        public LibraryServer(string baseUrl)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            _listener.Prefixes.Add(BaseUrl);
            _thread = new Thread(Serve) { IsBackground = true, Name = "DDFServer" };
        }

        /// <summary>A base URL on 127.0.0.1 with a port that is free right now.</summary>
        public static string FreeLoopbackUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        public void AddUser(string username, string password, int accountType = 1)
        {
            lock (_tables)
                _users.Add(new JObject { ["id"] = _users.Count + 1, ["username"] = username, ["password"] = password, ["auth_type"] = accountType });
        }

        public void Start()
        {
            _listener.Start();
            _thread.Start();
        }

        public void Dispose()
        {
            try { _listener.Close(); } catch (ObjectDisposedException) { }
            if (_thread.IsAlive) _thread.Join(2000);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    lock (_tables) Handle(ctx);
                }
                catch (Exception e)
                {
                    try { Send(ctx, 500, new JObject { ["error"] = e.Message }); } catch (Exception) { }
                }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            Requests.Add(req.HttpMethod + " " + req.Url.PathAndQuery);
            string[] seg = req.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string method = req.HttpMethod;
            int id = 0;
            if (seg.Length >= 2 && !int.TryParse(seg[1], out id)) { Send(ctx, 404, Error("not found")); return; }
            string table = seg.Length > 0 && _tables.ContainsKey(seg[0]) ? seg[0] : null;

            if (seg.Length == 0 && method == "GET")
                Send(ctx, 200, new JObject { ["data"] = new JObject(Resources.Select(r => new JProperty(r, _tables[r].Count))) });
            else if (seg.Length == 1 && seg[0] == "token" && method == "POST")
                Login(ctx, ReadBody(req));
            else if (seg.Length == 1 && seg[0] == "mail" && method == "POST")
            {
                JObject user = Authorize(ctx);
                if (user == null) return;
                JObject mail = ReadBody(req);
                mail["user_id"] = user["id"];
                Mails.Add(mail);
                Send(ctx, 200, new JObject { ["data"] = mail });
            }
            else if (table != null && seg.Length == 1 && method == "GET")
            {
                IEnumerable<JObject> rows = _tables[table].Values.Select(r => Render(table, r, true));
                foreach (string key in req.QueryString.AllKeys.Where(k => k != null))
                {
                    string want = req.QueryString[key];
                    rows = rows.Where(r => r[key] != null && string.Equals(r[key].ToString(), want, StringComparison.OrdinalIgnoreCase));
                }
                Send(ctx, 200, new JObject { ["data"] = new JArray(rows) });
            }
            else if (table != null && seg.Length == 1 && method == "POST")
            {
                JObject user = Authorize(ctx);
                if (user == null) return;
                JObject row = Create(table, ReadBody(req), (int)user["id"], out string problem);
                if (row == null) { Send(ctx, 422, Error(problem)); return; }
                ctx.Response.AddHeader("Location", BaseUrl + table + "/" + row["id"]);
                Send(ctx, 201, new JObject { ["data"] = Render(table, row, true) });
            }
            else if (table == null || !_tables[table].ContainsKey(id) || method != "GET")
                Send(ctx, 404, Error("not found"));
            else if (seg.Length == 2)
                Send(ctx, 200, new JObject { ["data"] = new JArray(Render(table, _tables[table][id], true)) });
            else if (seg.Length == 3 && table == "ddfs" && seg[2] == "comments")
                Send(ctx, 200, new JObject { ["data"] = new JArray(_tables["comments"].Values.Where(c => (int)c["ddf_id"] == id)) });
            else if (seg.Length == 3 && table == "ddfs" && seg[2] == "zip")
                SendBytes(ctx, Zip((string)_tables[table][id]["filename"], _files["ddfs/" + id]), "application/zip");
            else if (seg.Length == 3 && _files.TryGetValue(table + "/" + id + (seg[2] == "file" ? "" : "/" + seg[2]), out byte[] file))
                SendBytes(ctx, file, seg[2] == "file" ? "application/xml" : "image/" + seg[2]);
            else
                Send(ctx, 404, Error("not found"));
        }

        private void Login(HttpListenerContext ctx, JObject body)
        {
            JObject user = _users.FirstOrDefault(u => (string)u["username"] == (string)body["username"]
                && (string)u["password"] == (string)body["password"] && (int)u["auth_type"] == ((int?)body["account_type"] ?? 0));
            if (user == null) { Send(ctx, 401, Error("wrong login")); return; }
            var token = new JObject
            {
                ["token"] = Guid.NewGuid().ToString("N"),
                ["expires"] = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + TokenLifetime,
                ["user_id"] = user["id"],
                ["auth_type"] = user["auth_type"]
            };
            _tokens[(string)token["token"]] = token;
            Send(ctx, 200, new JObject { ["data"] = token });
        }

        /// <summary>The user of a valid bearer token, or null after answering 401.</summary>
        private JObject Authorize(HttpListenerContext ctx)
        {
            string header = ctx.Request.Headers["Authorization"] ?? "";
            int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if (header.StartsWith("Bearer ") && _tokens.TryGetValue(header.Substring(7), out JObject token) && (int)token["expires"] > now)
                return _users.First(u => (int)u["id"] == (int)token["user_id"]);
            Send(ctx, 401, Error("valid bearer token needed"));
            return null;
        }

        private JObject Create(string table, JObject body, int userId, out string problem)
        {
            problem = null;
            string now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            int id = _nextId++;
            var row = new JObject { ["id"] = id, ["user_id"] = userId, ["created_at"] = now, ["updated_at"] = now, ["deleted_at"] = null };
            switch (table)
            {
                case "vendors":
                    row["name"] = body["name"];
                    row["is_checked"] = false;
                    row["alias_of"] = null;
                    break;
                case "devices":
                    if (!_tables["vendors"].ContainsKey((int?)body["vendor_id"] ?? 0)) problem = "unknown vendor_id";
                    row["name"] = body["name"];
                    row["vendor_id"] = body["vendor_id"];
                    row["alias_of"] = null;
                    break;
                case "tags":
                    row["text"] = body["text"];
                    break;
                case "comments":
                    if (!_tables["ddfs"].ContainsKey((int?)body["ddf_id"] ?? 0)) problem = "unknown ddf_id";
                    row["ddf_id"] = body["ddf_id"];
                    row["text"] = body["text"];
                    break;
                case "icons":
                case "images":
                    byte[] data = Convert.FromBase64String((string)body["data"] ?? "");
                    string format = data.Length > 3 && data[0] == 0x89 && data[1] == 'P' ? "png"
                        : data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 ? "jpg"
                        : data.Length > 3 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F' ? "gif" : null;
                    if (format == null) { problem = "data is no png, jpg or gif"; break; }
                    _files[table + "/" + id + "/" + format] = data;
                    foreach (string f in new[] { "png", "jpg", "gif" })
                    {
                        row["filename_" + f] = f == format ? id + "." + f : null;
                        row["hash_" + f] = f == format ? Md5(data) : null;
                    }
                    row["tags"] = new JArray(((body["tags"] as JArray) ?? new JArray()).Select(t => TagFor((string)t["text"], userId)));
                    string single = table.TrimEnd('s');
                    row[single + "_originals"] = new JArray(new JObject
                    {
                        ["id"] = id, [single + "_id"] = id.ToString(), ["filename"] = row["filename_" + format], ["mime_type"] = "image/" + (format == "jpg" ? "jpeg" : format),
                        ["hash"] = row["hash_" + format], ["user_id"] = userId, ["created_at"] = now, ["updated_at"] = now, ["deleted_at"] = null
                    });
                    break;
                case "ddfs":
                    if (!_tables["devices"].ContainsKey((int?)body["device_id"] ?? 0)) problem = "unknown device_id";
                    if ((string)body["xml"] == null) problem = "xml missing";
                    List<int> icons = ((body["icon_ids"] as JArray) ?? new JArray()).Select(t => (int)t).ToList();
                    if (icons.Any(i => !_tables["icons"].ContainsKey(i))) problem = "unknown icon id";
                    if (problem != null) break;
                    foreach (string key in new[] { "device_id", "symefen_type", "symefen_version", "ddf_version", "mode", "comment", "author", "license",
                        "parent_id", "parent_type", "image_id", "image_type", "filename" })
                        row[key] = body[key];
                    row["icon_ids"] = new JArray(icons);
                    byte[] xml = Encoding.UTF8.GetBytes((string)body["xml"]);
                    _files["ddfs/" + id] = xml;
                    row["hash"] = Md5(xml);
                    JObject device = _tables["devices"][(int)body["device_id"]];
                    JObject vendor = _tables["vendors"][(int)device["vendor_id"]];
                    row["nice_filename"] = Regex.Replace(vendor["name"] + "_" + device["name"] + (string.IsNullOrEmpty((string)body["mode"]) ? "" : "_" + body["mode"]), "[^A-Za-z0-9_-]+", "_") + ".xml";
                    break;
            }
            if (problem != null) { _nextId--; return null; }
            _tables[table][id] = row;
            return row;
        }

        private JObject TagFor(string text, int userId)
        {
            JObject tag = _tables["tags"].Values.FirstOrDefault(t => (string)t["text"] == text);
            return tag ?? Create("tags", new JObject { ["text"] = text }, userId, out _);
        }

        /// <summary>A stored row with what it refers to and what is counted about it.</summary>
        private JObject Render(string table, JObject row, bool deep)
        {
            var r = (JObject)row.DeepClone();
            int id = (int)row["id"];
            switch (table)
            {
                case "vendors":
                    r["devices_count"] = _tables["devices"].Values.Count(d => (int)d["vendor_id"] == id);
                    break;
                case "devices":
                    r["vendor"] = Render("vendors", _tables["vendors"][(int)row["vendor_id"]], false);
                    r["ddfs2_count"] = _tables["ddfs"].Values.Count(d => (int)d["device_id"] == id && (int?)d["symefen_type"] == 2);
                    r["ddfs3_count"] = _tables["ddfs"].Values.Count(d => (int)d["device_id"] == id && (int?)d["symefen_type"] == 3);
                    break;
                case "ddfs":
                    r.Remove("icon_ids");
                    r["device"] = Render("devices", _tables["devices"][(int)row["device_id"]], false);
                    r["icons"] = new JArray(row["icon_ids"].Select(i => new JObject { ["icon"] = _tables["icons"][(int)i] }));
                    int? image = (int?)row["image_id"];
                    r["image"] = image != null && _tables["images"].ContainsKey(image.Value) ? _tables["images"][image.Value] : null;
                    JObject user = _users.First(u => (int)u["id"] == (int)row["user_id"]);
                    r["user"] = new JObject { ["id"] = user["id"], ["username"] = user["username"] };
                    r["comments_count"] = _tables["comments"].Values.Count(c => (int)c["ddf_id"] == id);
                    r["ratings_good_count"] = 0;
                    r["ratings_bad_count"] = 0;
                    r["badges"] = new JArray();
                    List<JObject> children = _tables["ddfs"].Values.Where(d => (int?)d["parent_id"] == id).ToList();
                    r["updates_count"] = children.Count;
                    if (deep)
                    {
                        int? parent = (int?)row["parent_id"];
                        r["parent"] = parent != null && _tables["ddfs"].ContainsKey(parent.Value) ? Render("ddfs", _tables["ddfs"][parent.Value], false) : null;
                        r["children"] = new JArray(children.Select(c => Render("ddfs", c, false)));
                    }
                    break;
            }
            return r;
        }

        /// <summary>The JSON body with its keys in snake_case: the client sends PascalCase names ("DeviceId" becomes "device_id").</summary>
        private static JObject ReadBody(HttpListenerRequest req)
        {
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : (JObject)Snake(JToken.Parse(text));
            }
        }

        private static JToken Snake(JToken token)
        {
            if (token is JObject o)
                return new JObject(o.Properties().Select(p => new JProperty(Regex.Replace(p.Name, "([a-z0-9])([A-Z])", "$1_$2").ToLowerInvariant(), Snake(p.Value))));
            if (token is JArray a)
                return new JArray(a.Select(Snake));
            return token;
        }

        private static byte[] Zip(string name, byte[] content)
        {
            var mem = new MemoryStream();
            using (var zip = new ZipArchive(mem, ZipArchiveMode.Create, true))
            using (Stream entry = zip.CreateEntry(string.IsNullOrEmpty(name) ? "ddf.xml" : name).Open())
                entry.Write(content, 0, content.Length);
            return mem.ToArray();
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        private static JObject Error(string message) => new JObject { ["error"] = message };

        private static void Send(HttpListenerContext ctx, int status, JObject body)
        {
            ctx.Response.StatusCode = status;
            SendBytes(ctx, Encoding.UTF8.GetBytes(body.ToString(Formatting.None)), "application/json");
        }

        private static void SendBytes(HttpListenerContext ctx, byte[] body, string contentType)
        {
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
