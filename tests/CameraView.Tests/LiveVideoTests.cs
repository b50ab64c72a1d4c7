/*
 * Screens attach video and event queues to the FrameChannel that the manager keeps per channel,
 * and UpdateCameras or UpdateCamerasWithDelay then opens, changes or closes the one server stream
 * behind them. The tests read frames back from the queues and count, on the server side, open
 * streams, live requests and logged request paths. They poll with TestServer.WaitUntil because
 * frames and requests arrive on other threads.
 */
using BrirarelLib;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Utils;

namespace CameraView.Tests;

/// <summary>Screens attached as ChannelContainerManager.StartCamera attaches a ChannelContainer.</summary>
public class LiveVideoTests : LoggedInTests
{
    /// <summary>
    /// GetValueOrDefault gives 0 for a channel the server has not seen.
    /// </summary>
    private int OpenStreams(Guid channel) => _server.Server.OpenStreams.GetValueOrDefault(channel);
    private int LiveRequests(Guid channel) => _server.Server.LiveRequests.GetValueOrDefault(channel);

    private string LastVideoRequest()
    {
        // Last throws if no video request was logged, so call this only after one was made.
        lock (_server.Server.RequestLog) return _server.Server.RequestLog.Last(r => r.StartsWith(StreamProtocol.VideoPath));
    }

    [Fact]
    public void OneStreamServesTwoScreensUntilBothDetach()
    {
        var fc = _mgr.GetFrameChannel(TestServer.Entrance);
        Assert.Same(fc, _mgr.GetFrameChannel(TestServer.Entrance));
        Guid tile = Guid.NewGuid(), full = Guid.NewGuid();
        FrameQueue<FrameInfo> tileQueue = new VideoSoundQueue(), fullQueue = new VideoSoundQueue();
        fc.AttachVideoQueue(tile, tileQueue, new FrameQueue<string>(10), 320, 240, false, 10);
        fc.AttachVideoQueue(full, fullQueue, new FrameQueue<string>(10), 1280, 720, true, 10);
        // A burst of delayed updates asks for the stream once.
        _mgr.UpdateCamerasWithDelay();
        _mgr.UpdateCamerasWithDelay();
        TestServer.WaitUntil(() => tileQueue.Count > 2 && fullQueue.Count > 2);
        Assert.Equal(1, LiveRequests(TestServer.Entrance));
        // With an unlimited screen attached, the request asks for fps=0 and for the larger of the
        // two sizes.
        Assert.Contains("width=1280&height=720&fps=0&codec=mjpeg", LastVideoRequest());
        var frame = fullQueue.Dequeue();
        Assert.True(frame.IsMjpegFrame() && !frame.EndOfArchive);
        Assert.InRange(frame.TimeStamp, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow);

        fc.FullDetachFromQueue(tile);
        _mgr.UpdateCameras();
        // The sleep lets frames already in flight land before the clear; the 300 ms after it must
        // bring none to the detached queue while the other queue keeps filling.
        Thread.Sleep(200);
        tileQueue.Clear();
        Thread.Sleep(300);
        Assert.Equal(0, tileQueue.Count);
        Assert.True(fullQueue.Count > 0);

        fc.FullDetachFromQueue(full);
        _mgr.UpdateCameras();
        TestServer.WaitUntil(() => OpenStreams(TestServer.Entrance) == 0);
        // Detaching the last screen closes the stream without a new request; the wait covers the
        // server noticing the close late.
        Assert.Equal(1, LiveRequests(TestServer.Entrance));
    }

    [Fact]
    public void GridScreensKeepTheirFrameRateLimit()
    {
        var fc = _mgr.GetFrameChannel(TestServer.Entrance);
        FrameQueue<FrameInfo> limited = new VideoSoundQueue(), full = new VideoSoundQueue();
        fc.AttachVideoQueue(Guid.NewGuid(), limited, new FrameQueue<string>(10), 320, 240, false, 5);
        fc.AttachVideoQueue(Guid.NewGuid(), full, new FrameQueue<string>(10), 320, 240, true, 5);
        _mgr.UpdateCameras();
        // The limit is applied per queue: the unlimited queue reaches 40 frames while the 5 fps
        // queue keeps only frames whose time stamps are at least 1000/5 = 200 ms apart.
        TestServer.WaitUntil(() => full.Count >= 40);
        var times = TestServer.Drain(limited).Select(f => f.TimeStamp).ToList();
        Assert.InRange(times.Count, 5, 11);
        Assert.All(times.Zip(times.Skip(1)), p => Assert.True((p.Second - p.First).TotalMilliseconds >= 200));
    }

    [Fact]
    public void RecordingStateReachesTheEventQueue()
    {
        var recording = new FrameQueue<string>(10);
        var notRecording = new FrameQueue<string>(10);
        _mgr.GetFrameChannel(TestServer.Entrance).AttachVideoQueue(Guid.NewGuid(), new VideoSoundQueue(), recording, 320, 240, false, 10);
        _mgr.GetFrameChannel(TestServer.Hall).AttachVideoQueue(Guid.NewGuid(), new VideoSoundQueue(), notRecording, 320, 240, false, 10);
        _mgr.UpdateCameras();
        TestServer.WaitUntil(() => recording.Count > 0 && notRecording.Count > 0);
        // The third attach argument is the event queue, and its first message is the channel's
        // archive recording state.
        Assert.Equal("<ArchiveRecState>On</ArchiveRecState>", recording.Dequeue());
        Assert.Equal("<ArchiveRecState>Off</ArchiveRecState>", notRecording.Dequeue());
    }

    [Fact]
    public void StreamIsAskedForAgainOnlyWhenSomethingChanged()
    {
        var fc = _mgr.GetFrameChannel(TestServer.Entrance);
        var screen = Guid.NewGuid();
        fc.AttachVideoQueue(screen, new VideoSoundQueue(), new FrameQueue<string>(10), 320, 240, false, 10);
        _mgr.UpdateCameras();
        _mgr.UpdateCameras();
        // Two updates with nothing changed make one request.
        TestServer.WaitUntil(() => LiveRequests(TestServer.Entrance) == 1);

        // ChangeId, a new screen size and a new rate each make exactly one more request, and the
        // size and rate appear in its query.
        fc.ChangeId();
        _mgr.UpdateCameras();
        TestServer.WaitUntil(() => LiveRequests(TestServer.Entrance) == 2);

        fc.UpdateVideoResolution(screen, 640, 480);
        _mgr.UpdateCameras();
        TestServer.WaitUntil(() => LiveRequests(TestServer.Entrance) == 3);
        Assert.Contains("width=640&height=480&fps=10", LastVideoRequest());

        _mgr.UpdateFpsOnAllCamers(3);
        TestServer.WaitUntil(() => LiveRequests(TestServer.Entrance) == 4);
        Assert.Contains("fps=3&", LastVideoRequest());
        // After three re-requests only the newest stream is left open.
        TestServer.WaitUntil(() => OpenStreams(TestServer.Entrance) == 1);
    }

    [Fact]
    public void BufferStatisticsFollowTheFrames()
    {
        var fc = _mgr.GetFrameChannel(TestServer.Entrance);
        var screen = Guid.NewGuid();
        var queue = new VideoSoundQueue();
        Assert.Null(fc.GetBuffer(screen));
        fc.AttachVideoQueue(screen, queue, new FrameQueue<string>(10), 320, 240, false, 10);
        _mgr.UpdateCameras();
        TestServer.WaitUntil(() => queue.Count >= 10);
        var buffer = fc.GetBuffer(screen);
        // The figures are read after at least 10 frames, so the averages cover several intervals;
        // arrival gaps get wider bounds than time-stamp gaps.
        buffer.UpdateStat();
        // 10 frames a second: 100 ms between time stamps, about that between arrivals.
        Assert.InRange(buffer.GetFrameAverageDelay(), 95, 125);
        Assert.InRange(buffer.GetFrameMinDelay(), 95, buffer.GetFrameaxDelay());
        Assert.InRange(buffer.GetReceiveAverageDelay(), 50, 200);
        Assert.InRange(buffer.GetBufferAverageDelay(), 0, 1000);
    }
}
