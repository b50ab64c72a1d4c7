/*
 * Drives the manager's archive calls against the test server and checks what comes back: fragment
 * lists for a time window, and the frames that reach a screen's queue. Playback is checked at a
 * speed, forward or back, one frame only, to the end of the recording, and after detaching. Times
 * are minutes from the server's start, so each expected time stamp can be named exactly.
 */
using BrirarelLib;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Utils;

namespace CameraView.Tests;

/// <summary>Archive as ChannelContainerManager.StartArchive and SetInitialArchiveBounds drive it.</summary>
public class ArchiveTests : LoggedInTests
{
    /// <summary>A time given in minutes from the server's start (its spans are set that way).</summary>
    private DateTime At(double minutes) => _server.Server.StartTime.AddMinutes(minutes);

    /// <summary>
    /// Turns the callback of GetArchiveFragments into a blocking call, failing the test if no
    /// answer comes within 5 s, and sorts the list with ArchiveFragment's own ordering so the
    /// asserts can index it.
    /// </summary>
    private List<ArchiveFragment> Fragments(Guid channel, DateTime from, DateTime to)
    {
        var done = new TaskCompletionSource<FragmentsList>();
        _mgr.GetArchiveFragments(channel, (s, a) => done.SetResult(a.Fragments), from, to);
        Assert.True(done.Task.Wait(5000));
        var fragments = done.Task.Result.Fragments;
        fragments.Sort();
        return fragments;
    }

    [Fact]
    public void FragmentsOverlappingARangeComeWhole()
    {
        // Entrance is recorded from -180 to -120 and from -60 to 0 minutes.
        Assert.Empty(Fragments(TestServer.Entrance, At(-200), At(-190)));
        Assert.Empty(Fragments(TestServer.Entrance, At(-110), At(-70)));
        var one = Assert.Single(Fragments(TestServer.Entrance, At(-170), At(-100)));
        Assert.Equal((At(-180), At(-120)), (one.FromTime, one.ToTime));
        // One bound is given in local time; the same two spans are still expected, and they come
        // back in UTC, as checked below.
        var two = Fragments(TestServer.Entrance, At(-190).ToLocalTime(), At(-30));
        Assert.Equal(new[] { (At(-180), At(-120)), (At(-60), At(0)) }, two.Select(f => (f.FromTime, f.ToTime)));
        // The same span keeps its Id from window to window; the timeline merges by it.
        Assert.Equal(one.Id, two[0].Id);
        Assert.NotEqual(two[0].Id, two[1].Id);
        Assert.Equal(DateTimeKind.Utc, two[0].FromTime.Kind);
        Assert.Empty(Fragments(TestServer.Hall, At(-600), At(0)));
    }

    private (Guid Screen, VideoSoundQueue Queue) StartArchive(DateTime start, double speed, bool isForward, bool oneFrameOnly)
    {
        var screen = Guid.NewGuid();
        var queue = new VideoSoundQueue();
        _mgr.GetFrameChannel(TestServer.Entrance).AttachVideoArchiveQueue(screen, queue, start, speed, isForward, oneFrameOnly, 640, 480, false, 0);
        _mgr.UpdateCamerasWithDelay();
        return (screen, queue);
    }

    [Fact]
    public void PlaybackRunsAtTheSpeedInEitherDirection()
    {
        var (_, forward) = StartArchive(At(-150), 2, true, false);
        var (_, backward) = StartArchive(At(-150), 1, false, false);
        TestServer.WaitUntil(() => forward.Count > 0);
        // Less than the 50 frames a screen's queue holds.
        Thread.Sleep(600);
        var ahead = TestServer.Drain(forward).Select(f => f.TimeStamp).ToList();
        var back = TestServer.Drain(backward).Select(f => f.TimeStamp).ToList();
        Assert.Equal(At(-150), ahead[0]);
        // Time stamps step by one frame of recording, 40 ms, whatever the speed; speed only sets
        // how often frames are sent: about every 20 ms at speed 2 and every 40 ms at speed 1, so
        // 600 ms gives roughly 30 frames ahead against 15 back.
        Assert.All(ahead.Zip(ahead.Skip(1)), p => Assert.Equal(40, (p.Second - p.First).TotalMilliseconds, 3));
        Assert.All(back.Zip(back.Skip(1)), p => Assert.Equal(-40, (p.Second - p.First).TotalMilliseconds, 3));
        // Twice the speed gives about twice the frames in the same time.
        Assert.InRange(ahead.Count, back.Count * 3 / 2, back.Count * 3);
    }

    [Fact]
    public void OneFrameOnlyGivesTheFrameAtTheTimeOrAfterTheGap()
    {
        var (_, recorded) = StartArchive(At(-150), 1, true, true);
        var (_, inGap) = StartArchive(At(-100), 1, true, true);
        var (_, inGapBack) = StartArchive(At(-100), 1, false, true);
        TestServer.WaitUntil(() => recorded.Count > 0 && inGap.Count > 0 && inGapBack.Count > 0);
        Thread.Sleep(300);
        // At -150, inside a span, the frame comes at its own time. At -100, in the gap, forward
        // play moves on to the next span's start at -60, and backward play to the earlier span's
        // end at -120.
        Assert.Equal(At(-150), Assert.Single(TestServer.Drain(recorded)).TimeStamp);
        Assert.Equal(At(-60), Assert.Single(TestServer.Drain(inGap)).TimeStamp);
        Assert.Equal(At(-120), Assert.Single(TestServer.Drain(inGapBack)).TimeStamp);
    }

    [Fact]
    public void EndOfRecordingGivesTheEndOfArchiveFrame()
    {
        // 0.02 minutes is 1.2 s before the recording ends: at 40 ms a frame that is 30 frames,
        // sent at 8 times speed, then the end-of-archive record, which carries no frame.
        var (_, queue) = StartArchive(At(-0.02), 8, true, false);
        var frames = new List<FrameInfo>();
        TestServer.WaitUntil(() =>
        {
            frames.AddRange(TestServer.Drain(queue));
            return frames.Count > 0 && frames[^1].EndOfArchive;
        });
        Assert.Equal(30, frames.Count(f => f.Frame != null));
        Assert.Null(frames[^1].Frame);
        Assert.True(frames[^1].TimeStamp >= At(0));
    }

    [Fact]
    public void DetachingStopsTheArchiveFeed()
    {
        var (screen, queue) = StartArchive(At(-150), 1, true, false);
        TestServer.WaitUntil(() => queue.Count > 0);
        _mgr.GetFrameChannel(TestServer.Entrance).FullDetachFromQueue(screen);
        // The server's open-stream count for Entrance falls to 0 only once the archive loop has
        // ended and closed its response, so this waits until the feed has really stopped.
        TestServer.WaitUntil(() => _server.Server.OpenStreams.GetValueOrDefault(TestServer.Entrance) == 0);
        queue.Clear();
        Thread.Sleep(300);
        // Frames that came before the stop were cleared; an empty queue 300 ms later shows nothing
        // was fed after detaching.
        Assert.Equal(0, queue.Count);
    }
}
