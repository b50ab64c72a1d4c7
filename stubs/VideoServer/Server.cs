// Part of the video server replacement (stubs/VideoServer): stands in for the video-surveillance
// server that the app and BrirarelLib talk to. It answers the requests of BrirarelLib's
// StreamProtocol and the app's password change from its settings and the request: users and
// sessions, channels and sites, recorded spans, PTZ state; with a web folder, it serves the host
// page and the app under /web/ as the real server does. Frames are the placeholder JPEG with
// real time stamps at the asked rate; sound is a generated tone. No H.264 is offered.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using BrirarelLib;

namespace VideoServer;

public class Session
{
    public string Id { get; init; }
    public UserSettings User { get; init; }
    public DateTime LastSeen { get; set; } = DateTime.UtcNow;
    public int KeepAlives { get; set; }
}

/// <summary>What the PTZ commands have done to a camera.</summary>
public class PtzState
{
    public double Pan { get; set; }
    public double Tilt { get; set; }
    public int Zoom { get; set; }
    public int Focus { get; set; }
    public bool AutoFocus { get; set; }
    public bool Moving { get; set; }
    public int LastPreset { get; set; } = -1;
}

public record Span(DateTime From, DateTime To);

public class Server : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly byte[] _frame;
    private readonly CancellationTokenSource _stop = new();

    public Settings Settings { get; }
    public DateTime StartTime { get; } = DateTime.UtcNow;
    public ConcurrentDictionary<string, Session> Sessions { get; } = new();
    public ConcurrentDictionary<Guid, PtzState> Ptz { get; } = new();
    /// <summary>Stream requests so far, and streams open now, per channel.</summary>
    public ConcurrentDictionary<Guid, int> LiveRequests { get; } = new();
    public ConcurrentDictionary<Guid, int> OpenStreams { get; } = new();
    public List<string> RequestLog { get; } = new();
    /// <summary>The folder whose files are served under /web/ (the host page and the app), if any.</summary>
    public string WebFolder { get; init; }

    public Server(Settings settings, string prefix, byte[] placeholderJpeg)
    {
        Settings = settings;
        _frame = placeholderJpeg;
        _listener.Prefixes.Add(prefix);
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(async () =>
        {
            while (!_stop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        });
    }

    public void Dispose()
    {
        _stop.Cancel();
        try { _listener.Close(); } catch (ObjectDisposedException) { }
    }

    public List<Span> RecordedSpans(ChannelSettings channel) =>
        channel.Recorded.Select(s => new Span(StartTime.AddMinutes(-s.FromMinutesAgo), StartTime.AddMinutes(-s.ToMinutesAgo)))
            .OrderBy(s => s.From).ToList();

    private async Task Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var q = request.QueryString;
        lock (RequestLog) RequestLog.Add(request.Url.PathAndQuery);
        try
        {
            var path = request.Url.AbsolutePath;
            if (path == "/clientaccesspolicy.xml") { Answer(response, AccessPolicy, "text/xml"); return; }
            if (path == "/cloud/json/user" && request.HttpMethod == "PUT") { ChangePassword(request, response); return; }
            if (path.StartsWith("/web/") && WebFolder != null) { ServeFile(path.Substring("/web/".Length), response); return; }
            if (path == StreamProtocol.ConfigPath) { Answer(response, LogIn(q).ToString(), "text/xml"); return; }

            var session = FindSession(q["session"]);
            if (session == null) { response.StatusCode = 403; response.Close(); return; }
            session.LastSeen = DateTime.UtcNow;
            if (path == StreamProtocol.KeepAlivePath) { session.KeepAlives++; Answer(response, "", "text/plain"); return; }
            if (path == StreamProtocol.LogoutPath) { Sessions.TryRemove(session.Id, out _); Answer(response, "", "text/plain"); return; }

            var channel = Settings.Channels.FirstOrDefault(c => c.Id.ToString() == q["channel"]);
            if (channel == null) { response.StatusCode = 404; response.Close(); return; }
            switch (path)
            {
                case StreamProtocol.VideoPath: await StreamLive(channel, q, response); break;
                case StreamProtocol.ArchivePath: await StreamArchive(channel, q, response); break;
                case StreamProtocol.FragmentsPath: Answer(response, Fragments(channel, q).ToString(), "text/xml"); break;
                case StreamProtocol.PtzCapsPath when channel.Ptz != null && session.User.CanPtz:
                    Answer(response, PtzCaps(channel.Ptz).ToString(), "text/xml"); break;
                case StreamProtocol.PtzCommandPath when channel.Ptz != null && session.User.CanPtz:
                    PtzCommand(channel, q); Answer(response, "", "text/plain"); break;
                default: response.StatusCode = 404; response.Close(); break;
            }
        }
        catch (Exception e) when (e is HttpListenerException or IOException or ObjectDisposedException or InvalidOperationException or OperationCanceledException)
        {
            // The client went away.
        }
    }

    private static void Answer(HttpListenerResponse response, string text, string contentType)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        response.ContentType = contentType + "; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    private void ServeFile(string name, HttpListenerResponse response)
    {
        var file = Path.Combine(WebFolder, name);
        if (name.Length == 0 || !File.Exists(file)) { response.StatusCode = 404; response.Close(); return; }
        response.ContentType = Path.GetExtension(file).ToLowerInvariant() switch
        {
            ".html" => "text/html; charset=utf-8",
            ".xap" => "application/x-silverlight-app",
            _ => "application/octet-stream",
        };
        var bytes = File.ReadAllBytes(file);
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    private const string AccessPolicy =
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><access-policy><cross-domain-access><policy>" +
        "<allow-from http-request-headers=\"*\" http-methods=\"*\"><domain uri=\"*\"/></allow-from>" +
        "<grant-to><resource path=\"/\" include-subpaths=\"true\"/></grant-to></policy></cross-domain-access></access-policy>";

    public static string Md5Hex(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    private Session FindSession(string id)
    {
        if (id == null || !Sessions.TryGetValue(id, out var session)) return null;
        if (DateTime.UtcNow - session.LastSeen > TimeSpan.FromSeconds(Settings.SessionTimeoutSeconds))
        {
            Sessions.TryRemove(id, out _);
            return null;
        }
        return session;
    }

    private XElement LogIn(System.Collections.Specialized.NameValueCollection q)
    {
        var user = Settings.Users.FirstOrDefault(u => string.Equals(u.Login, q["login"], StringComparison.OrdinalIgnoreCase)
                                                      && u.Type == q["usertype"]);
        // Internal users send the MD5 of the password, or nothing for an empty one; Active Directory
        // users its Base64.
        bool passwordOk = user != null && (user.Type == "ActiveDirectory"
            ? q["password"] == Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Password))
            : string.IsNullOrEmpty(q["password"]) ? user.Password.Length == 0
            : string.Equals(q["password"], Md5Hex(user.Password), StringComparison.OrdinalIgnoreCase));
        if (!passwordOk) return Status("IncorrectLogin");
        if (!user.MobileAccess) return Status("MobileAccessDenied");
        if (user.BannedFromHour is int from && user.BannedToHour is int to)
        {
            int hour = DateTime.Now.Hour;
            if (from <= to ? hour >= from && hour < to : hour >= from || hour < to) return Status("SessionTimePeriodBan");
        }
        lock (Sessions)
        {
            foreach (var s in Sessions.Values.Where(s => s.User == user).ToList()) FindSession(s.Id);
            if (Sessions.Values.Count(s => s.User == user) >= user.SessionLimit) return Status("SessionLimitExcess");
            var session = new Session { Id = Guid.NewGuid().ToString("N"), User = user };
            Sessions[session.Id] = session;
            return new XElement("Config", new XAttribute("Status", "Ok"), new XAttribute("Session", session.Id),
                new XAttribute("KeepAliveSeconds", Settings.KeepAliveSeconds),
                new XElement("UserGroup", new XAttribute("CanReceiveSound", user.CanReceiveSound), new XAttribute("CanPTZ", user.CanPtz)),
                new XElement("Channels", Settings.Channels.Select(c => new XElement("Channel",
                    new XAttribute("Id", c.Id), new XAttribute("Name", c.Name), new XAttribute("Description", c.Description),
                    new XAttribute("Rotation", c.Rotation), new XAttribute("H264", false), new XAttribute("Sound", c.Sound),
                    new XAttribute("SoundArchive", c.SoundArchive), new XAttribute("Archive", c.Archive),
                    new XAttribute("AllowedArchive", user.CanViewArchive), new XAttribute("Ptz", c.Ptz != null)))),
                SiteXml(Settings.Sites));
        }
    }

    private static XElement Status(string status) => new("Config", new XAttribute("Status", status));

    private static XElement SiteXml(SiteSettings site) =>
        new("SecObject", new XAttribute("Id", site.Id), new XAttribute("Name", site.Name),
            site.Channels.Select(c => new XElement("Channel", new XAttribute("Id", c))),
            site.Sites.Select(SiteXml));

    private void ChangePassword(HttpListenerRequest request, HttpListenerResponse response)
    {
        string body = new StreamReader(request.InputStream).ReadToEnd();
        string newPassword = null;
        try { newPassword = JsonDocument.Parse(body).RootElement.GetProperty("password").GetString(); }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException) { }
        var q = request.QueryString;
        var user = Settings.Users.FirstOrDefault(u => u.Login == q["login"] + "@" + q["domain"]);
        bool ok = newPassword != null && user != null && string.Equals(q["password"], Md5Hex(user.Password), StringComparison.OrdinalIgnoreCase);
        if (ok) user.Password = newPassword;
        Answer(response, "{\"isSuccess\":" + (ok ? "true" : "false") + "}", "application/json");
    }

    private static DateTime ParseTime(string ticks) => new(long.Parse(ticks, CultureInfo.InvariantCulture), DateTimeKind.Utc);

    private XElement Fragments(ChannelSettings channel, System.Collections.Specialized.NameValueCollection q)
    {
        DateTime from = ParseTime(q["from"]), to = ParseTime(q["to"]);
        var spans = RecordedSpans(channel);
        // Each span that overlaps the range comes whole, under its own Id: the timeline keeps the
        // first fragment it gets of an Id.
        return new XElement("Fragments", spans.Select((s, i) => (s, i)).Where(x => x.s.To > from && x.s.From < to)
            .Select(x => new XElement("Fragment", new XAttribute("Id", x.i),
                new XAttribute("From", x.s.From.Ticks), new XAttribute("To", x.s.To.Ticks))));
    }

    private static void WriteRecord(Stream output, byte kind, DateTime time, byte[] payload) =>
        StreamProtocol.WriteRecord(output, kind, time, payload);

    private static HttpListenerResponse StartStream(HttpListenerResponse response)
    {
        response.SendChunked = true;
        response.ContentType = "application/octet-stream";
        return response;
    }

    private async Task StreamLive(ChannelSettings channel, System.Collections.Specialized.NameValueCollection q, HttpListenerResponse response)
    {
        LiveRequests.AddOrUpdate(channel.Id, 1, (_, n) => n + 1);
        int fps = int.Parse(q["fps"] ?? "0");
        if (fps <= 0 || fps > Settings.FrameRate) fps = Settings.FrameRate;
        bool sound = q["sound"] == "1" && channel.Sound;
        var output = StartStream(response).OutputStream;
        OpenStreams.AddOrUpdate(channel.Id, 1, (_, n) => n + 1);
        try
        {
            var recState = Encoding.UTF8.GetBytes("<ArchiveRecState>" + (channel.Recording ? "On" : "Off") + "</ArchiveRecState>");
            var interval = TimeSpan.FromSeconds(1.0 / fps);
            var next = DateTime.UtcNow;
            var lastInfo = DateTime.MinValue;
            var lastSound = next;
            while (!_stop.IsCancellationRequested)
            {
                // Frames are stamped with their scheduled times, exactly 1/fps apart.
                var now = next;
                if (now - lastInfo > TimeSpan.FromSeconds(5)) { WriteRecord(output, StreamProtocol.InfoText, now, recState); lastInfo = now; }
                WriteRecord(output, StreamProtocol.JpegFrame, now, _frame);
                if (sound && now - lastSound >= TimeSpan.FromMilliseconds(100))
                {
                    WriteRecord(output, StreamProtocol.SoundFrame, lastSound, Tone(lastSound, now - lastSound));
                    lastSound = now;
                }
                next += interval;
                var wait = next - DateTime.UtcNow;
                if (wait > TimeSpan.Zero) await Task.Delay(wait, _stop.Token);
            }
        }
        finally
        {
            OpenStreams.AddOrUpdate(channel.Id, 0, (_, n) => n - 1);
            try { response.Close(); } catch (Exception) { }
        }
    }

    /// <summary>A 440 Hz tone, 16-bit mono PCM, continuing in phase from its start time.</summary>
    private static byte[] Tone(DateTime start, TimeSpan length)
    {
        int rate = StreamProtocol.SoundSampleRate;
        int count = (int)(length.TotalSeconds * rate);
        long first = start.Ticks / (TimeSpan.TicksPerSecond / rate);
        var samples = new byte[count * 2];
        for (int i = 0; i < count; i++)
        {
            short value = (short)(8000 * Math.Sin(2 * Math.PI * 440 * (first + i) / rate));
            samples[2 * i] = (byte)value;
            samples[2 * i + 1] = (byte)(value >> 8);
        }
        return samples;
    }

    /// <summary>
    /// Plays the recorded spans from a time at a speed, forward or back: a frame every 1/FrameRate s
    /// of recording, sent every 1/(FrameRate*speed) s; gaps are skipped; past the last span comes
    /// the end-of-archive record.
    /// </summary>
    private async Task StreamArchive(ChannelSettings channel, System.Collections.Specialized.NameValueCollection q, HttpListenerResponse response)
    {
        var time = ParseTime(q["from"]);
        double speed = double.Parse(q["speed"] ?? "1", CultureInfo.InvariantCulture);
        bool forward = q["forward"] != "0", oneFrame = q["oneframe"] == "1";
        bool sound = q["sound"] == "1" && channel.SoundArchive;
        var spans = RecordedSpans(channel);
        var step = TimeSpan.FromSeconds(1.0 / Settings.FrameRate);
        var output = StartStream(response).OutputStream;
        OpenStreams.AddOrUpdate(channel.Id, 1, (_, n) => n + 1);
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                var span = forward ? spans.FirstOrDefault(s => s.To > time) : spans.LastOrDefault(s => s.From < time);
                if (span == null) { WriteRecord(output, StreamProtocol.EndOfArchive, time, Array.Empty<byte>()); return; }
                if (forward && time < span.From) time = span.From;
                if (!forward && time > span.To) time = span.To;
                WriteRecord(output, StreamProtocol.JpegFrame, time, _frame);
                if (oneFrame) return;
                if (sound) WriteRecord(output, StreamProtocol.SoundFrame, time, Tone(time, step));
                time = forward ? time + step : time - step;
                if (speed > 0) await Task.Delay(TimeSpan.FromSeconds(step.TotalSeconds / speed), _stop.Token);
            }
        }
        finally
        {
            OpenStreams.AddOrUpdate(channel.Id, 0, (_, n) => n - 1);
            try { response.Close(); } catch (Exception) { }
        }
    }

    private static XElement PtzCaps(PtzSettings ptz) =>
        new("Ptz", new XAttribute("Zoom", ptz.Zoom), new XAttribute("ManualFocus", ptz.ManualFocus),
            new XAttribute("AutoFocus", ptz.AutoFocus), new XAttribute("MoveTo", ptz.MoveTo),
            new XAttribute("Move", ptz.Move), new XAttribute("ContinuousMove", ptz.ContinuousMove),
            ptz.Presets.Select(p => new XElement("Preset", new XAttribute("Name", p.Name))));

    private void PtzCommand(ChannelSettings channel, System.Collections.Specialized.NameValueCollection q)
    {
        var state = Ptz.GetOrAdd(channel.Id, _ => new PtzState());
        double Arg(string name) => double.Parse(q[name], CultureInfo.InvariantCulture);
        lock (state)
        {
            switch (q["cmd"])
            {
                case "move": state.Tilt += Arg("tilt"); state.Pan += Arg("pan"); state.Moving = true; break;
                case "stop": state.Moving = false; break;
                case "zoom": state.Zoom = Math.Max(0, state.Zoom + (int)Arg("direction")); break;
                case "focus": state.Focus += (int)Arg("direction"); state.AutoFocus = false; break;
                case "autofocus": state.AutoFocus = true; break;
                case "home": state.Pan = state.Tilt = 0; state.Zoom = 0; break;
                case "preset":
                    int index = (int)Arg("index");
                    if (index < 0 || index >= channel.Ptz.Presets.Count) return;
                    var preset = channel.Ptz.Presets[index];
                    (state.Pan, state.Tilt, state.Zoom, state.LastPreset) = (preset.Pan, preset.Tilt, preset.Zoom, index);
                    break;
                case "moveto":
                    // The view is 60 by 45 degrees wide at no zoom, narrower as it zooms in.
                    state.Pan += (Arg("x") - 0.5) * 60 / (1 + state.Zoom);
                    state.Tilt += (0.5 - Arg("y")) * 45 / (1 + state.Zoom);
                    break;
            }
        }
    }
}
