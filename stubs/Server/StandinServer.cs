// Stand-in for the game's servers: the account API, the game API, the prefs sync websocket (/bppsync) and the
// fixed hosts (/version.php, /api/apis.txt, /api/corruptionReport.php), all on one port of 127.0.0.1.
// Every reply is derived from what the client code (src/ApiClient, DataSync, AutoUpdate, Danger) sends and parses.
using System.Globalization;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

public sealed class StandinServer
{
    public StandinStore Store { get; } = new();
    public int Port { get; } // the port bound (Start(0, ...) picks a free one)
    public string LatestVersion { get; }
    string Http => $"http://127.0.0.1:{Port}";

    readonly WebApplication _app;
    readonly JsonNode[] _daily, _premium;
    readonly List<Conn> _conns = new();
    int _stopped;
    const string AuthFailed = "Authentification failed";

    public static StandinServer Start(int port, string latestVersion) => new(port, latestVersion);

    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out var port)) { Console.Error.WriteLine("usage: Server <port> <latestVersion>"); return 2; }
        var server = Start(port, args[1]);
        Console.WriteLine($"Game servers' stand-in on http://127.0.0.1:{server.Port} (Ctrl+C to stop)");
        var done = new ManualResetEventSlim();
        using var i = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); });
        using var t = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
        done.Wait();
        server.Stop();
        return 0;
    }

    public void Stop()
    {
        if (Interlocked.Exchange(ref _stopped, 1) == 1) return;
        Conn[] open;
        lock (_conns) open = _conns.ToArray();
        foreach (var c in open) // a clean close frame, so clients see OnClose rather than a reset
            try { c.Ws.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "Server stopping", new CancellationTokenSource(500).Token).Wait(1000); } catch (Exception) { }
        for (int i = 0; i < 50; i++) // give clients up to a second to answer the close
        {
            lock (_conns) if (_conns.Count == 0) break;
            Thread.Sleep(20);
        }
        _app.StopAsync().GetAwaiter().GetResult();
        _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    StandinServer(int port, string latestVersion)
    {
        LatestVersion = latestVersion;
        var levels = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "levels.json")));
        _daily = levels["daily"].AsArray().ToArray();
        _premium = levels["premium"].AsArray().ToArray();

        var b = WebApplication.CreateSlimBuilder();
        b.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        b.Services.AddSingleton<IHostLifetime, NoLifetime>();
        b.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
        _app = b.Build();
        _app.Use(async (c, next) =>
        {
            try { await next(c); }
            catch (Exception e) when (e is not OperationCanceledException && !c.Response.HasStarted)
            {
                Console.Error.WriteLine($"stand-in server: {c.Request.Path}: {e.Message}");
                c.Response.StatusCode = 200; // the clients map this text, read with a success status, to "request failed"
                await c.Response.WriteAsync("Request failed");
            }
        });
        _app.UseWebSockets();
        MapRoutes(_app);
        _app.StartAsync().GetAwaiter().GetResult();
        Port = new Uri(_app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First()).Port;
    }

    sealed class NoLifetime : IHostLifetime // in-process use: no console/signal hooks
    {
        public Task WaitForStartAsync(CancellationToken c) => Task.CompletedTask;
        public Task StopAsync(CancellationToken c) => Task.CompletedTask;
    }

    static IResult Text(string s, int status = 200) => Results.Text(s, "text/plain; charset=utf-8", Encoding.UTF8, status);
    static IResult Json(object o) => Results.Text(JsonSerializer.Serialize(o), "application/json; charset=utf-8", Encoding.UTF8);
    static async Task<JsonElement> Body(HttpContext c) => JsonDocument.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()).RootElement;
    static string Str(JsonElement j, string name) => j.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    static DateOnly Day(string date) => DateOnly.ParseExact(date, "MM-dd-yyyy", CultureInfo.InvariantCulture);
    static string Inv(int n) => n.ToString(CultureInfo.InvariantCulture);

    /// <summary>The account whose token is in the Token header, when it is the one the route names (or any when id is null).</summary>
    StandinStore.Account Caller(HttpContext c, int? id = null)
    {
        var owner = Store.UserOfToken(c.Request.Headers["Token"].ToString());
        return owner == null || (id != null && owner != id) ? null : Store.FindUser(owner.Value);
    }

    void MapRoutes(WebApplication app)
    {
        // ---- account API ----
        app.MapPost("/api/1.1/register", async (HttpContext c) =>
        {
            var j = await Body(c);
            string pseudo = Str(j, "Pseudo"), email = Str(j, "Email"), pass = Str(j, "Password");
            if (string.IsNullOrWhiteSpace(pseudo) || string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(pass)) return Text("Request failed");
            var date = j.TryGetProperty("RegisterDate", out var d) && d.TryGetDateTime(out var dt) ? dt : DateTime.Now;
            return Text(Store.Register(pseudo, email, pass, date) ?? "Pseudo/Email already exists");
        });
        app.MapPost("/api/1.1/auth", async (HttpContext c) =>
        {
            var j = await Body(c);
            return Text(Store.Auth(Str(j, "Item1"), Str(j, "Item2")) ?? AuthFailed + "!");
        });
        app.MapGet("/api/1.1/getuserdata/{pseudo}", (string pseudo) =>
            Store.FindUser(pseudo) is { } u ? Json(new { u.ID, u.Pseudo, u.Email, u.Password, u.RegisterDate }) : Text("User not found", 404));
        app.MapPost("/api/1.1/connectgame", (HttpContext c) => Text(Caller(c) == null ? AuthFailed : "Successfully inserted !"));
        var avatar = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "avatar.png")); // blank placeholder art
        app.MapGet("/api/1.3/getrawuseravatar/{id:int}", (int id) =>
            Store.FindUser(id) != null ? Results.Bytes(avatar, "image/png") : Text("User not found", 404));

        // ---- game API ----
        app.MapPost("/api/1.1/insertscore", async (HttpContext c) =>
        {
            var j = await Body(c);
            var u = Caller(c, j.GetProperty("UserID").GetInt32());
            if (u == null) return Text(AuthFailed);
            Store.InsertScore(u, Str(j, "Level") ?? "", j.GetProperty("Score").GetInt32(), j.GetProperty("Stars").GetInt32());
            return Text("Successfully inserted !");
        });
        app.MapGet("/api/1.1/scoreboard/{*level}", (string level) =>
            Json(Store.Scores.Where(s => s.Level == level).OrderByDescending(s => s.Score).ThenBy(s => s.ID)));
        app.MapGet("/api/1.1/userscoreboard/{id:int}", (int id) =>
            Json(Store.Scores.Where(s => s.UserID == id).OrderByDescending(s => s.Score).ThenBy(s => s.ID)));
        app.MapGet("/api/1.3/dailylevel/{date}", (string date) =>
            Json(_daily[Day(date).DayNumber % _daily.Length]));
        app.MapGet("/api/1.3/premiumlevels/{date}", (string date) => { Day(date); return Json(_premium); });
        app.MapPost("/api/1.3/enablepremium/{id:int}", async (HttpContext c, int id) =>
        {
            var u = Caller(c, id);
            return Text(u == null ? AuthFailed : Store.EnablePremium(u, Str(await Body(c), "Item1")));
        });
        app.MapGet("/api/1.3/getpremiumstatus/{id:int}", (HttpContext c, int id) =>
        {
            var u = Caller(c, id);
            if (u == null) return Text(AuthFailed, 401);
            var token = c.Request.Headers["Token"].ToString();
            var hash = u.Premium ? StandinStore.Sha256(u.Pseudo + Inv(u.ID) + token) : StandinStore.Sha256(token + Inv(u.ID) + u.Pseudo);
            return Json(new { Item1 = u.Premium, Item2 = hash });
        });
        app.MapPost("/api/1.2/usegiftcard/{id:int}", async (HttpContext c, int id) =>
        {
            var u = Caller(c, id);
            if (u == null) return Text(AuthFailed);
            var j = await Body(c);
            int coins = j.GetProperty("Item1").GetInt32();
            string code = Str(j, "Item2");
            if (Str(j, "Item3") != StandinStore.Sha256(Inv(coins) + code + Inv(id))) return Text("Request failed");
            var (kind, add, refusal) = Store.UseGiftCard(code);
            if (refusal != null) return Text(refusal);
            int total = coins + add;
            return Json(new { Item1 = total, Item2 = kind, Item3 = StandinStore.Sha256(kind + Inv(total)) });
        });

        // ---- fixed hosts ----
        app.MapGet("/version.php", (HttpContext c) =>
            c.Request.Query["app"] == "TetraSwap" ? Text(LatestVersion) : Text("Unknown app", 404));
        app.MapGet("/api/apis.txt", () => Text(string.Join('\n', Http, Http, $"ws://127.0.0.1:{Port}/bppsync", Http, Http)));
        app.MapPost("/api/corruptionReport.php", async (HttpContext c) =>
        {
            var content = (await c.Request.ReadFormAsync())["Content"].ToString();
            Console.WriteLine("Corruption report:\n" + content);
            Store.LastCorruptionReport = content;
            return Text("ok");
        });

        // ---- prefs sync websocket ----
        app.Map("/bppsync", Sync);
    }

    sealed class Conn(WebSocket ws, int user)
    {
        public readonly WebSocket Ws = ws;
        public readonly int User = user;
        readonly SemaphoreSlim _lock = new(1, 1); // one send at a time per socket

        public async Task Send(string text, CancellationToken ct)
        {
            await _lock.WaitAsync(ct);
            try { await Ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, ct); } finally { _lock.Release(); }
        }
    }

    /// <summary>DataSync's protocol: user-id:, user-pass:, then init or first:; stores init: and update:, relays update:.</summary>
    async Task Sync(HttpContext c)
    {
        if (!c.WebSockets.IsWebSocketRequest) { c.Response.StatusCode = 400; return; }
        using var ws = await c.WebSockets.AcceptWebSocketAsync();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted, _app.Lifetime.ApplicationStopping);
        var ct = cts.Token;
        Conn conn = null;
        try
        {
            string idLine = await Receive(ws, ct) ?? "", pass = idLine == "" ? "" : await Receive(ws, ct) ?? "";
            if (!idLine.StartsWith("user-id:") || !int.TryParse(idLine[8..], out var id) || !pass.StartsWith("user-pass:") || Store.UserOfToken(pass[10..]) != id)
            {
                if (ws.State is WebSocketState.Open or WebSocketState.CloseReceived) await ws.CloseAsync(WebSocketCloseStatus.PolicyViolation, AuthFailed, ct);
                return;
            }
            conn = new Conn(ws, id);
            lock (_conns) _conns.Add(conn);
            var prefs = Store.GetPrefs(id);
            await conn.Send(prefs == null ? "init" : "first:" + prefs, ct);
            while (await Receive(ws, ct) is { } m)
            {
                if (m.StartsWith("init:")) Store.SetPrefs(id, m[5..]);
                if (!m.StartsWith("update:")) continue;
                Store.SetPrefs(id, m[7..]);
                Conn[] others;
                lock (_conns) others = _conns.Where(o => o.User == id && o != conn).ToArray();
                foreach (var o in others) try { await o.Send(m, ct); } catch (WebSocketException) { } // that one is going away
            }
            if (ws.State == WebSocketState.CloseReceived) await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", ct);
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException) { }
        finally { if (conn != null) lock (_conns) _conns.Remove(conn); }
    }

    /// <summary>One whole text message, or null once the peer closes.</summary>
    static async Task<string> Receive(WebSocket ws, CancellationToken ct)
    {
        var buf = new byte[8192];
        using var ms = new MemoryStream();
        while (true)
        {
            var r = await ws.ReceiveAsync(buf, ct);
            if (r.MessageType == WebSocketMessageType.Close) return null;
            ms.Write(buf, 0, r.Count);
            if (r.EndOfMessage) return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
