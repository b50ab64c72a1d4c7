/*
 * PTZ tests go through the manager's PtzRequester, whose abilities and presets arrive
 * asynchronously, and check each command against the PtzState the server keeps per channel. Sound
 * tests attach or detach a sound queue on a FrameChannel and call ChangeId. They then watch the
 * sound queue, the live request count and, in the archive, the video time stamps across the stream
 * restart.
 */
using BrirarelLib;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.ConfigObjects;
using BrirarelLib.PTZ;
using BrirarelLib.Utils;
using VideoServer;

namespace CameraView.Tests;

public class PtzAndSoundTests : LoggedInTests
{
    /// <summary>The requester as ChannelContainer hands it to PtzControl.SetPtzRequester.</summary>
    private PtzRequester Requester(Guid channel)
    {
        var requester = _mgr.GetPtzRequester(channel);
        var got = new ManualResetEventSlim();
        // The handler only signals, and the wait below ignores its result: a channel that never
        // reports costs up to 2 s, and the caller reads whatever the requester then holds.
        requester.GotPtzCaps += (s, e) => got.Set();
        // The answer may come before the handler is added; PtzControl then reads the abilities directly.
        got.Wait(2000);
        return requester;
    }

    [Fact]
    public void AbilitiesAndPresetsOfAPtzChannel()
    {
        var ptz = Requester(TestServer.Parking);
        var caps = ptz.PtzCapabilities;
        Assert.True(caps.ZoomSupports && caps.ManualFocusSupports && caps.AutoFocusSupports && caps.MoveToSupports);
        // Stepped moves know only the four plain directions, while continuous moves include
        // diagonals such as RightDown and leave out Up.
        Assert.Equal(PanTiltDirection.Left | PanTiltDirection.Up | PanTiltDirection.Right | PanTiltDirection.Down, caps.SupportedMoveDirections);
        Assert.True(caps.SupportedContiniousMoveDirections.HasFlag(PanTiltDirection.RightDown));
        Assert.False(caps.SupportedContiniousMoveDirections.HasFlag(PanTiltDirection.Up));
        Assert.Equal(new[] { "Gate", "Lot" }, ptz.Presets);
    }

    [Fact]
    public void EachCommandChangesTheCameraAsAsked()
    {
        var ptz = Requester(TestServer.Parking);
        // While the server has no state for the channel, a new PtzState is checked, so the
        // predicates never get null.
        PtzState State() => _server.Server.Ptz.GetValueOrDefault(TestServer.Parking) ?? new PtzState();
        void Expect(Action command, Func<PtzState, bool> done)
        {
            // Commands reach the server asynchronously, so each one is polled for, and each check
            // starts from the state the command before left.
            command();
            TestServer.WaitUntil(() => done(State()));
        }

        // Move's first argument lands in Tilt and the second in Pan.
        Expect(() => ptz.Move(10, -10), s => s.Tilt == 10 && s.Pan == -10 && s.Moving);
        Expect(ptz.Stop, s => !s.Moving);
        Expect(() => ptz.Zoom(1), s => s.Zoom == 1);
        Expect(() => ptz.StartChangeFocus(-1), s => s.Focus == -1 && !s.AutoFocus);
        Expect(ptz.SetAutoFocus, s => s.AutoFocus);
        Expect(ptz.GoHome, s => s.Pan == 0 && s.Tilt == 0 && s.Zoom == 0);
        // Preset 1 sets pan 45 and tilt -10; the click below then adds 15 to pan and 11.25 to
        // tilt.
        Expect(() => ptz.GoToPreset(1), s => s.LastPreset == 1 && s.Pan == 45 && s.Tilt == -10);
        // A click at three quarters across and a quarter down turns right and up.
        Expect(() => ptz.MoveTo(0.75, 0.25), s => s.Pan == 60 && s.Tilt == 1.25);
    }

    [Fact]
    public void ChannelWithoutPtzHasNoAbilities()
    {
        var ptz = Requester(TestServer.Entrance);
        Assert.Null(ptz.PtzCapabilities);
        Assert.Empty(ptz.Presets);
        ptz.Move(10, 0);
        Thread.Sleep(200);
        // The move was not sent: the server never created state for this channel.
        Assert.False(_server.Server.Ptz.ContainsKey(TestServer.Entrance));
    }

    /// <summary>What ChannelContainer.SwitchSound asks of the library: the queue, then ChangeId.</summary>
    private static void SwitchSound(FrameChannel fc, Guid screen, FrameQueue<SoundFrameInfo> sound)
    {
        if (sound != null) fc.AttachSoundQueue(screen, sound);
        else fc.DetachSoundQueue(screen);
        // ChangeId alone makes the library ask for the stream again: no update call follows it in
        // the tests below, yet each switch adds one live request.
        fc.ChangeId();
    }

    [Fact]
    public void SwitchingSoundOnAndOffBringsAndEndsSoundLive()
    {
        // A full screen view, as ChannelContainerManager.StartCamera attaches it with sound off.
        var screen = Guid.NewGuid();
        var fc = _mgr.GetFrameChannel(TestServer.Entrance);
        var video = new VideoSoundQueue();
        var sound = new FrameQueue<SoundFrameInfo>(100);
        fc.AttachVideoQueue(screen, video, new FrameQueue<string>(10), 640, 480, true, 10);
        _mgr.UpdateCamerasWithDelay();
        TestServer.WaitUntil(() => video.Count > 0);

        SwitchSound(fc, screen, sound);
        TestServer.WaitUntil(() => sound.Count >= 3);
        var frame = sound.Dequeue();
        Assert.True(frame.Frame.Length > 0 && frame.Frame.Length % 2 == 0);
        // Frames hold 16-bit samples, hence an even length; one sample above 1000 shows sound
        // rather than silence.
        Assert.Contains(Enumerable.Range(0, frame.Frame.Length / 2), i => BitConverter.ToInt16(frame.Frame, i * 2) > 1000);

        SwitchSound(fc, screen, null);
        Thread.Sleep(200);
        sound.Clear();
        Thread.Sleep(300);
        Assert.Equal(0, sound.Count);
        // Three requests: the first video request, sound on, and sound off.
        TestServer.WaitUntil(() => _server.Server.LiveRequests.GetValueOrDefault(TestServer.Entrance) == 3);
    }

    [Fact]
    public void SwitchingSoundInTheArchiveGoesOnFromTheLastFrame()
    {
        // As ChannelContainerManager.StartArchive attaches a screen with sound off.
        var screen = Guid.NewGuid();
        var fc = _mgr.GetFrameChannel(TestServer.Entrance);
        // Room for every frame of the run.
        var video = new FrameQueue<FrameInfo>(1000);
        var sound = new FrameQueue<SoundFrameInfo>(100);
        var start = _server.Server.StartTime.AddMinutes(-150);
        // The start lies 150 minutes before the server started, and the first frame must carry
        // exactly that time.
        fc.AttachVideoArchiveQueue(screen, video, start, 1, true, false, 640, 480, false, 0);
        _mgr.UpdateCamerasWithDelay();
        TestServer.WaitUntil(() => video.Count >= 10);

        SwitchSound(fc, screen, sound);
        TestServer.WaitUntil(() => sound.Count >= 3);
        var times = TestServer.Drain(video).Select(f => f.TimeStamp).ToList();
        Assert.Equal(start, times[0]);
        Assert.True(times.Count > 15, "playback did not go on");
        // The restarted stream begins at the last frame it gave: no step back.
        Assert.All(times.Zip(times.Skip(1)), p => Assert.True(p.Second >= p.First));
        // Sound after the restart is stamped later than the start, not back at it.
        Assert.True(sound.Dequeue().TimeStamp > start);
    }

    [Fact]
    public void ChannelWithoutSoundSendsNone()
    {
        var screen = Guid.NewGuid();
        var fc = _mgr.GetFrameChannel(TestServer.Hall);
        var video = new VideoSoundQueue();
        var sound = new FrameQueue<SoundFrameInfo>(100);
        fc.AttachVideoQueue(screen, video, new FrameQueue<string>(10), 640, 480, true, 10);
        // The sound queue is attached before the first update, so no ChangeId is needed; ten video
        // frames with no sound show that the channel sends none.
        fc.AttachSoundQueue(screen, sound);
        _mgr.UpdateCameras();
        TestServer.WaitUntil(() => video.Count >= 10);
        Assert.Equal(0, sound.Count);
    }
}
