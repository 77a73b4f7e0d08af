// Stand-in for the game's web server (not the real one): keeps accounts in memory and answers each
// page that the scripts call, in the form they parse, from what was registered.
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
        public string Login, Hash, Imei, Ip;
        public int Version;
    }

    public class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Func<NameValueCollection, HttpListenerRequest, string>> _pages;
        public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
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
                Answer(context);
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
                if (_pages.TryGetValue(path, out page)) body = Encoding.UTF8.GetBytes(page(query, context.Request));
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

        public void Dispose() { _listener.Close(); }
    }
}
