// Stand-in for the game's auth.php, client_api.php and storage file host: a device it knows is sent to the esrv socket on this machine, another one to register.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace GameServer
{
    public class HttpEndpoint
    {
        // The client's template key (AesLib.Utility.AES_CIPHER), a placeholder.
        private const string TemplatesKey = "StorageDataManager.Templates";

        // What LogsUploader takes for a stored log.
        private const string LogStored = "Array\n(\n    [status] => 1\n)\n";

        // The lowest client version that signs in (--min-version), and the end of the tech works that the console's techWorks
        // line announced (its techWorkExpire, a unix time).
        public static int MinVersion;
        public static long TechWorkExpire;

        private readonly HttpListener _listener = new HttpListener();
        private readonly int _port;
        private readonly int _socketPort;
        private readonly string _data;
        private readonly Dictionary<string, string> _cids = new Dictionary<string, string>();

        public HttpEndpoint(int port, int socketPort, string data)
        {
            _port = port;
            _socketPort = socketPort;
            _data = data;
            _listener.Prefixes.Add("http://" + Program.Host + ":" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Program.Log("http error {0}", e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            // Repeated slashes count as one, as web servers take them (the client joins "http://" + domain + "/proj/...").
            string path = Regex.Replace(context.Request.Url.AbsolutePath, "/{2,}", "/");
            string[] parts = path.Trim('/').Split('/');
            byte[] body;
            if (path == "/proj/auth.php")
            {
                string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                body = Encoding.UTF8.GetBytes(Auth(request));
            }
            else if (path == "/proj/pub/client_api.php")
            {
                NameValueCollection query = HttpUtility.ParseQueryString(context.Request.Url.Query);
                query.Add(HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()));
                body = Encoding.UTF8.GetBytes(ClientApi(query));
            }
            // shr/<format>/config_<lang>.json: the storage config, as it is.
            else if (parts.Length == 3 && parts[0] == "shr" && parts[2].StartsWith("config_"))
            {
                body = Encoding.UTF8.GetBytes(Config());
            }
            // shr/<format>/templates/<name>.json: a template the config lists, from data/templates.
            else if (parts.Length == 4 && parts[0] == "shr" && parts[2] == "templates" && File.Exists(Path.Combine(_data, "templates", parts[3])))
            {
                body = Template(parts[1], parts[3]);
            }
            // shr/g/<platform folder>/<file>: the asset-bundle manifest, info.json (each bundle's hash and size) and the bundles, from
            // data/bundles.
            else if (parts.Length == 4 && parts[0] == "shr" && parts[1] == "g" && File.Exists(Path.Combine(_data, "bundles", parts[2], parts[3])))
            {
                body = File.ReadAllBytes(Path.Combine(_data, "bundles", parts[2], parts[3]));
            }
            // Any other file the client fetches (the audio of a letter, ...): data/files/<path>.
            else if (File.Exists(Path.Combine(_data, "files", path.Trim('/'))))
            {
                body = File.ReadAllBytes(Path.Combine(_data, "files", path.Trim('/')));
            }
            else
            {
                Program.Log("http {0} {1}: not found", context.Request.HttpMethod, path);
                context.Response.StatusCode = 404;
                return;
            }
            Program.Log("http {0} {1}: {2} bytes", context.Request.HttpMethod, path, body.Length);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private string Auth(string request)
        {
            string action = "?";
            string lang = "en";
            string device = "";
            string version = "";
            try
            {
                var json = (Dictionary<string, object>)Program.FromJson(JsonDocument.Parse(request).RootElement);
                action = json.ContainsKey("action") ? json["action"] as string : action;
                lang = json.ContainsKey("lang") && json["lang"] is string ? (string)json["lang"] : lang;
                device = json.ContainsKey("auth") ? JsonSerializer.Serialize(json["auth"]) : device;
                version = json.ContainsKey("version") && json["version"] is string ? (string)json["version"] : version;
            }
            catch (JsonException)
            {
            }
            // A client whose version is below the lowest is told to update; during the tech works each sign-in is refused with
            // the server's time and their end.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            int sent;
            string error = int.TryParse(version, out sent) && sent < MinVersion ? "ERROR_BAD_CLIENT_VERSION" : now < TechWorkExpire ? "ERROR_SERVER_TECH_WORKS" : null;
            if (error != null)
            {
                Program.Log("auth request, action {0}, version {1}: answer {2}", action, version, error);
                var refusal = new Dictionary<string, object> { {"error", error} };
                if (error == "ERROR_SERVER_TECH_WORKS")
                {
                    refusal["time"] = now;
                    refusal["techWorkExpire"] = TechWorkExpire;
                    refusal["lang"] = lang;
                }
                return JsonSerializer.Serialize(refusal);
            }
            // The devices it knows, one a line in data/devices.txt: register adds the device, flushAuth forgets it, and a
            // device it does not know is answered register. A registered or forgotten device's user is read again from the
            // user file; the esrv key that the answer gives is the device's.
            string devicesFile = Path.Combine(_data, "devices.txt");
            var devices = new HashSet<string>(File.Exists(devicesFile) ? File.ReadAllLines(devicesFile) : new string[0]);
            if (action == "register" || action == "flushAuth")
            {
                if (action == "register" ? devices.Add(device) : devices.Remove(device))
                {
                    File.WriteAllLines(devicesFile, devices);
                }
                Answers.Forget(device);
            }
            string answer = devices.Contains(device) ? "connect_esrv" : "register";
            Program.Log("auth request, action {0}: answer {1}{2}", action, answer, answer == "connect_esrv" ? " to " + Program.Host + ":" + _socketPort : "");
            string root = "http://" + Program.Host + ":" + _port;
            // Each device plays as its own player: the first as the user (its uid), each later one as the next uid above every
            // player's of data/users.json: the id that its socket's auth sends, its kept user's uid (the one its export names)
            // and the matchmaking's id of its connection.
            string cid;
            lock (_cids)
            {
                if (!_cids.TryGetValue(device, out cid))
                {
                    var uids = Program.ReadJsonFile(Path.Combine(_data, "users.json"))["users"] as Dictionary<string, object>;
                    _cids[device] = cid = _cids.Count == 0 ? SocketEndpoint.UserId : (uids.Keys.Append(SocketEndpoint.UserId).Max(long.Parse) + _cids.Count).ToString();
                }
            }
            var reply = new Dictionary<string, object>
            {
                {"action", answer},
                {"cid", cid},
                {"eid", 1},
                {"key", device},
                {"host", Program.Host},
                {"port", _socketPort},
                {"http", root + "/esrv"},
                {"enableAmfsGzipping", 0},
                {"config_url", root + "/shr/je/config_" + lang + ".json"},
                {"server_url", root + "/"},
                {"build_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds()},
                {"debug", false}
            };
            return JsonSerializer.Serialize(reply);
        }

        // The storage config lists the template files with a version in place of their md5: the client's bundled copy of this
        // config (example/ ships the same file and templates) has the same versions, so it takes those templates from its
        // bundle and downloads only a template whose version here differs (read anew each time).
        private string Config()
        {
            return File.ReadAllText(Path.Combine(_data, "config.json"));
        }

        // What the client's StorageDataManager decodes: on the je path gzip text AES-256-CBC encrypted (key = SHA-256 of
        // the key text, PKCS7, the 16-byte IV in front), as src/DataManager/AesLib.cs reads it; on the j path the text.
        private byte[] Template(string format, string name)
        {
            byte[] text = File.ReadAllBytes(Path.Combine(_data, "templates", name));
            if (format != "je")
            {
                return text;
            }
            var packed = new MemoryStream();
            using (var gzip = new GZipStream(packed, CompressionLevel.Optimal, true))
            {
                gzip.Write(text, 0, text.Length);
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(TemplatesKey));
                aes.GenerateIV();
                byte[] encrypted = aes.EncryptCbc(packed.ToArray(), aes.IV, PaddingMode.PKCS7);
                return aes.IV.Concat(encrypted).ToArray();
            }
        }

        // client_api.php: the actions answered from data/client_api/<action>.json (User:presets, ...), the league's players
        // (data/users.json), the user dumps (data/dumps) and presets (data/presets) that become data/user.json (a missing one
        // is refused, rs false), and the uploaded logs (data/logs).
        private string ClientApi(NameValueCollection query)
        {
            string action = query["action"] ?? "";
            string user = Path.Combine(_data, "user.json");
            string dumps = Path.Combine(_data, "dumps");
            string answer = "{\"rs\": true}";
            switch (action)
            {
                case "User:import_list":
                    var list = Directory.Exists(dumps) ? Directory.GetFiles(dumps, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList() : new List<string>();
                    answer = JsonSerializer.Serialize(new Dictionary<string, object> { { "rs", true }, { "list", list } });
                    break;
                case "User:export":
                    // The kept state of the user whose uid the export names (its device's), or the user file before its first auth.
                    string device;
                    lock (_cids)
                    {
                        device = _cids.Where(pair => pair.Value == query["data[uid]"]).Select(pair => pair.Key).FirstOrDefault();
                    }
                    Directory.CreateDirectory(dumps);
                    File.WriteAllText(Path.Combine(dumps, Path.GetFileName(query["data[file_name]"]) + ".json"), Answers.DeviceUserJson(_data, device) ?? File.ReadAllText(user));
                    break;
                case "User:import":
                    string from = query["data[json_data]"] != null ? null
                        : query["data[preset_id]"] != null ? Path.Combine(_data, "presets", Path.GetFileName(query["data[preset_id]"]) + ".json")
                        : Path.Combine(dumps, Path.GetFileName(query["data[file_name]"]) + ".json");
                    if (from != null && !File.Exists(from))
                    {
                        answer = "{\"rs\": false}";
                        break;
                    }
                    File.WriteAllText(user, from == null ? query["data[json_data]"] : File.ReadAllText(from));
                    Answers.Forget();
                    break;
                case "League:users":
                    answer = JsonSerializer.Serialize(Answers.LeagueUsers(_data, query["data[uid]"], query["data[top]"]));
                    break;
                case "Service:uploadLog":
                    Directory.CreateDirectory(Path.Combine(_data, "logs"));
                    string log = string.Concat(query.AllKeys.Where(k => k != null && k.EndsWith("[log]")).Select(k => Encoding.UTF8.GetString(Convert.FromBase64String(query[k].Replace(' ', '+')))));
                    File.WriteAllText(Path.Combine(_data, "logs", query["uid"] + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".log"), log);
                    answer = LogStored;
                    break;
                default:
                    string file = Path.Combine(_data, "client_api", action.Replace(':', '_') + ".json");
                    answer = File.Exists(file) ? File.ReadAllText(file) : answer;
                    break;
            }
            Program.Log("client_api {0}", action);
            return answer;
        }
    }
}
