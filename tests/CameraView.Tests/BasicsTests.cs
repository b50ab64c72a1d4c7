/*
 * Checks library parts that need no server, each built directly, fed fixed input and compared with
 * values worked out by hand. PlatformDependentCreator.Instance and LibState.EnableH264 are
 * process-wide, and the assembly turns parallel test runs off: the type registration made here
 * stays for the rest of the run, and the H.264 switch is put back in a finally block.
 */
using BrirarelLib;
using BrirarelLib.Stat;
using BrirarelLib.Utils;

namespace CameraView.Tests;

public class BasicsTests
{
    [Fact]
    public void Md5FingerPrintMatchesKnownDigests()
    {
        // Md5Hash runs McMD5 over the UTF-8 bytes and reads FingerPrint, expected as lowercase
        // hex; the empty input is a message that is padding only.
        Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", TestServer.Md5Hash(""));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", TestServer.Md5Hash("abc"));
        // 62 bytes: the length no longer fits the first block, so padding takes a second one.
        Assert.Equal("d174ab98d277d9f5a5611c2c9f419d9f",
            TestServer.Md5Hash("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789"));
        Assert.Equal(Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("пароль"))).ToLowerInvariant(),
            TestServer.Md5Hash("пароль"));
    }

    [Fact]
    public void FrameQueueKeepsOrderDropsOldestWhenFullAndGivesDefaultWhenEmpty()
    {
        // Capacity 3 with four items: the oldest, a, is dropped rather than d being refused, which
        // leaves b, c, d in arrival order.
        var queue = new FrameQueue<string>(3);
        foreach (var item in new[] { "a", "b", "c", "d" }) queue.Enqueue(item);
        Assert.Equal(3, queue.Count);
        Assert.Equal(new[] { "b", "c", "d" }, TestServer.Drain(queue));
        Assert.Null(queue.Dequeue());
        queue.Enqueue("e");
        queue.Clear();
        Assert.Equal(0, queue.Count);
    }

    [Fact]
    public void FrameQueueTakesFramesFromManyThreads()
    {
        var queue = new VideoSoundQueue();
        // Counts of exactly 40 and then 0 show that no add or take made from pool threads is lost,
        // and that the queue holds at least 40 frames.
        Parallel.For(0, 40, i => queue.Enqueue(new BrirarelLib.BrirarelManagerFiles.FrameInfo()));
        Assert.Equal(40, queue.Count);
        Parallel.For(0, 40, i => queue.Dequeue());
        Assert.Equal(0, queue.Count);
    }

    [Fact]
    public void FlowStatisticsCoverOnlyTheWindowAndNeedEnoughRecentSamples()
    {
        var stat = new TickCountFlowStatistics(1000, 3);
        int now = Environment.TickCount;
        // Intervals 500, 600, 100, 200, 300: the first, 1200 ms back, falls out of the window.
        foreach (var tick in new[] { now - 1700, now - 1200, now - 600, now - 500, now - 300, now })
            stat.Add(tick);
        // The 600 ms interval stays though it starts 1200 ms back, so an interval counts by its
        // later tick: (600+100+200+300)/4 = 300, where keeping the 500 as well would give 340.
        Assert.Equal(300, stat.Avg, 3);
        Assert.Equal(600, stat.Max);
        Assert.Equal(100, stat.Min);
        Assert.True(stat.IsStatisticsActual(5000));

        var few = new TickCountFlowStatistics(1000, 3);
        few.Add(now - 100);
        few.Add(now);
        // Two fresh samples give just one interval, too few for actual figures even though the
        // last sample is at now.
        Assert.False(few.IsStatisticsActual(5000));

        var old = new TickCountFlowStatistics(60000, 1);
        old.Add(now - 20000);
        old.Add(now - 10000);
        // The newest sample is 10000 ms old, past the 5000 ms limit passed in, and that alone
        // makes the figures not actual.
        Assert.False(old.IsStatisticsActual(5000));
    }

    [Fact]
    public void SpsGivesThePictureSize()
    {
        // High profile 1920x1080 from x264: 1088 coded lines cropped to 1080, with emulation
        // prevention bytes.
        var hd = Convert.FromHexString("0000000167640028acd940780227e5c044000003000400000300083c60c658");
        var sps = H264SpsHelper.Read(hd);
        Assert.Equal((1920, 1080), (sps.Width, sps.Height));
        // Baseline profile 352x288, no cropping.
        sps = H264SpsHelper.Read(Convert.FromHexString("000000016742c00cd9016096c044000003000400000300083c50a920"));
        Assert.Equal((352, 288), (sps.Width, sps.Height));
        Assert.Throws<ArgumentException>(() => H264SpsHelper.Read(Convert.FromHexString("0000000165888400")));
    }

    [Fact]
    public void StartRegistersTheRealizationOfAnAbstractType()
    {
        // As App.Application_Startup registers the organisation behaviour and Login asks for it.
        PlatformDependentCreator.Instance.RegisterInterfaceRealization(typeof(System.IO.Stream), typeof(System.IO.MemoryStream));
        Assert.IsType<System.IO.MemoryStream>(PlatformDependentCreator.Instance.GetRealization<System.IO.Stream>());
        Assert.Throws<InvalidOperationException>(() => PlatformDependentCreator.Instance.GetRealization<System.IO.TextReader>());
        Assert.Throws<ArgumentException>(() =>
            PlatformDependentCreator.Instance.RegisterInterfaceRealization(typeof(System.IO.TextReader), typeof(System.IO.MemoryStream)));
    }

    [Fact]
    public void H264TimeStampsAreSimpleOrCorrectedAndQueuedOnceVideoStarted()
    {
        var t0 = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var simple = new H264TimeStamps(true);
        Assert.Equal(0, simple.GetSampleTime(t0, 1000));
        Assert.Equal(TimeSpan.FromSeconds(5).Ticks, simple.GetSampleTime(t0.AddSeconds(5), 1040));

        // Corrected times follow the clock when the camera jumps ahead, and never go back.
        var corrected = new H264TimeStamps(false);
        Assert.Equal(0, corrected.GetSampleTime(t0, 1000));
        // The clock jumps 5 s but the camera value rises by 40, and the result is 40 ms; next the
        // clock drops 6 s while the camera rises another 40, and the result is 41 ms, 1 ms past
        // the last value rather than 80.
        Assert.Equal(TimeSpan.FromMilliseconds(40).Ticks, corrected.GetSampleTime(t0.AddSeconds(5), 1040));
        Assert.Equal(TimeSpan.FromMilliseconds(41).Ticks, corrected.GetSampleTime(t0.AddSeconds(-1), 1080));
        Assert.Null(corrected.DequeueTimeStamp());

        corrected.SetVideoStarted();
        corrected.GetSampleTime(t0.AddSeconds(6), 1120);
        corrected.GetSampleTime(t0.AddSeconds(7), 1160);
        // Once video has started, each GetSampleTime call queues its wall-clock time, and the
        // times are read back first in, first out.
        Assert.Equal(t0.AddSeconds(6), corrected.DequeueTimeStamp());
        Assert.Equal(t0.AddSeconds(7), corrected.DequeueTimeStamp());
        Assert.Null(corrected.DequeueTimeStamp());
    }

    [Fact]
    public void H264IsAskedForOnlyWhenOfferedAllowedAndNotGivenUp()
    {
        var channel = new BrirarelLib.ConfigObjects.ChannelDescription { IsH264Available = true };
        try
        {
            // RequestH264 is true only while the channel offers H.264, the static switch is on and
            // the channel has not given H.264 up; a new ChannelDescription offers nothing.
            Assert.True(channel.RequestH264());
            // As ApplicationState.SaveSettings passes the settings' H.264 switch on.
            LibState.EnableH264 = false;
            Assert.False(channel.RequestH264());
            LibState.EnableH264 = true;
            // As ChannelContainer does when the H.264 displayer reports the stream unsupported.
            channel.DisableH264 = true;
            Assert.False(channel.RequestH264());
            Assert.False(new BrirarelLib.ConfigObjects.ChannelDescription().RequestH264());
        }
        finally
        {
            LibState.EnableH264 = true;
        }
    }
}
