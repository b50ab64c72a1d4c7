// Part of the video server replacement (stubs/VideoServer): stands in for the video-surveillance
// server that the app and BrirarelLib talk to. Start: dotnet run --project stubs/VideoServer
// [-- --port 8080 --settings path --web folder]; it listens on 127.0.0.1 only. The web folder holds
// index.html and CameraView.xap, served under /web/.
using VideoServer;

string settingsPath = Path.Combine(AppContext.BaseDirectory, "settings.json");
int port = 8080;
string webFolder = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--settings") settingsPath = args[i + 1];
    else if (args[i] == "--web") webFolder = Path.GetFullPath(args[i + 1]);
}

var jpeg = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "placeholder.jpg"));
using var server = new Server(Settings.Load(settingsPath), $"http://127.0.0.1:{port}/", jpeg) { WebFolder = webFolder };
server.Start();
Console.WriteLine($"Video server replacement on http://127.0.0.1:{port}/" + (webFolder != null ? $", the app at http://127.0.0.1:{port}/web/index.html" : "") + " (Ctrl+C stops it)");
var done = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
done.Wait();
