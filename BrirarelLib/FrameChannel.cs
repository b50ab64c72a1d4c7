/*
 * Matches one channel's server streams to the screens attached to it and routes each incoming
 * record to the right queues. Attach and detach calls only change the screen table. Update, called
 * through the manager, starts, restarts or stops streams to match. Every stream calls Dispatch for
 * each record it reads, and Dispatch delivers the record only to screens served by that exact
 * stream object, so a replaced stream's late records go nowhere. The screen table, sound queues,
 * live stream and id-change flag all share the lock on _screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.ConfigObjects;
using BrirarelLib.Stat;
using BrirarelLib.Utils;

namespace BrirarelLib
{
    /// <summary>
    /// The frames of one channel for every screen attached to it. One live stream serves all live
    /// screens (largest size, highest rate asked); each archive screen has a stream of its own.
    /// BrirarelManager.UpdateCameras makes the streams match the screens.
    /// </summary>
    public class FrameChannel
    {
        /// <summary>
        /// Per-screen state: where its frames go, what it asked for, and the rate-limiting and
        /// resume point shared by Dispatch and Update.
        /// </summary>
        private class Screen
        {
            public FrameQueue<FrameInfo> VideoQueue;
            public FrameQueue<string> EventQueue;
            public int Width;
            public int Height;
            /// <summary>
            /// A full-quality screen is never rate-limited and makes the live request ask for fps
            /// 0.
            /// </summary>
            public bool FullQuality;
            /// <summary>
            /// Zero or less turns off rate limiting for the screen in Dispatch.
            /// </summary>
            public int FrameRate;
            /// <summary>
            /// DateTime.MinValue until the first frame is delivered; Update uses it as an archive
            /// resume point.
            /// </summary>
            public DateTime LastTimeStamp;
            public readonly FrameBuffer Buffer = new FrameBuffer();
            // Archive screens only.
            public bool IsArchive;
            public DateTime ArchiveFrom;
            public string ArchiveQuery;
            /// <summary>
            /// Null until Update starts a stream for the screen, and again after it is stopped.
            /// </summary>
            public FrameStream ArchiveStream;
        }

        private readonly BrirarelManager _manager;
        private readonly Guid _channelId;
        private readonly ChannelDescription _description;
        private readonly Dictionary<Guid, Screen> _screens = new Dictionary<Guid, Screen>();
        /// <summary>
        /// Kept apart from the screens, so sound can be attached or detached without touching
        /// video; guarded by the _screens lock.
        /// </summary>
        private readonly Dictionary<Guid, FrameQueue<SoundFrameInfo>> _soundQueues = new Dictionary<Guid, FrameQueue<SoundFrameInfo>>();
        private FrameStream _liveStream;
        /// <summary>
        /// Set by ChangeId and cleared by the next Update, which then restarts every stream once.
        /// </summary>
        private bool _idChanged;

        internal FrameChannel(BrirarelManager manager, Guid channelId, ChannelDescription description)
        {
            _manager = manager;
            _channelId = channelId;
            _description = description;
        }

        public void AttachVideoQueue(Guid screenId, FrameQueue<FrameInfo> videoQueue, FrameQueue<string> eventQueue,
                                     int width, int height, bool fullQuality, int frameRate)
        {
            // Attaching only records the screen; no stream starts until the next Update.
            Attach(screenId, new Screen
                {
                    VideoQueue = videoQueue, EventQueue = eventQueue, Width = width, Height = height,
                    FullQuality = fullQuality, FrameRate = frameRate
                });
        }

        public void AttachVideoArchiveQueue(Guid screenId, FrameQueue<FrameInfo> videoQueue, DateTime startTime,
                                            double speed, bool isForward, bool oneFrameOnly, int width, int height,
                                            bool fullQuality, int frameRate)
        {
            // With the invariant culture, a speed of 1.5 is always written "1.5", never "1,5".
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            Attach(screenId, new Screen
                {
                    VideoQueue = videoQueue, Width = width, Height = height, FullQuality = fullQuality, FrameRate = frameRate,
                    IsArchive = true, ArchiveFrom = startTime,
                    ArchiveQuery = "&speed=" + speed.ToString(ci)
                                   + "&forward=" + (isForward ? 1 : 0) + "&oneframe=" + (oneFrameOnly ? 1 : 0)
                });
        }

        /// <summary>
        /// Replacing a screen stops its old archive stream first; the new entry no longer points to
        /// that stream, so nothing else would stop it.
        /// </summary>
        private void Attach(Guid screenId, Screen screen)
        {
            lock (_screens)
            {
                StopArchiveStream(screenId);
                _screens[screenId] = screen;
            }
        }

        public void AttachSoundQueue(Guid screenId, FrameQueue<SoundFrameInfo> soundQueue)
        {
            lock (_screens) _soundQueues[screenId] = soundQueue;
        }

        public void DetachSoundQueue(Guid screenId)
        {
            lock (_screens) _soundQueues.Remove(screenId);
        }

        /// <summary>
        /// The screen gets nothing more from this channel: video, events, sound, archive.
        /// </summary>
        public void FullDetachFromQueue(Guid screenId)
        {
            lock (_screens)
            {
                StopArchiveStream(screenId);
                _screens.Remove(screenId);
                _soundQueues.Remove(screenId);
            }
        }

        /// <summary>
        /// Takes effect only at the next Update: the live query changes and its stream restarts,
        /// while a running archive stream keeps its old size until it is restarted.
        /// </summary>
        public void UpdateVideoResolution(Guid screenId, int width, int height)
        {
            lock (_screens)
            {
                Screen screen;
                if (!_screens.TryGetValue(screenId, out screen)) return;
                screen.Width = width;
                screen.Height = height;
            }
        }

        /// <summary>
        /// The channel's streams are asked for anew at the next update, a moment later, with what
        /// the channel wants then (sound on or off); archive streams go on from their last frame.
        /// </summary>
        public void ChangeId()
        {
            // Set under the lock because Update reads and clears it under the same lock.
            lock (_screens) _idChanged = true;
            _manager.UpdateCamerasWithDelay();
        }

        /// <summary>
        /// Null when the screen is not attached to this channel.
        /// </summary>
        public FrameBuffer GetBuffer(Guid screenId)
        {
            lock (_screens)
            {
                Screen screen;
                return _screens.TryGetValue(screenId, out screen) ? screen.Buffer : null;
            }
        }

        /// <summary>
        /// Archive screens and full-quality screens keep their own rate.
        /// </summary>
        internal void SetFrameRate(int fps)
        {
            lock (_screens)
            {
                foreach (var screen in _screens.Values.Where(s => !s.IsArchive && !s.FullQuality))
                    screen.FrameRate = fps;
            }
        }

        /// <summary>
        /// Archive screens without a stream get one. After ChangeId, every archive stream and the
        /// live stream are requested anew. The live stream is restarted only when its query
        /// changes.
        /// </summary>
        internal void Update()
        {
            lock (_screens)
            {
                // The loop changes screen fields only, not the dictionary, so enumerating it while
                // starting streams is allowed.
                foreach (var pair in _screens.Where(p => p.Value.IsArchive && (p.Value.ArchiveStream == null || _idChanged)))
                {
                    var screen = pair.Value;
                    // A running stream asked for anew goes on from the last frame it gave.
                    if (screen.ArchiveStream != null && screen.LastTimeStamp != DateTime.MinValue)
                        screen.ArchiveFrom = screen.LastTimeStamp;
                    StopArchiveStream(pair.Key);
                    // Sound is asked for per archive screen, only while that screen has a sound
                    // queue attached.
                    screen.ArchiveStream = StartStream(StreamProtocol.ArchivePath, "from=" + StreamProtocol.FormatTime(screen.ArchiveFrom)
                        + screen.ArchiveQuery + "&width=" + screen.Width + "&height=" + screen.Height
                        + "&sound=" + (_soundQueues.ContainsKey(pair.Key) ? 1 : 0));
                }
                // Captured before clearing so the live check below still sees a pending id change.
                bool idChanged = _idChanged;
                _idChanged = false;

                var live = _screens.Where(p => !p.Value.IsArchive).ToList();
                // No live screens left, so the shared live stream is stopped.
                if (live.Count == 0)
                {
                    StopLiveStream();
                    return;
                }
                // For example, live screens 640x480 at 5 fps and 1280x720 at 10 fps give
                // width=1280&height=720&fps=10; if either is full quality, fps=0.
                string query = "width=" + live.Max(p => p.Value.Width) + "&height=" + live.Max(p => p.Value.Height)
                               + "&fps=" + (live.Any(p => p.Value.FullQuality) ? 0 : live.Max(p => p.Value.FrameRate))
                               + "&codec=" + (_description != null && _description.RequestH264() ? "h264" : "mjpeg")
                               + "&sound=" + (live.Any(p => _soundQueues.ContainsKey(p.Key)) ? 1 : 0);
                // Comparing the whole query string avoids restarting the stream when nothing asked
                // for has changed.
                if (_liveStream != null && _liveStream.Query == query && !idChanged) return;
                StopLiveStream();
                _liveStream = StartStream(StreamProtocol.VideoPath, query);
            }
        }

        /// <summary>
        /// Screens stay attached, so a later Update starts their streams again.
        /// </summary>
        internal void Stop()
        {
            lock (_screens)
            {
                StopLiveStream();
                foreach (var screenId in _screens.Keys.ToList())
                    StopArchiveStream(screenId);
            }
        }

        private FrameStream StartStream(string path, string query)
        {
            var stream = new FrameStream(this, query);
            // The stream keeps the query without the channel part, which is the form Update
            // compares against.
            stream.Start(_manager.GetUrl(path, "channel=" + _channelId + "&" + query));
            return stream;
        }

        private void StopLiveStream()
        {
            if (_liveStream != null) _liveStream.Stop();
            _liveStream = null;
        }

        /// <summary>
        /// Callers hold the _screens lock; an unknown id is ignored.
        /// </summary>
        private void StopArchiveStream(Guid screenId)
        {
            Screen screen;
            if (_screens.TryGetValue(screenId, out screen) && screen.ArchiveStream != null)
            {
                screen.ArchiveStream.Stop();
                screen.ArchiveStream = null;
            }
        }

        /// <summary>
        /// Hands a record of a stream to the screens that stream serves.
        /// </summary>
        internal void Dispatch(FrameStream source, byte kind, DateTime timeStamp, byte[] payload)
        {
            // Holding the lock means records are not delivered while Update swaps streams.
            lock (_screens)
            {
                foreach (var pair in _screens)
                {
                    var screen = pair.Value;
                    // A record from any stream other than the one serving this screen is dropped,
                    // including those from a stream that was just stopped.
                    if (screen.IsArchive ? screen.ArchiveStream != source : _liveStream != source) continue;

                    if (kind == StreamProtocol.JpegFrame || kind == StreamProtocol.H264Frame)
                    {
                        // With FrameRate 5 the gap is 200 ms: a frame 150 ms after the last one
                        // delivered is skipped. Abs also throttles archive playing backward.
                        if (!screen.FullQuality && screen.FrameRate > 0 &&
                            Math.Abs((timeStamp - screen.LastTimeStamp).TotalMilliseconds) < 1000.0 / screen.FrameRate)
                            continue;
                        screen.LastTimeStamp = timeStamp;
                        // Only delivered frames are counted by the buffer, not skipped ones.
                        screen.Buffer.FrameReceived(timeStamp);
                        screen.VideoQueue.Enqueue(new FrameInfo { Frame = payload, TimeStamp = timeStamp });
                    }
                    else if (kind == StreamProtocol.EndOfArchive)
                    {
                        // The marker has no picture and does not change LastTimeStamp.
                        screen.VideoQueue.Enqueue(new FrameInfo { TimeStamp = timeStamp, EndOfArchive = true });
                    }
                    else if (kind == StreamProtocol.InfoText && screen.EventQueue != null)
                    {
                        // Only screens given an event queue receive text; archive screens never
                        // have one.
                        screen.EventQueue.Enqueue(Encoding.UTF8.GetString(payload, 0, payload.Length));
                    }
                    else if (kind == StreamProtocol.SoundFrame && _soundQueues.ContainsKey(pair.Key))
                    {
                        // Sound follows the same stream match as video, so each screen hears only
                        // the stream it watches.
                        _soundQueues[pair.Key].Enqueue(new SoundFrameInfo { Frame = payload, TimeStamp = timeStamp });
                    }
                }
            }
        }
    }
}
