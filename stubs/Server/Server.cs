// Stand-in for the game's server (www.game-server.example: doyoulove.php) and the CPAds ad server
// (ads.example: advertising.php and its banner image). Listens on port 80 and logs each request.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

public static class Server
{
    const string Banner = "http://ads.example/labs/cp_game/ads/banner.png";
    const string BannerLink = "http://ads.example/labs/cp_game/ads/banner.html";

    static readonly Dictionary<string, int> loginCounts = new Dictionary<string, int>();
    static readonly List<string> records = new List<string>();

    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://+:" + (args.Length > 0 ? args[0] : "80") + "/");
        listener.Start();
        Console.WriteLine("server stand-in listening");
        while (true)
        {
            var ctx = listener.GetContext();
            byte[] body;
            string type = "text/plain";
            var q = ctx.Request.QueryString;
            string path = ctx.Request.Url.AbsolutePath;
            if (path == "/labs/cp_game/doyoulove.php") body = Encoding.UTF8.GetBytes(GameServer(q));
            else if (path == "/labs/cp_game/advertising.php" && q["type"] == "get_cfg")
                body = Encoding.UTF8.GetBytes("1&1&" + Banner + "&" + BannerLink);
            else if (path == new Uri(Banner).AbsolutePath) { body = BlankPng(); type = "image/png"; }
            else { ctx.Response.StatusCode = 404; body = Encoding.UTF8.GetBytes("not found"); }
            Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url + " -> " + ctx.Response.StatusCode + " "
                + (type == "text/plain" ? Encoding.UTF8.GetString(body) : body.Length + " bytes"));
            ctx.Response.ContentType = type;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }

    static string GameServer(System.Collections.Specialized.NameValueCollection q)
    {
        switch (q["type"])
        {
            case "set_sys_info":
                // keeps the highest count seen per device
                int count, stored;
                int.TryParse(q["count"], out count);
                loginCounts.TryGetValue(q["devices"] ?? string.Empty, out stored);
                if (count <= stored) return "failCount:" + stored;
                loginCounts[q["devices"] ?? string.Empty] = count;
                return "success";
            case "add_record":
            case "add_ad_record":
                records.Add(q.ToString());
                return "success";
        }
        return "unknown type";
    }

    static byte[] BlankPng()
    {
        return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAD0lEQVR4nGP4jwQYiOMAANuQL9FuRbCyAAAAAElFTkSuQmCC");
    }
}
