// Stand-in for the cloud server that commands the devices, for local runs and tests only.
// State is kept in memory; cloud-data.json (beside the dll) is read at start, never written.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var ci = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
var dataPath = Environment.GetEnvironmentVariable("CLOUD_DATA") ?? Path.Combine(AppContext.BaseDirectory, "cloud-data.json");
var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataPath), web)!;
int tokenSecs = Env("CLOUD_TOKEN_SECONDS", 3600), hbMs = Env("CLOUD_HEARTBEAT_MS", 10000);
var gate = new object(); // guards data and replies
ConcurrentDictionary<string, Tok> access = new(), refresh = new();
var conns = new ConcurrentDictionary<Conn, byte>();
var pending = new ConcurrentDictionary<string, TaskCompletionSource<string>>(StringComparer.OrdinalIgnoreCase);
var replies = new List<object>();
long msgId = 0;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
app.UseWebSockets();
app.Use(async (c, next) =>
{
    try
    {
        var ip = c.Connection.RemoteIpAddress is { IsIPv4MappedToIPv6: true } m ? m.MapToIPv4() : c.Connection.RemoteIpAddress;
        if (c.Request.Path.StartsWithSegments("/admin") && (ip == null || !IPAddress.IsLoopback(ip))) { c.Response.StatusCode = 403; return; }
        if (c.Request.Path.StartsWithSegments("/api"))
        {
            var h = c.Request.Headers.Authorization.ToString();
            if ((h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? Valid(h[7..].Trim()) : null) is not { } t)
            { await Err(401, "invalid or expired bearer token").ExecuteAsync(c); return; }
            c.Items["tok"] = t;
        }
        await next();
    }
    finally { Log($"{c.Request.Method} {c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}"); }
});

app.MapPost("/oauth/token", async (HttpContext c) =>
{
    if (c.Request.Headers.Authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{data.ClientId}:{data.ClientSecret}"))) return Err(401, "bad client credentials");
    if (!c.Request.HasFormContentType) return Err(400, "form body expected");
    var f = await c.Request.ReadFormAsync();
    var gt = f["grant_type"].ToString();
    if (gt is not ("password" or "refresh_token")) return Err(400, $"unsupported grant_type '{gt}'");
    var t = gt == "password" ? FindAccount(f["username"].ToString(), f["password"].ToString()) : refresh.GetValueOrDefault(f["refresh_token"].ToString());
    if (t == null) return Err(401, "Bad credentials");
    var exp = DateTimeOffset.UtcNow.AddSeconds(tokenSecs);
    var payload = JsonSerializer.SerializeToUtf8Bytes(new { user_name = t.Login, organization_id = t.Org.Id, exp = exp.ToUnixTimeSeconds() });
    // The signature part is 32 random bytes, not the HMAC-SHA256 over header and payload that an
    // HS256 JWT carries. Only the access table here accepts the token, and a client that checks
    // the signature rejects it.
    var jwt = B64u("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8.ToArray()) + "." + B64u(payload) + "." + B64u(RandomNumberGenerator.GetBytes(32));
    var rt = B64u(RandomNumberGenerator.GetBytes(32));
    access[jwt] = t with { Exp = exp };
    refresh[rt] = t;
    return Results.Json(new { access_token = jwt, token_type = "bearer", refresh_token = rt, expires_in = tokenSecs, roles = new[] { t.Role } });
});

app.MapGet("/api/v1/devices-sync/data", (HttpContext c) =>
{
    var o = TokenOf(c).Org;
    lock (gate) return Results.Json(new { employees = o.Employees.ToList(), employeeFingerprints = o.EmployeeFingerprints.ToList(), employeeRfids = o.EmployeeRfids.ToList(), employeeGroups = o.EmployeeGroups.ToList() });
});

app.MapPost("/api/v1/devices-sync/enroll-events", async (HttpContext c) =>
{
    var o = TokenOf(c).Org; var root = await ReadJson(c);
    if (((root as JsonObject)?["Enrolls"] as JsonArray) is not { } arr) return Err(400, "body must be {\"Enrolls\":[...]}");
    var rfs = new List<Rfid>(); var fps = new List<Fp>();
    lock (gate)
    {
        foreach (var e in arr.OfType<JsonObject>())
        {
            string? Field(string name) => AsString(e[name]);
            var (id, kind, code, tpl) = (Field("Id") ?? Guid.NewGuid().ToString(), Field("EnrollType")?.ToUpperInvariant(), Field("CardCode"), Field("Template"));
            if (o.Employees.FirstOrDefault(x => Same(x.Id, Field("EmployeeId"))) is not { } emp) return Err(400, $"enroll {id}: employee not in organization");
            if (kind == "RFID" && IsB64(code)) rfs.Add(new(id, emp.Id, code!, Field("Type") ?? "EM_MARINE"));
            else if (kind == "FINGERPRINT" && IsB64(tpl))
                fps.Add(new(id, emp.Id, tpl!, Field("Type") ?? "UNKNOWN", int.TryParse(Field("Quality"), out var q) ? q : 0, Field("Manufacturer") ?? "SUPREMA"));
            else return Err(400, $"enroll {id}: bad EnrollType, CardCode or Template");
        }
        o.EmployeeRfids.AddRange(rfs);
        o.EmployeeFingerprints.AddRange(fps);
    }
    return Results.Json(new { accepted = rfs.Count + fps.Count });
});

app.MapPost("/api/v1/devices-registration", async (HttpContext c) =>
{
    var t = TokenOf(c); var b = await ReadJson(c) as JsonObject;
    var name = AsString(b?["Name"])?.Trim(); var did = AsString(b?["DeviceId"]); var g = Guid.NewGuid();
    if (t.Role != "OPERATOR") return Err(403, "operators only");
    if (string.IsNullOrEmpty(name) || did != null && !Guid.TryParse(did, out g)) return Err(400, "Name required, DeviceId must be a GUID");
    Device d;
    lock (gate)
    {
        if (t.Org.Devices.Any(x => Same(x.Name, name))) return Err(409, $"device '{name}' is already registered");
        t.Org.Devices.Add(d = new(name, g.ToString(), "device-" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4)), B64u(RandomNumberGenerator.GetBytes(12))));
    }
    return Results.Json(d);
});

app.Map("/sockjs/websocket", async (HttpContext c) =>
{
    if (!c.WebSockets.IsWebSocketRequest) { c.Response.StatusCode = 400; return; }
    var proto = c.WebSockets.WebSocketRequestedProtocols.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p));
    var k = new Conn(await c.WebSockets.AcceptWebSocketAsync(proto), $"{c.Connection.RemoteIpAddress}:{c.Connection.RemotePort}");
    conns[k] = 0; Log($"WS open {k.Peer} sub-protocol '{proto}'");
    try { await RunSocket(k); }
    catch (Exception ex) { Log($"WS {k.Name} error: {ex.Message}"); }
    finally { conns.TryRemove(k, out _); Log($"WS closed {k.Name}"); }
});

app.MapPost("/admin/verify", async (string? device, string? employeeId, string? type, int? wait) =>
{
    var kind = type?.ToLowerInvariant();
    if (kind is not ("rfid" or "finger")) return Err(400, "type must be rfid or finger");
    var (org, dev) = Lock(() => data.Organizations.SelectMany(o => o.Devices.Select(d => (o, d))).Where(x => Same(x.d.Name, device))
        .OrderByDescending(x => conns.Keys.Any(k => Same(k.Tok?.Dev?.DeviceId, x.d.DeviceId))).FirstOrDefault());
    if (dev == null) return Err(404, $"no device named '{device}'");
    var topic = $"/topic/{org.Id}/verify_employee_by_{kind}/{dev.DeviceId}";
    var (k, sub) = conns.Keys.Where(x => Same(x.Tok?.Dev?.DeviceId, dev.DeviceId))
        .Select(x => (x, Lock(() => x.Subs.FirstOrDefault(s => Same(s.Value, topic)), x.Subs))).FirstOrDefault(x => x.Item2.Key != null);
    if (k == null) return Err(404, $"device '{dev.Name}' has no live subscription to {topic}");
    var id = Guid.NewGuid().ToString();
    var json = Lock(() => org.Employees.FirstOrDefault(e => Same(e.Id, employeeId)) is not { } emp ? null : kind == "rfid"
        ? JsonSerializer.Serialize(new { id, employeeId = emp.Id, rfids = org.EmployeeRfids.Where(r => r.EmployeeId == emp.Id).Select(r => r.Code) }, web)
        : JsonSerializer.Serialize(new { id, employeeId = emp.Id, fingerprints = org.EmployeeFingerprints.Where(f => f.EmployeeId == emp.Id).Select(f => new { f.Template, f.Quality, f.Type }) }, web));
    if (json == null) return Err(404, $"employee '{employeeId}' is not in organization {org.Id}");
    var tcs = pending[id] = new(TaskCreationOptions.RunContinuationsAsynchronously);
    var secs = Math.Clamp(wait ?? 30, 0, 3600);
    try
    {
        await Send(k, $"MESSAGE\ndestination:{sub.Value}\nsubscription:{sub.Key}\nmessage-id:{Interlocked.Increment(ref msgId)}\ncontent-type:application/json\n\n{json}\0");
        if (await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromSeconds(secs))) == tcs.Task) return Results.Content(tcs.Task.Result, "application/json");
        return Err(504, $"no reply from '{dev.Name}' to command {id} within {secs}s");
    }
    finally { pending.TryRemove(id, out _); }
});

app.MapGet("/admin/replies", () => Results.Json(Lock(() => replies.ToList())));
app.MapGet("/admin/devices", () => Results.Json(Lock(() => data.Organizations.SelectMany(o => o.Devices.Select(d => new
{
    d.Name, d.DeviceId, organization = o.Id, connected = conns.Keys.Any(k => Same(k.Tok?.Dev?.DeviceId, d.DeviceId)) ? "yes" : "no",
})).ToList())));

_ = Task.Run(async () =>
{
    // Every connected device gets a newline every hbMs, whatever heart-beat it asked for in
    // CONNECT. Under STOMP 1.1 the interval is agreed from both sides, and a client that sends no
    // heart-beat header gets none.
    using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(hbMs));
    while (await timer.WaitForNextTickAsync())
        foreach (var k in conns.Keys.Where(k => k.Tok != null))
            try { await Send(k, "\n"); } catch { }
});

Log($"cloud stand-in: data {dataPath}, token {tokenSecs}s, heart-beat {hbMs}ms");
app.Run();

async Task RunSocket(Conn k)
{
    var buf = new byte[16384]; var ms = new MemoryStream();
    for (WebSocketReceiveResult r; (r = await k.Ws.ReceiveAsync(buf, default)).MessageType != WebSocketMessageType.Close;)
    {
        ms.Write(buf, 0, r.Count);
        if (!r.EndOfMessage) continue;
        // Frames are cut at every NUL and content-length is never read. A body holding a NUL,
        // which STOMP allows when content-length is given, is therefore split into broken frames.
        var frames = Encoding.UTF8.GetString(ms.ToArray()).Split('\0').Select(f => f.TrimStart('\r', '\n')).Where(f => f != "").ToList();
        ms.SetLength(0);
        if (frames.Count == 0) Log($"STOMP <- heart-beat from {k.Name}");
        foreach (var f in frames) if (!await OnFrame(k, f)) { await Close(k); return; }
    }
    await Close(k);
}

async Task<bool> OnFrame(Conn k, string raw)
{
    var lines = raw.Split('\n'); var h = new Dictionary<string, string>(); var n = 1;
    for (; n < lines.Length && lines[n].TrimEnd('\r') is var l; n++)
    {
        if (l.Length == 0) { n++; break; }
        // Header values are kept raw. The escapes STOMP 1.1 defines, such as \c for a colon, are
        // not decoded here.
        if (l.IndexOf(':') is var p and > 0) h.TryAdd(l[..p], l[(p + 1)..]);
    }
    var (cmd, body) = (lines[0].TrimEnd('\r'), string.Join('\n', lines.Skip(n)));
    string Header(string key) => h.GetValueOrDefault(key, "");
    Log($"STOMP <- {cmd} from {k.Name} [{string.Join(", ", h.Select(x => x.Key + ":" + (x.Key == "access-token" ? "***" : x.Value)))}] {body}");
    if (cmd is "CONNECT" or "STOMP")
    {
        if (Valid(Header("access-token")) is not { Dev: not null } t) { await Send(k, "ERROR\nmessage:invalid device access-token\n\nCONNECT needs a valid device token\0"); return false; }
        k.Tok = t;
        await Send(k, $"CONNECTED\nversion:1.1\nheart-beat:{hbMs},{hbMs}\n\n\0");
        return true;
    }
    if (k.Tok == null) { await Send(k, "ERROR\nmessage:not connected\n\n\0"); return false; }
    if (cmd == "SUBSCRIBE") lock (k.Subs) k.Subs[Header("id")] = Header("destination");
    if (cmd == "UNSUBSCRIBE") lock (k.Subs) k.Subs.Remove(Header("id"));
    if (cmd == "SEND") Record(k, Header("destination"), body);
    if (h.ContainsKey("receipt")) await Send(k, $"RECEIPT\nreceipt-id:{Header("receipt")}\n\n\0");
    return cmd != "DISCONNECT";
}

void Record(Conn k, string dest, string body)
{
    JsonNode? j = null;
    try { j = JsonNode.Parse(body, ci); } catch (JsonException) { }
    var cmdId = AsString((j as JsonObject)?["cmdId"]);
    lock (gate) replies.Add(new { receivedAt = DateTimeOffset.Now, device = k.Tok?.Dev?.Name, destination = dest, cmdId, reply = j ?? JsonValue.Create(body) });
    Log($"  reply from {k.Name} to command {cmdId ?? "(none)"}: {body}");
    if (cmdId != null && pending.TryRemove(cmdId, out var tcs)) tcs.TrySetResult(body);
}

async Task Send(Conn k, string frame)
{
    await k.Lock.WaitAsync();
    try { await k.Ws.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, default); }
    finally { k.Lock.Release(); }
    if (frame != "\n") Log($"STOMP -> {k.Name}: {frame.TrimEnd('\0').Replace("\n", " | ")}");
}

Tok? FindAccount(string u, string p) => Lock(() => data.Organizations.SelectMany(o =>
        o.Operators.Where(a => a.Login == u).Select(a => new Tok(u, o, "OPERATOR", null, default, a.Password))
        .Concat(o.Devices.Where(d => d.Login == u).Select(d => new Tok(u, o, "DEVICE", d, default, d.Password))))
    .FirstOrDefault() is { } t && t.Password == p ? t with { Password = "" } : null);

Tok? Valid(string? t) => t != null && access.TryGetValue(t, out var k) && k.Exp > DateTimeOffset.UtcNow ? k : null;

async Task<JsonNode?> ReadJson(HttpContext c) { try { return await JsonNode.ParseAsync(c.Request.Body, ci); } catch (JsonException) { return null; } }
R Lock<R>(Func<R> f, object? on = null) { lock (on ?? gate) return f(); }

static async Task Close(Conn k) { try { await k.Ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", default); } catch { } }
static int Env(string name, int def) => int.TryParse(Environment.GetEnvironmentVariable(name), out var v) && v > 0 ? v : def;
static Tok TokenOf(HttpContext c) => (Tok)c.Items["tok"]!;
static IResult Err(int code, string msg) => Results.Json(new { error = msg }, statusCode: code);
static string? AsString(JsonNode? n) => n is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
static bool IsB64(string? s) => !string.IsNullOrEmpty(s) && Convert.TryFromBase64String(s, new byte[s.Length], out _);
static string B64u(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
static void Log(string s) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {s}");

record Tok(string Login, Org Org, string Role, Device? Dev, DateTimeOffset Exp, string Password = "");
record Account(string Login, string Password);
record Device(string Name, string DeviceId, string Login, string Password);
record Group(string Id, string Name);
record Employee(string Id, string GroupId, string FirstName, string LastName, string? MiddleName, bool Fired);
record Fp(string Id, string EmployeeId, string Template, string Type, int Quality, string Manufacturer);
record Rfid(string Id, string EmployeeId, string Code, string Type);
record Data(string ClientId, string ClientSecret, List<Org> Organizations); // every list must be present in the file
record Org(string Id, string Name, List<Account> Operators, List<Device> Devices, List<Group> EmployeeGroups,
    List<Employee> Employees, List<Fp> EmployeeFingerprints, List<Rfid> EmployeeRfids);
class Conn(WebSocket ws, string peer)
{
    public WebSocket Ws = ws; public string Peer = peer; public SemaphoreSlim Lock = new(1, 1);
    public Tok? Tok; public Dictionary<string, string> Subs = [];
    public string Name => Tok?.Dev?.Name is { } n ? $"{n}@{Peer}" : Peer;
}
