// Part of the video server replacement (stubs/VideoServer): stands in for the video-surveillance
// server that the app and BrirarelLib talk to. Start: dotnet run --project stubs/VideoServer
// [-- --port 8080 --settings path]; it listens on 127.0.0.1 only.
using VideoServer;

string settingsPath = Path.Combine(AppContext.BaseDirectory, "settings.json");
int port = 8080;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--settings") settingsPath = args[i + 1];
}

var jpeg = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "placeholder.jpg"));
using var server = new Server(Settings.Load(settingsPath), $"http://127.0.0.1:{port}/", jpeg);
server.Start();
Console.WriteLine($"Video server replacement on http://127.0.0.1:{port}/ (Ctrl+C stops it)");
var done = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
done.Wait();
