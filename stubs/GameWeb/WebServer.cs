// Stands in for the game's web servers, on 127.0.0.1 only: the matchmaker that ServerJoiner asks
// (/matchmakers: its hosts, one a line; /server: the game server's ServerData), the debug
// menu's server list (/servers: an array of them, each as the game server's get-status tells it, behind Basic auth when a user:password is set)
// and the store's (/iaps: the IapDataArray of the products; /bundles/PLATFORM/PRODUCT: the
// product's asset bundle, whose bytes name the bundle for the AssetBundle stand-in).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace GameWeb
{
    public sealed class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentDictionary<string, Func<string>> Pages = new ConcurrentDictionary<string, Func<string>>();
        public string Auth;
        // The store's products; each bundle, named after its product, holds its definition (example/Store.cs builds them).
        private static readonly string[] Products = { "skin_one", "skin_two", "tag_mvp", "tag_vip", "emote_emoji", "emote_emoticons" };

        public static WebServer Start(int port, string gameAddress, int gamePort, string auth = null)
        {
            var web = new WebServer { Auth = auth };
            var server = "{\"ip\":\"" + gameAddress + "\",\"gamePort\":" + gamePort + ",\"playerCount\":0,\"maxPlayerCount\":0,\"name\":\"local\",\"port\":" + gamePort + ",\"version\":\"\"}";
            web.Pages["/matchmakers"] = () => "127.0.0.1";
            // The game server's own figures, from its management API (get-status, on the game port plus 10); the address and port alone when it does not answer.
            var status = "http://" + gameAddress + ":" + (gamePort + 10) + "/get-status";
            Func<string> current = () => Status(status) ?? server;
            web.Pages["/server"] = current;
            web.Pages["/servers"] = () => "[" + current() + "]";
            web.Pages["/iaps"] = () => "{\"iaps\":[" + string.Join(",", Products.Select(p => "{\"productId\":\"" + p + "\",\"crc\":0,\"version\":1}")) + "]}";
            foreach (var platform in new[] { "StandaloneWindows64", "Android", "iOS", "WebGL" })
                foreach (var product in Products) web.Pages["/bundles/" + platform + "/" + product] = () => product;
            web.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            web.listener.Start();
            new Thread(web.Serve) { IsBackground = true }.Start();
            return web;
        }

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };

        private static string Status(string url)
        {
            try { return Http.GetStringAsync(url).Result; }
            catch (Exception) { return null; }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                var path = context.Request.Url.AbsolutePath;
                var status = Pages.TryGetValue(path, out var page) ? 200 : 404;
                if (status == 200 && path == "/servers" && Auth != null && context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Auth))) status = 401;
                var body = Encoding.UTF8.GetBytes(status == 200 ? page() : status == 401 ? "Unauthorized" : "Not found");
                context.Response.StatusCode = status;
                try { context.Response.OutputStream.Write(body, 0, body.Length); context.Response.Close(); }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
