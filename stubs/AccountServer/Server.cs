// Stand-in for the game's web server (not the real one): keeps accounts and the news in memory and
// answers each page that the scripts call, in the form they parse, from what was registered and bought.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace AccountServer
{
    public class Account
    {
        /// <summary>What a new account holds: enough for one menu item.</summary>
        public const int StartingCoins = 550;
        public string Login, Hash, Imei, Ip;
        public int Version;
        public int Wins, Games, Rate, Gold = StartingCoins;
        public string Nick = "", Ticket;
        /// <summary>Codes of the menu items bought, in the order bought.</summary>
        public readonly List<string> Items = new List<string>();
        public bool SawNews;
    }

    /// <summary>The news the menu shows: text in two languages, an image, and an offer (action 1: buy coins).</summary>
    public class News
    {
        public string English = "A new season has started.", Russian = "Начался новый сезон.";
        public string Action = "1", ActionParameter = "550", ActionEnglish = "Buy 550 coins", ActionRussian = "Купить 550 монет";
        /// <summary>A blank 64x32 PNG: the news image is art, which this stand-in lacks.</summary>
        public byte[] Image = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAEAAAAAgCAIAAAAt/+nTAAAAM0lEQVR42u3PMQ0AAAwDoPo33WrYuQQckD4XAQEBAQEBAQEBAQEBAQEBAQEBAQEBAYGrAX6h6VrZbbgHAAAAAElFTkSuQmCC");
    }

    public class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Func<NameValueCollection, HttpListenerRequest, string>> _pages;
        public readonly News News = new News();
        public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The benchmark's readings by login (NULL when nobody logged in on the device): one frame rate a quality level, "50;50;50;50;50".</summary>
        public readonly Dictionary<string, string> FpsReadings = new Dictionary<string, string>();
        public int Port { get; private set; }

        public Server()
        {
            _pages = new Dictionary<string, Func<NameValueCollection, HttpListenerRequest, string>>
            {
                ["/"] = (q, r) => "<html><head><title>Current IP Check</title></head><body>Current IP Address: " + r.RemoteEndPoint.Address + "</body></html>",
                ["/check_imei.php"] = (q, r) => Accounts.ContainsKey(q["login"] ?? "") ? "loginexists" : ByImei(q["imei"]) != null ? "imeiexists" : "no_entry",
                ["/register.php"] = (q, r) => Register(q),
                ["/login.php"] = (q, r) => Find(q) is Account a && a.Hash == q["hash"] ? "success: " + a.Version : "failed",
                ["/updateVer.php"] = (q, r) => Find(q) is Account a && Version(q["ver"], out a.Version) ? "success" : "failed",
                ["/updatePass.php"] = (q, r) => UpdatePass(q),
                ["/getPlayerInfo.php"] = (q, r) => Find(q) is Account a ? string.Join(":", a.Wins, a.Games, a.Nick, a.Gold, string.Join("/", a.Items), a.Rate) : "None",
                ["/setNickname.php"] = (q, r) => Find(q) is Account a && !string.IsNullOrEmpty(q["nickname"]) ? Set(() => a.Nick = q["nickname"]) : "failed",
                ["/purchaseItem.php"] = (q, r) => PurchaseItem(q),
                ["/setCoins.php"] = (q, r) => Find(q) is Account a && int.TryParse(q["coinsCount"], out var coins) ? (a.Gold += coins).ToString() : "",
                ["/purchaseTicket.php"] = (q, r) => Find(q) is Account a ? Set(() => a.Ticket = q["ticketInfo"]) : "failed",
                ["/setWins.php"] = (q, r) => Find(q) is Account a ? Set(() => { a.Games++; if (q["win"] == "1") a.Wins++; }) : "failed",
                ["/set_fps.php"] = (q, r) => !string.IsNullOrEmpty(q["fps"]) ? Set(() => FpsReadings[q["login"] ?? "NULL"] = q["fps"]) : "failed",
                ["/hasSawUpdate.php"] = (q, r) => Find(q) is Account a && !a.SawNews ? Set(() => a.SawNews = true, "Update") : "NoUpdate",
                ["/thed2s/news/english.php"] = (q, r) => News.English,
                ["/thed2s/news/russian.php"] = (q, r) => News.Russian,
                ["/thed2s/news/lastUpdateActionInfo.php"] = (q, r) => "A-" + News.Action + ":AO-" + News.ActionParameter + ":DE-" + News.ActionEnglish + ":DR-" + News.ActionRussian,
            };
        }

        /// <summary>Listens on 127.0.0.1 at this port (0: a free one).</summary>
        public Server Start(int port = 0)
        {
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // A client that hung up before its answer (a test's game ended) leaves a closed socket: drop it.
                try { Answer(context); }
                catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException || e is System.IO.IOException) { }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            byte[] body;
            lock (Accounts)
            {
                Func<NameValueCollection, HttpListenerRequest, string> page;
                if (path == "/thed2s/news/mainPageUpd.png") body = News.Image;
                else if (_pages.TryGetValue(path, out page)) body = Encoding.UTF8.GetBytes(page(query, context.Request));
                else { context.Response.StatusCode = 404; body = Encoding.UTF8.GetBytes("not found"); }
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        Account Find(NameValueCollection q)
        {
            Account a;
            return Accounts.TryGetValue(q["login"] ?? "", out a) ? a : null;
        }

        Account ByImei(string imei)
        {
            foreach (var a in Accounts.Values) if (a.Imei == imei) return a;
            return null;
        }

        /// <summary>"Ax16" → 16.</summary>
        static bool Version(string ver, out int version)
        {
            version = 0;
            return ver != null && ver.StartsWith("Ax") && int.TryParse(ver.Substring(2), out version);
        }

        string Register(NameValueCollection q)
        {
            var login = q["login"];
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(q["hash"])) return "failed";
            if (Accounts.ContainsKey(login)) return "loginexists";
            if (ByImei(q["imei"]) != null) return "imeiexists";
            int version;
            Version(q["ver"], out version);
            Accounts[login] = new Account { Login = login, Hash = q["hash"], Imei = q["imei"], Ip = q["ip"], Version = version };
            return "success";
        }

        string UpdatePass(NameValueCollection q)
        {
            var a = Find(q);
            if (a == null) return "loginnotexists";
            if (a.Imei != q["imei"]) return "imeinotexists";
            a.Hash = q["hash"];
            return "success";
        }

        static string Set(Action change, string answer = "success")
        {
            change();
            return answer;
        }

        /// <summary>Takes the price asked from the account's coins and adds the item.</summary>
        string PurchaseItem(NameValueCollection q)
        {
            var a = Find(q);
            int price;
            if (a == null || string.IsNullOrEmpty(q["itemID"]) || !int.TryParse(q["price"], out price)) return "failed";
            if (a.Gold < price) return "NO_COINS";
            a.Gold -= price;
            a.Items.Add(q["itemID"]);
            return "SUCCESS";
        }

        public void Dispose() { _listener.Close(); }
    }
}
