// Stand-in for the chat service (HTTP API + TCP message server) that DaltaVo talks to; not part of the app.
// Start/Stop, the TCP listener on 127.0.0.1:10001, stdin pseudo-connections, and the HTTPS API on 127.0.0.1:5080.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChatService;

/// <summary>A party's connection: a TCP client, or (Tcp null) a person on stdin whose pushes are printed.</summary>
internal sealed class Conn
{
    public string User;
    public TcpClient Tcp;

    public void Send(JObject o)
    {
        string json = o.ToString(Formatting.None);
        if (Tcp == null)
        {
            Console.WriteLine("-> " + User + ": " + json);
            return;
        }
        try
        {
            Tcp.GetStream().Write(Encoding.UTF8.GetBytes(json));
        }
        catch (Exception)
        {
            Close();
        }
    }

    public void Close()
    {
        try
        {
            Tcp?.Client.Shutdown(SocketShutdown.Both);
        }
        catch (Exception)
        {
        }
        Tcp?.Close();
    }
}

public sealed partial class ChatServer
{
    public const int HttpPort = 5080, TcpPort = 10001;
    public const string SeedFile = "chatservice.seed.json";
    /// <summary>Where the service writes the certificate it made for api.chatservice.example; the phone stand-in trusts it.</summary>
    public static readonly string CertificateFile = Path.Combine(Path.GetTempPath(), "chatservice.cer");

    readonly object gate = new object();
    readonly Store store;
    readonly Dictionary<string, int> tokens = new Dictionary<string, int>();
    readonly Dictionary<string, Conn> online = new Dictionary<string, Conn>();
    readonly Dictionary<string, Conn> consoles = new Dictionary<string, Conn>();
    readonly List<Conn> conns = new List<Conn>();
    TcpListener listener;
    WebApplication app;

    ChatServer(Store store)
    {
        this.store = store;
    }

    /// <summary>Loads the seed beside the assembly and binds both ports; throws when one is taken.</summary>
    public static ChatServer Start()
    {
        string dir = Path.GetDirectoryName(typeof(ChatServer).Assembly.Location);
        if (string.IsNullOrEmpty(dir)) dir = AppContext.BaseDirectory;
        var server = new ChatServer(Store.Load(Path.Combine(dir, SeedFile)));
        server.listener = new TcpListener(IPAddress.Loopback, TcpPort);
        server.listener.Start();
        try
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = new string[0], ContentRootPath = dir });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            X509Certificate2 certificate = Certificate();
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, HttpPort, l => l.UseHttps(certificate)));
            server.app = builder.Build();
            server.app.Run(server.HttpAsync);
            server.app.StartAsync().GetAwaiter().GetResult();
        }
        catch (Exception)
        {
            server.listener.Stop();
            throw;
        }
        _ = server.AcceptAsync();
        return server;
    }

    /// <summary>A new self-signed certificate for the service's host name, its public part written to CertificateFile.</summary>
    static X509Certificate2 Certificate()
    {
        var request = new CertificateRequest("CN=api.chatservice.example", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("api.chatservice.example");
        request.CertificateExtensions.Add(names.Build());
        X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        File.WriteAllBytes(CertificateFile, certificate.Export(X509ContentType.Cert));
        return certificate;
    }

    /// <summary>Closes both listeners and every TCP connection (clients see the peer close).</summary>
    public void Stop()
    {
        listener.Stop();
        lock (gate)
        {
            conns.ForEach(c => c.Close());
            conns.Clear();
            online.Clear();
        }
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>Blocks until the host is told to stop (Ctrl+C, SIGTERM), then stops.</summary>
    internal void WaitForShutdown()
    {
        app.Lifetime.ApplicationStopping.WaitHandle.WaitOne();
        Stop();
    }

    /// <summary>A line typed on stdin: a request from the pseudo-connection of its user_guid.</summary>
    public void Handle(string line)
    {
        if (string.IsNullOrWhiteSpace(line)) return;
        JObject req;
        try
        {
            req = JObject.Parse(line);
        }
        catch (JsonException)
        {
            Console.WriteLine("JSON无效: " + line);
            return;
        }
        string user = Str(req["user_guid"]);
        if (user == string.Empty)
        {
            Console.WriteLine("缺少 user_guid: " + line);
            return;
        }
        lock (gate)
        {
            if (!consoles.TryGetValue(user, out Conn c)) consoles[user] = c = new Conn { User = user };
            Process(req, c);
        }
    }

    async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient tcp;
            try
            {
                tcp = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = ServeAsync(tcp);
        }
    }

    /// <summary>Reads JSON objects sent back to back (no separator) and handles each.</summary>
    async Task ServeAsync(TcpClient tcp)
    {
        var c = new Conn { Tcp = tcp };
        lock (gate) conns.Add(c);
        var pending = new List<byte>();
        var buf = new byte[8192];
        try
        {
            int n;
            while ((n = await tcp.GetStream().ReadAsync(buf, 0, buf.Length)) > 0)
            {
                pending.AddRange(new ArraySegment<byte>(buf, 0, n));
                int start, end;
                while ((end = ObjectEnd(pending, out start)) >= 0)
                {
                    string text = Encoding.UTF8.GetString(pending.GetRange(start, end - start + 1).ToArray());
                    pending.RemoveRange(0, end + 1);
                    Request(text, c);
                }
                if (start < 0) pending.Clear();
            }
        }
        catch (Exception)
        {
        }
        lock (gate)
        {
            conns.Remove(c);
            if (c.User != null && online.GetValueOrDefault(c.User) == c) online.Remove(c.User);
        }
        c.Close();
    }

    /// <summary>Index of the '}' closing the first whole object, braces inside strings ignored; -1 if none yet. start: its '{' or -1.</summary>
    static int ObjectEnd(List<byte> b, out int start)
    {
        start = b.IndexOf((byte)'{');
        int depth = 1;
        bool str = false, esc = false;
        for (int i = start + 1; start >= 0 && i < b.Count; i++)
        {
            byte ch = b[i];
            if (str)
            {
                str = esc || ch != '"';
                esc = !esc && ch == '\\';
            }
            else if (ch == '"') str = true;
            else if (ch == '{') depth++;
            else if (ch == '}' && --depth == 0) return i;
        }
        return -1;
    }

    void Request(string text, Conn c)
    {
        JObject req;
        try
        {
            req = JObject.Parse(text);
        }
        catch (JsonException)
        {
            c.Send(Fail("error", "JSON无效"));
            return;
        }
        lock (gate) Process(req, c);
    }

    async Task HttpAsync(HttpContext ctx)
    {
        IQueryCollection q = ctx.Request.Query;
        JObject answer;
        lock (gate) answer = Api(ctx.Request.Path.Value.Trim('/').ToLowerInvariant(), k => q[k].ToString());
        if (answer == null)
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.WriteAsync(answer.ToString(Formatting.None));
    }

    static readonly string[] TokenPaths = { "getopenid", "getuserinfomation", "operateuserinfomation", "getfriend", "getgroup", "gettemp", "addchildaccount" };

    /// <summary>The HTTP API (routes on the path only); null = 404.</summary>
    JObject Api(string path, Func<string, string> q)
    {
        if (path == "gettokenlogin")
        {
            User u = store.Users.Find(x => x.UserNo == q("u") && x.Password == q("p"));
            if (u == null) return No("账号或密码错误");
            string token = System.Guid.NewGuid().ToString("N");
            tokens[token] = u.Uid;
            return new JObject { ["state"] = true, ["token"] = token };
        }
        if (path == "sendcode")
        {
            string userno = q("userno").Trim();
            if (userno == string.Empty) return No("账号不能为空");
            string code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            Console.WriteLine("验证码 " + userno + ": " + code);
            return new JObject { ["state"] = true, ["code"] = Md5(userno + code) };
        }
        if (!TokenPaths.Contains(path)) return null;
        if (!tokens.TryGetValue(q("token"), out int uid)) return No("token无效");
        User me = store.User(uid.ToString());
        string id = me.Uid.ToString(), guid;
        var data = new JArray();
        switch (path)
        {
            case "getopenid":
                return new JObject { ["state"] = true, ["uid"] = me.Uid, ["cid"] = me.Cid };
            case "getuserinfomation":
                return Store.Info(me);
            case "operateuserinfomation":
                return SaveProfile(me, q("datajson"));
            case "getfriend":
                guid = q("friend_guid");
                store.Friends.Where(f => f.Has(id) && (guid == "" || f.Guid == guid)).ToList().ForEach(f => data.Add(store.FriendJson(f, id)));
                return Data(guid, data, "好友不存在");
            case "getgroup":
                guid = q("group_guid");
                store.Groups.Where(g => g.Of(id) != null && (guid == "" || g.Guid == guid)).ToList().ForEach(g => data.Add(store.GroupJson(g)));
                return Data(guid, data, "群组不存在");
            case "gettemp":
                guid = q("temp_guid");
                store.Temps.Where(t => t.Has(id) && (guid == "" || t.Guid == guid)).ToList().ForEach(t => data.Add(Store.TempJson(t)));
                return Data(guid, data, "访客不存在");
            default:
                return AddChildAccount(me, q("userno").Trim());
        }
    }

    /// <summary>{state,data}: an array of all for an empty guid, else the one object.</summary>
    static JObject Data(string guid, JArray data, string msg)
    {
        if (guid == string.Empty) return new JObject { ["state"] = true, ["data"] = data };
        return data.Count == 0 ? No(msg) : new JObject { ["state"] = true, ["data"] = data[0] };
    }

    /// <summary>Saves the profile fields given and pushes updateuserinfomation to the user's friends and the user.</summary>
    JObject SaveProfile(User me, string datajson)
    {
        JObject d;
        try
        {
            d = JObject.Parse(datajson);
        }
        catch (JsonException)
        {
            return No("资料格式错误");
        }
        me.Name = Str(d["name"] ?? me.Name);
        me.CnName = Str(d["cnname"] ?? me.CnName);
        me.NickName = Str(d["nickname"] ?? me.NickName);
        me.Signature = Str(d["signature"] ?? me.Signature);
        me.Tel = Str(d["tel"] ?? me.Tel);
        me.Email = Str(d["email"] ?? me.Email);
        me.PhotoSrc = Str(d["photosrc"] ?? me.PhotoSrc);
        if (int.TryParse(Str(d["sex"]), out int sex)) me.Sex = sex;
        string id = me.Uid.ToString();
        foreach (Friendship f in store.Friends.Where(f => f.Has(id)))
        {
            Deliver(f.Other(id), Push("updateuserinfomation", id, f.Guid));
        }
        // The user's own push names no friendship, so the app's getfriend for it answers false.
        Deliver(id, Push("updateuserinfomation", id, id));
        return new JObject { ["state"] = true };
    }

    /// <summary>A new account (password 123456) of the same company and its friendship with the user.</summary>
    JObject AddChildAccount(User me, string userno)
    {
        if (userno == string.Empty) return No("账号不能为空");
        if (store.Users.Any(u => u.UserNo == userno)) return No("账号已存在");
        var child = new User { Uid = store.Users.Max(u => u.Uid) + 1, Cid = me.Cid, UserNo = userno, Password = "123456" };
        store.Users.Add(child);
        store.Friends.Add(new Friendship { Guid = System.Guid.NewGuid().ToString(), Adder = me.Uid, Confirmer = child.Uid, CreateTime = DateTime.Now, ConversationLastTime = DateTime.Now });
        Console.WriteLine("新账号 " + userno + " (uid " + child.Uid + ") 密码 123456");
        return new JObject { ["state"] = true, ["target_guid"] = child.Uid };
    }

    static JObject No(string msg) => new JObject { ["state"] = false, ["msg"] = msg };

    static JObject Push(string operate, string user, string relation) => new JObject
    {
        ["state"] = true,
        ["operate"] = operate,
        ["user_guid"] = Id(user),
        ["data"] = new JObject { ["relation_guid"] = relation }
    };

    static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    static string Str(JToken t) => t == null || t.Type == JTokenType.Null ? string.Empty : t.ToString();

    /// <summary>A user id goes out as a number, a visitor's guid as a string.</summary>
    static JToken Id(string party) => int.TryParse(party, out int i) ? new JValue(i) : new JValue(party);
}
