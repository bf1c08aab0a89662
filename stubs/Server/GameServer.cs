// Stands in for the game's server (RtApp): HttpListener on 127.0.0.1, catalog and files from data/, users in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class GameServer
{
    // Billing: the addpurchase endpoints refuse unless a test's own call sets this.
    public static bool Paid;
    static readonly Dictionary<string, int> products = new Dictionary<string, int> {
        { "point1", 1000 }, { "point3", 3000 }, { "point5", 5000 }, { "point9", 10000 }, { "point25", 30000 },
        { "coin1", 1000 }, { "coin3", 3000 }, { "coin5", 5000 }, { "coin10", 10000 }, { "coin30", 30000 } };

    class Song { public int musicid; public string title, artist; public int price, fee; public short lvl; }
    class Album { public int albumid; public string title, artist, msg; public int newprice; public int[] musics; }
    class Catalog { public int startCoins; public string[] notices; public Song[] songs; public Album[] albums; }
    class User { public long userid; public int coin; public HashSet<int> owned = new HashSet<int>(); public Dictionary<string, int[]> best = new Dictionary<string, int[]>(); }
    class Fail : Exception { public int code; public Fail(int c) { code = c; } }

    public static HttpListener Start(int port, string dataDir)
    {
        var s = new Server { dir = dataDir, cat = JsonConvert.DeserializeObject<Catalog>(File.ReadAllText(Path.Combine(dataDir, "catalog.json"))) };
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("server listening on http://127.0.0.1:" + port + "/");
        new Thread(() => {
            while (true) {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                s.Handle(ctx);
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    class Server
    {
        public string dir;
        public Catalog cat;
        Dictionary<string, User> users = new Dictionary<string, User>();
        NameValueCollection f;

        public void Handle(HttpListenerContext ctx)
        {
            string name = ctx.Request.Url.Segments.Last().Trim('/');
            Console.WriteLine("request " + name);
            var res = ctx.Response;
            byte[] body = new byte[0];
            try {
                f = ReadForm(ctx.Request);
                object r = Route(name);
                if (r is string path) {
                    body = File.ReadAllBytes(path);
                    res.ContentType = path.EndsWith(".png") ? "image/png" : path.EndsWith(".mp3") ? "audio/mpeg" : "text/plain";
                } else {
                    body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(r));
                    res.ContentType = "application/json";
                }
            } catch (Fail e) {
                res.StatusCode = e.code;
            } catch (Exception e) {
                Console.WriteLine(e.Message);
                res.StatusCode = 500;
            }
            try {
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
                res.Close();
            } catch { }
        }

        static NameValueCollection ReadForm(HttpListenerRequest req)
        {
            var f = HttpUtility.ParseQueryString(req.Url.Query);
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            string ct = req.ContentType ?? "";
            int b = ct.IndexOf("boundary=");
            if (ct.StartsWith("multipart/form-data") && b >= 0) {
                foreach (string part in body.Split("--" + ct.Substring(b + 9).Trim('"'))) {
                    int h = part.IndexOf("\r\n\r\n"), n = part.IndexOf("name=\"") + 6;
                    if (h > 0 && n > 5 && n < h)
                        f[part.Substring(n, part.IndexOf('"', n) - n)] = part.Substring(h + 4).TrimEnd('\r', '\n');
                }
            } else {
                f.Add(HttpUtility.ParseQueryString(body));
            }
            return f;
        }

        string S(string k) => f[k] ?? throw new Fail(400);
        int I(string k) => int.TryParse(S(k), out int v) ? v : throw new Fail(400);
        Song M() => cat.songs.FirstOrDefault(m => m.musicid == I("musicid")) ?? throw new Fail(404);
        Album A() => cat.albums.FirstOrDefault(a => a.albumid == I("albumid")) ?? throw new Fail(404);

        User U()
        {
            string k = S("ukey");
            if (!users.TryGetValue(k, out User u))
                users[k] = u = new User { userid = 1000 + users.Count, coin = cat.startCoins };
            return u;
        }

        string Data(string path)
        {
            if (path.Contains("..") || path.Contains('\\')) throw new Fail(400);
            path = Path.Combine(dir, path);
            return File.Exists(path) ? path : throw new Fail(404);
        }

        object Buy(User u, int price, IEnumerable<int> ids)
        {
            bool ok = ids.All(u.owned.Contains) || u.coin >= price;
            if (ok && !ids.All(u.owned.Contains)) {
                u.coin -= price;
                u.owned.UnionWith(ids);
            }
            return new { result = ok, coin = u.coin };
        }

        // Credits the product's coins, only when paid: iOS receipt, Google Play signed data, SKT key, T-store coin.
        object Purchase(string name, User u)
        {
            int add = 0;
            string[] notifyIds = null;
            if (!Paid) return new { result = false, msg = "Payment was not made." };
            switch (name) {
            case "addpurchase":
                products.TryGetValue(((string)JObject.Parse(S("receipt"))["productid"] ?? "").Split('.').Last(), out add);
                break;
            case "addpurchase_pl":
                var orders = JObject.Parse(S("signedData"))["orders"];
                add = orders.Sum(o => products.GetValueOrDefault((string)o["productId"] ?? ""));
                notifyIds = orders.Select(o => (string)o["notificationId"]).ToArray();
                break;
            case "addpurchase_skt":
                string src = "SALT_PART_1" + u.userid + "SALT_PART_2OA00000001SALT_PART_3RTapSK.coin" + I("coin") + "SALT_PART_4" + S("timestamp") + "SALT_PART_5";
                if (products.ContainsValue(I("coin")) && S("pkey") == Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(src)))) add = I("coin");
                break;
            default:
                if (products.ContainsValue(I("coin")) && S("mdn").Length > 0) add = I("coin");
                break;
            }
            if (add == 0) return new { result = false, msg = "The purchase was refused." };
            u.coin += add;
            return new { result = true, coin = u.coin, transId = "t" + u.coin, msg = add + " coins added.", notifyIds };
        }

        object Route(string name)
        {
            User u;
            Song m;
            switch (name) {
            case "login":
                u = U();
                return new { result = true, coin = u.coin, notice = cat.notices, userid = u.userid };
            case "getnotice":
                return cat.notices.Contains(S("file")) ? Data("notice/" + S("file")) : throw new Fail(404);
            case "listmusic":
                int lane = I("lane"), mode = I("mode");
                string chart = lane == 1 ? "RREZ.txt" : lane + "B" + (mode == 1 ? "EZ" : mode == 3 ? "HD" : "NM") + ".txt";
                u = U();
                return new { musics = cat.songs.Where(s => File.Exists(Path.Combine(dir, "music", s.musicid.ToString(), chart))).Select(s => {
                    u.best.TryGetValue(s.musicid + "/" + lane + "/" + mode, out int[] b);
                    return new { s.musicid, s.title, s.artist, s.price, s.fee, s.lvl, cnt = u.owned.Contains(s.musicid) ? 9999 : 0, score = b?[0] ?? 0, rank = b?[1] ?? 0 };
                }) };
            case "getdata":
                m = M();
                return Data("music/" + m.musicid + (S("file") == "image" ? "/jacket.png" : S("file") == "listen" ? "/listen.mp3" : "/-"));
            case "listalbum":
                return new { albums = cat.albums.Select(a => new { a.albumid, a.title, a.artist, price = cat.songs.Where(s => a.musics.Contains(s.musicid)).Sum(s => s.price), a.newprice, a.msg }) };
            case "getalbumdata":
                return Data("album/" + A().albumid + ".png");
            case "listalbummusic":
                Album al = A();
                u = U();
                return new { al.albumid, musics = cat.songs.Where(s => al.musics.Contains(s.musicid)).Select(s => new { s.musicid, s.title, s.artist, s.price, newprice = s.price, cnt = u.owned.Contains(s.musicid) ? 9999 : 0 }) };
            case "buymusic":
                m = M();
                return Buy(U(), m.price, new[] { m.musicid });
            case "buyalbum":
                al = A();
                return Buy(U(), al.newprice, al.musics);
            case "canplay":
                m = M();
                u = U();
                return new { result = u.owned.Contains(m.musicid) || u.coin >= m.fee };
            case "startplay":
                m = M();
                u = U();
                bool ok = u.owned.Contains(m.musicid) || u.coin >= m.fee;
                if (ok && !u.owned.Contains(m.musicid)) u.coin -= m.fee;
                return new { result = ok, coin = u.coin };
            case "getmusic":
            case "getpreplay":
                m = M();
                return S("file").Contains('/') ? throw new Fail(400) : Data("music/" + m.musicid + "/" + S("file"));
            case "endplay":
                m = M();
                u = U();
                string key = m.musicid + "/" + I("lane") + "/" + I("mode");
                if (!u.best.TryGetValue(key, out int[] best) || I("score") > best[0])
                    u.best[key] = new[] { I("score"), I("rank") };
                return new { result = true };
            case "addpurchase":
            case "addpurchase_ts":
            case "addpurchase_pl":
            case "addpurchase_skt":
                return Purchase(name, U());
            }
            throw new Fail(404);
        }
    }
}
