// Stand-in for the game's auth.php and storage file host: answers every auth request with connect_esrv to this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    public class HttpEndpoint
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly int _port;
        private readonly int _socketPort;
        private readonly string _data;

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
            string path = context.Request.Url.AbsolutePath;
            string[] parts = path.Trim('/').Split('/');
            byte[] body;
            if (path == "/proj/auth.php")
            {
                string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                body = Encoding.UTF8.GetBytes(Auth(request));
            }
            // shr/<format>/config_<lang>.json: the storage config, as it is.
            else if (parts.Length == 3 && parts[0] == "shr" && parts[2].StartsWith("config_"))
            {
                body = Encoding.UTF8.GetBytes(Config());
            }
            // shr/g/<platform folder>/<file>: the asset-bundle info.json, from data/bundles.
            else if (parts.Length == 4 && parts[0] == "shr" && parts[1] == "g" && File.Exists(Path.Combine(_data, "bundles", parts[2], parts[3])))
            {
                body = File.ReadAllBytes(Path.Combine(_data, "bundles", parts[2], parts[3]));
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
            try
            {
                var json = (Dictionary<string, object>)Program.FromJson(JsonDocument.Parse(request).RootElement);
                action = json.ContainsKey("action") ? json["action"] as string : action;
                lang = json.ContainsKey("lang") && json["lang"] is string ? (string)json["lang"] : lang;
            }
            catch (JsonException)
            {
            }
            Program.Log("auth request, action {0}: answer connect_esrv to {1}:{2}", action, Program.Host, _socketPort);
            string root = "http://" + Program.Host + ":" + _port;
            var reply = new Dictionary<string, object>
            {
                {"action", "connect_esrv"},
                {"cid", SocketEndpoint.UserId},
                {"eid", 1},
                {"key", SocketEndpoint.SessionKey},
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
        // config (example/ ships the same file and templates) has the same versions, so it takes every template from its
        // bundle and downloads none.
        private string Config()
        {
            return File.ReadAllText(Path.Combine(_data, "config.json"));
        }
    }
}
