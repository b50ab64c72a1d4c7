using System.Net;
using System.Net.Sockets;
using System.Text;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Utils;
using VideoServer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CameraView.Tests;

/// <summary>
/// The server replacement with the shipped settings on a free port of 127.0.0.1, and the log-in
/// that Views/Login.xaml.cs makes against it.
/// </summary>
public sealed class TestServer : IDisposable
{
    public static readonly Guid Entrance = new("0923305a-d0d9-4564-9f75-288d30c89bd1");
    public static readonly Guid Parking = new("bdb5f5e5-04f5-4244-ae8f-6534f529c322");
    public static readonly Guid Hall = new("60429f8a-0d93-4bba-ad86-5c6141be3a3f");

    public Server Server { get; }
    public int Port { get; }

    public TestServer(Action<Settings> adjust = null)
    {
        var settings = Settings.Load(Path.Combine(AppContext.BaseDirectory, "settings.json"));
        adjust?.Invoke(settings);
        Port = FreePort();
        Server = new Server(settings, $"http://127.0.0.1:{Port}/", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "placeholder.jpg")));
        Server.Start();
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string Md5Hash(string text) => new McMD5 { ValueAsByte = Encoding.UTF8.GetBytes(text) }.FingerPrint;

    /// <summary>Logs in as Login.DoLogin does and gives the manager with the status it raised.</summary>
    public (BrirarelManager Manager, ConfigLoadedEventArgs.StatusResult Result) LogIn(
        string login, string passwordHash, string userType = "Internal", int? port = null)
    {
        var mgr = BrirarelLib.PlatformDependentCreator.Instance.GetBrirarelManager();
        var done = new TaskCompletionSource<ConfigLoadedEventArgs.StatusResult>();
        mgr.ConfigLoadedEvent += (s, a) => done.TrySetResult(a.Result);
        mgr.GetConfigAsync("127.0.0.1", (port ?? Port).ToString(), login, "", passwordHash, 0, "http", userType);
        Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)), "no ConfigLoadedEvent");
        return (mgr, done.Task.Result);
    }

    public BrirarelManager LogInRoot()
    {
        // root has an empty password: Login.DoLogin sends an empty field for an empty password box.
        var (mgr, result) = LogIn("root", "");
        Assert.Equal(ConfigLoadedEventArgs.StatusResult.Ok, result);
        return mgr;
    }

    /// <summary>
    /// Waits for a condition; a stream that the client has closed is seen by the server only after
    /// the client's HTTP stack has stopped draining it, up to 2 s later.
    /// </summary>
    public static void WaitUntil(Func<bool> condition, int timeoutMs = 10000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "condition not reached in time");
            Thread.Sleep(20);
        }
    }

    public static List<T> Drain<T>(FrameQueue<T> queue)
    {
        var items = new List<T>();
        while (queue.Count > 0) items.Add(queue.Dequeue());
        return items;
    }

    public void Dispose() => Server.Dispose();
}

/// <summary>Tests that run logged in as root on a server of their own.</summary>
public abstract class LoggedInTests : IDisposable
{
    protected readonly TestServer _server = new();
    protected readonly BrirarelManager _mgr;

    protected LoggedInTests() => _mgr = _server.LogInRoot();

    public void Dispose()
    {
        _mgr.SendDeleteUserSession();
        _server.Dispose();
    }
}
