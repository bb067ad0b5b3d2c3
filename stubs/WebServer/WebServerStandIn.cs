// Stand-in for the game's web server: serves the config files and keeps one player's account in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using HSMiniJSON;

namespace WebServer
{
    // GET  /config/enter.json, /config/<conf>/<file>.json      -> data/<file>.json
    //      /weekly_history/<config>/<region>/<path>            -> data/weekly_history/<path>
    // POST /account/user, /user/info, /user/set, /user/freegift, /user/gatcha, /leaderboard/weekly,
    //      /account/bind/check, /account/bind                  -> {"success", "result", "error_code", "error"}
    public static class WebServerStandIn
    {
        public const int ErrorRefused = 1, ErrorClientOutOfDate = 2, ErrorUnknownUser = 3, ErrorBadRequest = 4;
        const int PageSize = 20;
        static readonly object sLock = new object();
        static TcpListener sListener;
        static string sDataDir;
        static Dictionary<string, object> sPlayer;
        static readonly Random sRandom = new Random();

        public static int Port { get; private set; }

        public static string DefaultDataDir
        {
            get { return Path.Combine(AppContext.BaseDirectory, "WebServer", "data"); }
        }

        // port 0 picks a free one (read it from Port); the player's record is seeded from <dataDir>/player.json.
        public static void Start(int port, string dataDir = null)
        {
            Stop();
            sDataDir = dataDir ?? DefaultDataDir;
            sPlayer = (Dictionary<string, object>)ReadJson("player.json");
            sListener = new TcpListener(IPAddress.Loopback, port);
            sListener.Start();
            Port = ((IPEndPoint)sListener.LocalEndpoint).Port;
            Console.WriteLine("[web] serving " + sDataDir + " on 127.0.0.1:" + Port);
            TcpListener listener = sListener;
            Task.Run(() => AcceptLoop(listener));
        }

        public static void Stop()
        {
            if (sListener == null) return;
            sListener.Stop();
            sListener = null;
        }

        static async Task AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    // request line and headers up to the blank line, then Content-Length bytes of body
                    var head = new MemoryStream();
                    while (!EndsWithBlankLine(head))
                    {
                        int b = stream.ReadByte();
                        if (b < 0) return;
                        head.WriteByte((byte)b);
                    }
                    string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
                    string[] request = lines[0].Split(' ');
                    int length = 0;
                    foreach (string line in lines)
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(line.Substring(15).Trim());
                    byte[] body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0) return;
                        read += n;
                    }
                    string path = request[1].Split('?')[0];
                    int status = 200;
                    string reply = request[0] == "POST" ? Post(path, Encoding.UTF8.GetString(body)) : Get(path);
                    if (reply == null)
                    {
                        status = 404;
                        reply = "Not Found";
                    }
                    Console.WriteLine("[web] " + request[0] + " " + path + " -> " + status + (request[0] == "POST" ? " " + reply : ""));
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    string header = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: application/json\r\nContent-Length: "
                        + bytes.Length + "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(header));
                    stream.Write(bytes);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[web] request failed: " + e.Message);
            }
        }

        static bool EndsWithBlankLine(MemoryStream s)
        {
            byte[] b = s.GetBuffer();
            long n = s.Length;
            return n >= 4 && b[n - 4] == '\r' && b[n - 3] == '\n' && b[n - 2] == '\r' && b[n - 1] == '\n';
        }

        static string Get(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            if (parts.Contains("..")) return null;
            string file = null;
            if (parts[0] == "config") file = parts[parts.Length - 1];
            else if (parts[0] == "weekly_history" && parts.Length > 3) file = "weekly_history/" + string.Join("/", parts.Skip(3));
            if (file == null) return null;
            string full = Path.Combine(sDataDir, file);
            return File.Exists(full) ? File.ReadAllText(full) : null;
        }

        static string Post(string path, string body)
        {
            var request = Json.Deserialize(body) as Dictionary<string, object>;
            if (request == null) return Error(ErrorBadRequest, "bad request", null);
            lock (sLock)
            {
                object version;
                if (request.TryGetValue("version", out version) && !((Dictionary<string, object>)ReadJson("enter.json")).ContainsKey(version as string ?? ""))
                    return Error(ErrorClientOutOfDate, "client out of date", null);
                if (path == "/account/user") return AccountUser(request);
                if (Str(request, "user_id") != (string)sPlayer["user_id"]) return Error(ErrorUnknownUser, "unknown user", null);
                switch (path)
                {
                    case "/user/info": return Ok(UserInfo());
                    case "/user/set": return SetUser(request);
                    case "/user/freegift": return FreeGift();
                    case "/user/gatcha": return Gatcha();
                    case "/leaderboard/weekly": return Weekly(request);
                    case "/account/bind/check": return BindCheck(request);
                    case "/account/bind":
                        sPlayer["bind_id"] = Json.Serialize(request["bind_id"]);
                        return Ok(new Dictionary<string, object>());
                }
            }
            return null;
        }

        static string AccountUser(Dictionary<string, object> request)
        {
            string device = Str(request, "device_id");
            if (string.IsNullOrEmpty(device)) return Error(ErrorBadRequest, "device_id missing", null);
            bool isNew = string.IsNullOrEmpty(Str(sPlayer, "device_id"));
            sPlayer["device_id"] = device;
            sPlayer["sid"] = Guid.NewGuid().ToString("N");
            return Ok(new Dictionary<string, object> { { "user_id", sPlayer["user_id"] }, { "sid", sPlayer["sid"] }, { "is_new", isNew } });
        }

        static Dictionary<string, object> UserInfo()
        {
            var info = new Dictionary<string, object>();
            foreach (string key in new[] { "gold", "name", "owned_skins", "skin_head", "skin_body", "skin_tail", "tutorial", "purchased", "freegift" })
                info[key] = sPlayer[key];
            return info;
        }

        static string SetUser(Dictionary<string, object> request)
        {
            foreach (string key in new[] { "name", "skin_head", "skin_body", "skin_tail", "tutorial" })
                if (request.ContainsKey(key) && request[key] != null) sPlayer[key] = request[key];
            return Ok(new Dictionary<string, object>());
        }

        static string FreeGift()
        {
            var config = (Dictionary<string, object>)((Dictionary<string, object>)ReadJson("snake.json"))["free_gift"];
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long last = Long(sPlayer, "freegift");
            if (now - last < (long)(Convert.ToDouble(config["interval_hours"]) * 3600))
                return Error(ErrorRefused, "free gift not due", new Dictionary<string, object> { { "freegift", last } });
            sPlayer["freegift"] = now;
            var gift = new Dictionary<string, object>();
            // a skin trial: index of a head the player does not own, in items.json order (= the skin set index)
            var owned = (List<object>)sPlayer["owned_skins"];
            List<string> heads = SkinItems().Where(kv => Str((Dictionary<string, object>)kv.Value, "part") == "head").Select(kv => kv.Key).ToList();
            List<int> trials = Enumerable.Range(0, heads.Count).Where(i => !owned.Contains(heads[i])).ToList();
            if (trials.Count > 0 && sRandom.NextDouble() < Convert.ToDouble(config["skin_chance"]))
            {
                gift["type"] = "skin";
                gift["skin_index"] = trials[sRandom.Next(trials.Count)];
            }
            else
            {
                gift["type"] = "gold";
                gift["gold"] = config["gold"];
                sPlayer["gold"] = Long(sPlayer, "gold") + Convert.ToInt64(config["gold"]);
            }
            return Ok(new Dictionary<string, object> { { "gift", gift }, { "freegift", now } });
        }

        static string Gatcha()
        {
            var config = (Dictionary<string, object>)((Dictionary<string, object>)ReadJson("snake.json"))["gatcha"];
            long gold = Long(sPlayer, "gold");
            long cost = Convert.ToInt64(config["cost"]);
            var goldOnly = new Dictionary<string, object> { { "gold", gold } };
            if (gold < cost) return Error(ErrorRefused, "not enough gold", goldOnly);
            var owned = (List<object>)sPlayer["owned_skins"];
            List<string> locked = SkinItems().Select(kv => kv.Key).Where(id => !owned.Contains(id)).ToList();
            if (locked.Count == 0) return Error(ErrorRefused, "every skin owned", goldOnly);
            string skin = locked[sRandom.Next(locked.Count)];
            owned.Add(skin);
            sPlayer["gold"] = gold - cost;
            return Ok(new Dictionary<string, object> { { "skin_id", skin }, { "gold", gold - cost } });
        }

        static string Weekly(Dictionary<string, object> request)
        {
            var entries = ((List<object>)ReadJson("leaderboard.json")).Cast<Dictionary<string, object>>().ToList();
            long best = Long(sPlayer, "best_score");
            if (best > 0)
                entries.Add(new Dictionary<string, object> { { "name", sPlayer["name"] }, { "user_id", sPlayer["user_id"] }, { "score", best } });
            entries = entries.OrderByDescending(e => Long(e, "score")).ToList();
            long selfRanking = 0;
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i]["ranking"] = (long)(i + 1);
                if (Str(entries[i], "user_id") == (string)sPlayer["user_id"]) selfRanking = i + 1;
            }
            int start = Math.Max(1, (int)Long(request, "start_rank"));
            DateTime today = DateTime.UtcNow.Date;
            int days = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
            DateTime end = today.AddDays(days == 0 ? 7 : days); // the week ends next Monday 00:00 UTC
            return Ok(new Dictionary<string, object> {
                { "self_score", best }, { "self_ranking", selfRanking }, { "start_rank", (long)start },
                { "rankings", entries.Skip(start - 1).Take(PageSize).Cast<object>().ToList() },
                { "region", Str(request, "region") }, { "end_time", new DateTimeOffset(end).ToUnixTimeSeconds() } });
        }

        static string BindCheck(Dictionary<string, object> request)
        {
            bool bound = Str(sPlayer, "bind_id") == Json.Serialize(request["bind_id"]);
            return Ok(new Dictionary<string, object> {
                { "binding", bound ? "current" : "unbinded" }, { "user_id", sPlayer["user_id"] }, { "sid", Str(sPlayer, "sid") },
                { "gold", sPlayer["gold"] }, { "num_skins", (long)((List<object>)sPlayer["owned_skins"]).Count } });
        }

        // items.json entries that are skins (they carry "part": head/body/tail)
        static IEnumerable<KeyValuePair<string, object>> SkinItems()
        {
            return ((Dictionary<string, object>)ReadJson("items.json")).Where(kv => ((Dictionary<string, object>)kv.Value).ContainsKey("part"));
        }

        static object ReadJson(string file)
        {
            return Json.Deserialize(File.ReadAllText(Path.Combine(sDataDir, file)));
        }

        static string Str(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) ? v as string : null;
        }

        static long Long(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) && v != null ? Convert.ToInt64(v) : 0;
        }

        static string Ok(Dictionary<string, object> result)
        {
            return Json.Serialize(new Dictionary<string, object> { { "success", true }, { "result", result } });
        }

        static string Error(int code, string description, Dictionary<string, object> result)
        {
            return Json.Serialize(new Dictionary<string, object> { { "success", false }, { "error_code", code }, { "error", description }, { "result", result } });
        }
    }
}
