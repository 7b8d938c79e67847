// Stand-in for the game's servers on 127.0.0.1: entrance (server list), CDN, announcement, LAN check,
// login, client log and CMM state over HTTP at the addresses of the client's settings file, and the
// game server's socket. Each answer is computed from what is sent and from the folder it serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using code;
using pp2;
using ProtocolType = pp2.ProtocolType;
using sanguoSerializer;

namespace Servers
{
    public class ServerHost : IDisposable
    {
        // Each body the client log URL got, and each message the game socket decoded as
        // "<ProtocolType> <message as JSON>".
        public readonly List<string> ClientLogs = new List<string>();
        public readonly List<string> GameMessages = new List<string>();

        static readonly JsonSerializerOptions s_fields = new JsonSerializerOptions { IncludeFields = true };

        Dictionary<string, Dictionary<string, string>> m_settings = new Dictionary<string, Dictionary<string, string>>();
        string m_folder;
        HttpListener m_http = new HttpListener();
        TcpListener m_tcp;
        // Login key by uid, uid by account, player id by account and server.
        Dictionary<int, string> m_keys = new Dictionary<int, string>();
        Dictionary<string, int> m_uids = new Dictionary<string, int>();
        Dictionary<string, int> m_pids = new Dictionary<string, int>();

        public ServerHost(string settingsFile, string folder)
        {
            Dictionary<string, string> section = null;
            foreach (string line in File.ReadAllLines(settingsFile).Select(l => l.Trim()))
            {
                if (line.StartsWith("["))
                {
                    m_settings[line.Trim('[', ']')] = section = new Dictionary<string, string>();
                }
                else if (line.Contains('=') && !line.StartsWith(";"))
                {
                    section[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }
            m_folder = folder;
        }

        public void Start()
        {
            foreach (string url in m_settings["url"].Values.Select(u => new Uri(u).GetLeftPart(UriPartial.Authority) + "/").Distinct())
            {
                m_http.Prefixes.Add(url);
            }
            m_http.Start();
            m_tcp = new TcpListener(IPAddress.Parse(m_settings["server"]["cmm_ip"]), int.Parse(m_settings["server"]["cmm_port"]));
            m_tcp.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext ctx = await m_http.GetContextAsync();
                    _ = Task.Run(() => serve(ctx));
                }
            });
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await m_tcp.AcceptTcpClientAsync();
                    _ = Task.Run(() => serveGame(client));
                }
            });
        }

        public void Dispose()
        {
            m_http.Close();
            m_tcp.Stop();
        }

        string url(string key)
        {
            return m_settings["url"][key];
        }

        void serve(HttpListenerContext ctx)
        {
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            string path = ctx.Request.Url.GetLeftPart(UriPartial.Path);
            string answer = null;
            byte[] data = null;
            if (path == url("entrance_url"))
            {
                answer = entrance().ToJsonString();
            }
            else if (path == url("login_url"))
            {
                answer = login(JsonNode.Parse(body));
            }
            else if (path == url("stat_url"))
            {
                lock (ClientLogs)
                {
                    ClientLogs.Add(body);
                }
                answer = "ok";
            }
            else if (path == url("cmm_state_url"))
            {
                answer = "{\"state\":" + readEntrance()["CMMServer"]["State"] + "}";
            }
            else if (path == url("announcement_url"))
            {
                data = file("announcement.txt");
            }
            else if (path == url("lan_check_url"))
            {
                data = lanCheck();
            }
            else if (ctx.Request.Url.Port == new Uri(url("cdn_url")).Port)
            {
                data = file(Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath));
            }
            data = answer != null ? Encoding.UTF8.GetBytes(answer) : data;
            ctx.Response.StatusCode = data == null ? 404 : 200;
            if (data != null)
            {
                ctx.Response.OutputStream.Write(data);
            }
            ctx.Response.Close();
        }

        byte[] file(string relativePath)
        {
            string path = Path.Combine(m_folder, relativePath.TrimStart('/'));
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        JsonNode readEntrance()
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(m_folder, "entrance.json")));
        }

        // The folder's entrance.json with the addresses, the game socket and the CDN roots filled in.
        JsonNode entrance()
        {
            JsonNode json = readEntrance();
            json["CMMServer"]["IP"] = m_settings["server"]["cmm_ip"];
            json["CMMServer"]["Port"] = int.Parse(m_settings["server"]["cmm_port"]);
            JsonArray cdns = new JsonArray();
            foreach (string root in cdnRoots())
            {
                cdns.Add(new Uri(url("cdn_url")).GetLeftPart(UriPartial.Authority) + "/" + Path.GetFileName(root) + "/" + version(root) + "/");
            }
            json["res_url_list"] = cdns;
            foreach (string key in new[] { "announcement_url", "login_url", "stat_url", "cmm_state_url", "upload_url", "space_url" })
            {
                json[key] = url(key);
            }
            return json;
        }

        // Sub-folders holding a V file, by name.
        IEnumerable<string> cdnRoots()
        {
            return Directory.GetDirectories(m_folder).Where(d => File.Exists(Path.Combine(d, "V.txt"))).OrderBy(d => d, StringComparer.Ordinal);
        }

        // The newest version folder of a CDN root.
        static int version(string root)
        {
            return Directory.GetDirectories(root).Select(Path.GetFileName).Where(n => n.All(char.IsDigit)).Select(int.Parse).DefaultIfEmpty(0).Max();
        }

        static string md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        string login(JsonNode req)
        {
            string account = (string)req["p_id"];
            string session = (string)req["s_id"];
            int serverId = (int)req["server_id"];
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(session))
            {
                return "{\"state\":2}";
            }
            if (session != md5(account + m_settings["sdk"]["app_key"]))
            {
                return "{\"state\":4}";
            }
            if (!readEntrance()["GameServer"].AsArray().Any(s => (int)s["ID"] == serverId))
            {
                return "{\"state\":3}";
            }
            JsonObject answer = new JsonObject();
            lock (m_keys)
            {
                int uid;
                if (!m_uids.TryGetValue(account, out uid))
                {
                    uid = m_uids[account] = m_uids.Count + 1;
                }
                int pid = (int)req["player_id"];
                if (pid == 0 && !m_pids.TryGetValue(account + "|" + serverId, out pid))
                {
                    pid = m_pids[account + "|" + serverId] = m_pids.Count + 1;
                }
                m_keys[uid] = Guid.NewGuid().ToString("N");
                answer["state"] = 1;
                answer["key"] = m_keys[uid];
                answer["uid"] = uid;
                answer["pid"] = pid;
            }
            answer["p_id"] = account;
            answer["mac"] = string.IsNullOrEmpty((string)req["mac"]) ? (string)req["device_id"] : (string)req["mac"];
            return answer.ToJsonString();
        }

        // The folder's LAN token encrypted with the public part of the settings' RSA key, in base64.
        byte[] lanCheck()
        {
            byte[] token = file("lan_token.txt");
            if (token == null)
            {
                return null;
            }
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(m_settings["rsa"]["private_key"]), out _);
                return Encoding.UTF8.GetBytes(Convert.ToBase64String(rsa.Encrypt(token, RSAEncryptionPadding.Pkcs1)));
            }
        }

        void serveGame(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                Net.Buffer buf = new Net.Buffer();
                int read;
                while ((read = stream.Read(buf.bt, buf.len, buf.bt.Length - buf.len)) > 0)
                {
                    buf.len += read;
                    Net.Message msg;
                    while (PbSerializer.Unpack(buf, out msg))
                    {
                        if (!onGameMessage(msg, stream))
                        {
                            return;
                        }
                    }
                }
            }
        }

        // False closes the connection: after a logout, or an enter-game whose sign does not match
        // the key the login handed out.
        bool onGameMessage(Net.Message msg, NetworkStream stream)
        {
            object body = msg.msgType == (int)ProtocolType.N_ENTER_GAME
                ? PbSerializer.Deserialize<NEnterGame>(msg.msg) : PbSerializer.Deserialize<CSLogout>(msg.msg);
            lock (GameMessages)
            {
                GameMessages.Add((ProtocolType)msg.msgType + " " + JsonSerializer.Serialize(body, body.GetType(), s_fields));
            }
            NEnterGame enter = body as NEnterGame;
            if (enter == null)
            {
                return false;
            }
            string key;
            lock (m_keys)
            {
                m_keys.TryGetValue(enter.uid, out key);
            }
            if (enter.jsonParam != md5(enter.uid.ToString() + enter.playerid + key))
            {
                return false;
            }
            NNotifyUpdateUab answer = new NNotifyUpdateUab();
            answer.uabVersion = version(cdnRoots().First());
            stream.Write(PbSerializer.Pack((int)ProtocolType.N_NOTIFY_UPDATE_UAB, answer));
            return true;
        }
    }
}
