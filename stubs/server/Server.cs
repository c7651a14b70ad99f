// Stand-in for the app's server (verify, register, login, activity, wallet; state in memory)
// and a replacement of the market-data API (data/price, data/histoday) serving market.json.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

public class Server
{
    class User
    {
        public bool result = true;
        public string promo_code = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
        public int refs_сount;
        public float modifier = 1;
        public float balanse;
        public string wallet = string.Empty;
    }

    static readonly Dictionary<string, User> users = new Dictionary<string, User>();
    static readonly JsonNode market = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "market.json")));
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
        Console.WriteLine("listening");
        Thread.Sleep(Timeout.Infinite);
    }

    // Starts the listener on the address; requests are answered one at a time on a thread of its own
    public static void Start(string address)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), HttpUtility.ParseQueryString(body), context.Request.QueryString);
                context.Response.StatusCode = answer == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "not found");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    static string Answer(string path, NameValueCollection form, NameValueCollection query)
    {
        User user = form["x"] != null && users.ContainsKey(form["x"]) ? users[form["x"]] : null;
        switch (path)
        {
            case "verify":
                return Result(user != null);
            case "register":
                return Result(user == null && Register(form["x"], form["pc"]));
            case "login":
                return user == null ? Result(false) : JsonSerializer.Serialize(user, options);
            case "activity":
                if (user == null)
                    return Result(false);
                user.balanse += 0.0001f * user.modifier;
                return JsonSerializer.Serialize(user, options);
            case "wallet":
                if (user != null)
                    user.wallet = form["w"];
                return Result(user != null);
            case "data/price":
                JsonObject rates = new JsonObject();
                foreach (string symbol in query["tsyms"].Split(','))
                {
                    JsonNode rate = market[query["fsym"]]?["rates"]?[symbol];
                    if (rate == null)
                        return null;
                    rates[symbol] = rate.GetValue<float>();
                }
                return rates.ToJsonString();
            case "data/histoday":
                JsonArray closes = market[query["fsym"]]?["closes"]?.AsArray();
                if (closes == null)
                    return null;
                long today = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400 * 86400;
                JsonArray days = new JsonArray();
                for (int i = 0; i < closes.Count; i++)
                    days.Add(new JsonObject { ["time"] = today - (closes.Count - 1 - i) * 86400, ["close"] = closes[i].GetValue<float>() });
                return new JsonObject { ["Data"] = days }.ToJsonString();
        }
        return null;
    }

    // A new device; with an invitation code, its owner gets one more user invited and 0.1 more modifier
    static bool Register(string device, string code)
    {
        User inviter = users.Values.FirstOrDefault(u => u.promo_code == code);
        if (code != null && inviter == null)
            return false;
        if (inviter != null)
        {
            inviter.refs_сount++;
            inviter.modifier += 0.1f;
        }
        users[device] = new User();
        return true;
    }

    static string Result(bool result)
    {
        return "{\"result\":" + (result ? "true" : "false") + "}";
    }
}
