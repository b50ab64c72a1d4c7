/*
 * Log-in tests, each on a fresh TestServer with its keep-alive period cut to 1 s; xUnit builds the
 * class anew for each test, and Dispose stops the server. TestServer.LogIn calls GetConfigAsync
 * and waits up to 10 s for ConfigLoadedEvent, so each outcome is read as its StatusResult. Success
 * brings the configuration tree and rights, and each cause of failure has its own status. Further
 * tests cover keep-alive, session deletion, the RelayState parameter and the password-change
 * request built by hand.
 */
using System.Net;
using System.Text;
using BrirarelLib;
using BrirarelLib.BrirarelManagerFiles;
using Status = BrirarelLib.BrirarelManagerFiles.ConfigLoadedEventArgs.StatusResult;

namespace CameraView.Tests;

public class LogInTests : IDisposable
{
    /// <summary>
    /// A 1 s keep-alive lets two arrive well inside the wait, and it makes the 1.5 s pause after
    /// deletion long enough to catch one more.
    /// </summary>
    private readonly TestServer _server = new(s => s.KeepAliveSeconds = 1);

    public void Dispose() => _server.Dispose();

    [Fact]
    public void GoodLogInGivesChannelsSitesTreeAndRights()
    {
        var mgr = _server.LogInRoot();
        var config = mgr.ServerConfig;
        Assert.Equal(new[] { "Entrance", "Parking", "Hall", "Warehouse" }, config.AvailableChannels.Select(c => c.Name));
        var parking = config.AvailableChannels.Single(c => c.Id == TestServer.Parking);
        Assert.True(parking.IsPtzOn && parking.IsArchivingEnabled && parking.AllowedArchive && !parking.IsSoundOn);
        Assert.Equal(180, config.AvailableChannels.Single(c => c.Name == "Warehouse").GetRotationDegree());
        Assert.True(config.UserGroup.CanReceiveSound == true && config.UserGroup.CanPTZ == true);

        var root = config.RootSecObject;
        Assert.Equal(new[] { "Office", "Yard" }, root.ChildSecObjects.Select(s => s.Name));
        Assert.Empty(root.ChildChannels);
        var yard = root.ChildSecObjects[1];
        // The Get methods reach the whole subtree, as the site check boxes cascade over it.
        Assert.Equal(new[] { TestServer.Parking, config.AvailableChannels[3].Id }, yard.GetChildChannels());
        // Store is not among root's direct children, so it comes from deeper in the tree.
        Assert.Equal(new[] { "Office", "Yard", "Store" }, root.GetChildSecObjects().Select(s => s.Name));
    }

    [Fact]
    public void EachFailureStatusComesFromItsCause()
    {
        Assert.Equal(Status.IncorrectLogin, _server.LogIn("operator", TestServer.Md5Hash("wrong")).Result);
        Assert.Equal(Status.IncorrectLogin, _server.LogIn("nobody", TestServer.Md5Hash("")).Result);
        Assert.Equal(Status.MobileAccessDenied, _server.LogIn("mobile", TestServer.Md5Hash("mobile")).Result);

        Assert.Equal(Status.Ok, _server.LogIn("operator", TestServer.Md5Hash("operator")).Result);
        // Two operator sessions are allowed and the third log-in is refused; the second manager is
        // kept so that it can log out.
        var (second, _) = _server.LogIn("operator", TestServer.Md5Hash("operator"));
        Assert.Equal(Status.SessionLimitExcess, _server.LogIn("operator", TestServer.Md5Hash("operator")).Result);
        // Logging out frees a place.
        second.SendDeleteUserSession();
        // Deletion reaches the server asynchronously, so the test waits for the count to drop
        // before logging in again.
        TestServer.WaitUntil(() => _server.Server.Sessions.Count(s => s.Value.User.Login == "operator") == 1);
        Assert.Equal(Status.Ok, _server.LogIn("operator", TestServer.Md5Hash("operator")).Result);

        // FreePort hands back a port it has just stopped listening on, so nothing answers there.
        Assert.Equal(Status.ConnectionError, _server.LogIn("root", TestServer.Md5Hash(""), port: TestServer.FreePort()).Result);
    }

    [Fact]
    public void BannedHoursRefuseTheLogIn()
    {
        using var server = new TestServer(s =>
        {
            var night = s.Users.Single(u => u.Login == "night");
            night.BannedFromHour = DateTime.Now.Hour;
            // The ban runs from this hour to the next; % 24 turns hour 24 into 0.
            night.BannedToHour = (DateTime.Now.Hour + 1) % 24;
        });
        Assert.Equal(Status.SessionTimePeriodBan, server.LogIn("night", TestServer.Md5Hash("night")).Result);

        using var open = new TestServer(s =>
        {
            var night = s.Users.Single(u => u.Login == "night");
            night.BannedFromHour = (DateTime.Now.Hour + 1) % 24;
            // At 14 h the ban would run from 15 to 13, wrapping past midnight and leaving the
            // current hour out.
            night.BannedToHour = (DateTime.Now.Hour + 23) % 24;
        });
        Assert.Equal(Status.Ok, open.LogIn("night", TestServer.Md5Hash("night")).Result);
    }

    [Fact]
    public void ActiveDirectoryLogInSendsTheEncodedPassword()
    {
        // As Login.DoLogin builds it for the Active Directory user type.
        string encoded(string password) => System.Web.HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
        // The password travels as Base64 of its UTF-8 bytes, then URL-encoded, since Base64 may
        // hold +, / and =.
        Assert.Equal(Status.Ok, _server.LogIn("ivanov", encoded("secret"), "ActiveDirectory").Result);
        Assert.Equal(Status.IncorrectLogin, _server.LogIn("ivanov", encoded("other"), "ActiveDirectory").Result);
        // For this user, the MD5 form sent with the default Internal user type is refused.
        Assert.Equal(Status.IncorrectLogin, _server.LogIn("ivanov", TestServer.Md5Hash("secret")).Result);
    }

    [Fact]
    public void KeepAliveAndSessionDeletionReachTheServer()
    {
        var mgr = _server.LogInRoot();
        var session = _server.Server.Sessions.Values.Single();
        mgr.StartKeepAliveSessionTimer();
        TestServer.WaitUntil(() => session.KeepAlives >= 2);
        mgr.SendDeleteUserSession();
        TestServer.WaitUntil(() => _server.Server.Sessions.IsEmpty);
        int keepAlives = session.KeepAlives;
        Thread.Sleep(1500);
        // No keep-alive reaches the removed session in 1.5 s, which is longer than the 1 s period.
        Assert.Equal(keepAlives, session.KeepAlives);
    }

    [Fact]
    public void RelayStateGoesWithEveryRequest()
    {
        WebRequestFactory.RelayState = "abc+1";
        try
        {
            _server.LogInRoot();
        }
        finally
        {
            // RelayState is static, so it is cleared even if the log-in fails.
            WebRequestFactory.RelayState = null;
        }
        // The + is sent as %2B; left raw, a query reader would take it for a space.
        lock (_server.Server.RequestLog)
            Assert.Contains(_server.Server.RequestLog, r => r.StartsWith(StreamProtocol.ConfigPath) && r.EndsWith("RelayState=abc%2B1"));
    }

    /// <summary>The request PasswordEditControl sends, and what it reads of the answer.</summary>
    private string ChangePassword(string login, string domain, string oldPassword, string newPassword)
    {
        var request = (HttpWebRequest)WebRequestFactory.Create(
            $"http://127.0.0.1:{_server.Port}/cloud/json/user?login={login}&domain={domain}&password={TestServer.Md5Hash(oldPassword)}");
        request.Method = "PUT";
        // Backslashes are doubled before quotes are escaped; the other order would also double the
        // backslash just put before each quote and leave the quote bare in the JSON.
        using (var writer = new StreamWriter(request.GetRequestStream()))
            writer.Write(string.Format("{{ \"password\": \"{0}\"}}", newPassword.Replace("\\", "\\\\").Replace("\"", "\\\"")));
        using var reader = new StreamReader(request.GetResponse().GetResponseStream());
        return reader.ReadToEnd();
    }

    [Fact]
    public void PasswordChangeNeedsTheOldPassword()
    {
        // A wrong old password is refused, and the old one still logs in.
        Assert.Contains("\"isSuccess\":false", ChangePassword("admin", "cloud", "wrong", "new1"));
        // The log-in name admin@cloud reaches the account that the change addressed by login admin
        // and domain cloud.
        Assert.Equal(Status.Ok, _server.LogIn("admin@cloud", TestServer.Md5Hash("cloud")).Result);

        Assert.Contains("\"isSuccess\":true", ChangePassword("admin", "cloud", "cloud", "new1"));
        Assert.Equal(Status.IncorrectLogin, _server.LogIn("admin@cloud", TestServer.Md5Hash("cloud")).Result);
        Assert.Equal(Status.Ok, _server.LogIn("admin@cloud", TestServer.Md5Hash("new1")).Result);

        // Quotes, braces, commas and backslashes reach the server as typed.
        const string odd = "n\"e}w,\\2";
        Assert.Contains("\"isSuccess\":true", ChangePassword("admin", "cloud", "new1", odd));
        Assert.Equal(Status.Ok, _server.LogIn("admin@cloud", TestServer.Md5Hash(odd)).Result);
    }
}
