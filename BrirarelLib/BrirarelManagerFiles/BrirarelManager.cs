/*
 * Holds one session with a video server and is the shared entry point for the other request types.
 * GetConfigAsync logs in. Its answer sets the base address, session id, keep-alive period and
 * ServerConfig before ConfigLoadedEvent is raised. Every later request goes through SendRequest
 * and GetUrl, which add that session id, so log-in has to come first. Frame channels are created
 * on demand and kept by channel id. The update methods and SendDeleteUserSession go over all of
 * them, guarded by a lock on the dictionary. All answers are handled on callback threads, not on
 * the caller's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using BrirarelLib.ConfigObjects;
using BrirarelLib.PTZ;
using BrirarelLib.Utils;

namespace BrirarelLib.BrirarelManagerFiles
{
    /// <summary>
    /// The session with one video server: log-in and configuration, keep-alive and log-out, and
    /// the frame channels, archive fragments and PTZ requesters of its channels.
    /// </summary>
    public class BrirarelManager
    {
        private const int UpdateDelayMs = 500;

        /// <summary>
        /// One frame channel per channel id, kept for the whole session; the dictionary also serves
        /// as the lock for the delayed-update timer.
        /// </summary>
        private readonly Dictionary<Guid, FrameChannel> _frameChannels = new Dictionary<Guid, FrameChannel>();
        private string _baseUrl;
        private string _sessionId;
        /// <summary>
        /// Stays at 10 seconds until a successful log-in answer replaces it.
        /// </summary>
        private int _keepAliveMs = 10000;
        private Timer _keepAliveTimer;
        private Timer _delayedUpdateTimer;

        public event ConfigLoadedEventHandler ConfigLoadedEvent;

        public ServerConfig ServerConfig { get; private set; }

        public void GetConfigAsync(string host, string port, string login, string organisation, string passwordHash,
                                   int networkId, string scheme, string userType)
        {
            _baseUrl = scheme + "://" + host + ":" + port;
            // The password comes ready for the query: an MD5 fingerprint, or URL-encoded Base64 for
            // Active Directory.
            string query = "login=" + Uri.EscapeDataString(login ?? "") + "&organisation=" + Uri.EscapeDataString(organisation ?? "")
                           + "&password=" + passwordHash + "&networkid=" + networkId + "&usertype=" + Uri.EscapeDataString(userType);
            // A transport failure is reported as ConnectionError, the same status as an answer
            // that cannot be read.
            SendRequest(StreamProtocol.ConfigPath, query, OnConfigAnswer,
                        e => RaiseConfigLoaded(ConfigLoadedEventArgs.StatusResult.ConnectionError));
        }

        private void OnConfigAnswer(string answer)
        {
            try
            {
                var config = XElement.Parse(answer);
                // The Status attribute must match an enum member name exactly (case-sensitive); an
                // unknown or missing value throws and ends up as ConnectionError below.
                var status = (ConfigLoadedEventArgs.StatusResult)Enum.Parse(
                    typeof(ConfigLoadedEventArgs.StatusResult), (string)config.Attribute("Status"), false);
                if (status == ConfigLoadedEventArgs.StatusResult.Ok)
                {
                    _sessionId = (string)config.Attribute("Session");
                    // The server gives seconds; for example KeepAliveSeconds="30" becomes 30000
                    // ms, and an absent attribute gives 10000 ms.
                    _keepAliveMs = ((int?)config.Attribute("KeepAliveSeconds") ?? 10) * 1000;
                    ServerConfig = ServerConfig.FromXml(config);
                }
                // Raised for every parsed status, so a failed log-in status such as IncorrectLogin
                // reaches the handler with the session fields left unchanged.
                RaiseConfigLoaded(status);
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
                RaiseConfigLoaded(ConfigLoadedEventArgs.StatusResult.ConnectionError);
            }
        }

        private void RaiseConfigLoaded(ConfigLoadedEventArgs.StatusResult status)
        {
            if (ConfigLoadedEvent != null)
                ConfigLoadedEvent(this, new ConfigLoadedEventArgs { Result = status });
        }

        /// <summary>
        /// The period is read when the timer is made, so call this after the config answer to use
        /// the server's value. Calling it again replaces the running timer instead of adding a
        /// second one.
        /// </summary>
        public void StartKeepAliveSessionTimer()
        {
            if (_keepAliveTimer != null) _keepAliveTimer.Dispose();
            // Keep-alive answers are ignored and failures only logged, because both callbacks are
            // null.
            _keepAliveTimer = new Timer(o => SendRequest(StreamProtocol.KeepAlivePath, "", null, null),
                                        null, _keepAliveMs, _keepAliveMs);
        }

        /// <summary>
        /// Ends the session: the keep-alive and every stream stop, and the server deletes the session.
        /// </summary>
        public void SendDeleteUserSession()
        {
            // Disposing first and clearing the field keeps a later StartKeepAliveSessionTimer from
            // disposing the same timer twice.
            if (_keepAliveTimer != null) _keepAliveTimer.Dispose();
            _keepAliveTimer = null;
            lock (_frameChannels)
            {
                foreach (var frameChannel in _frameChannels.Values)
                    frameChannel.Stop();
            }
            // The logout is sent only if a log-in succeeded; channels stay in the dictionary,
            // stopped.
            if (_sessionId != null)
                SendRequest(StreamProtocol.LogoutPath, "", null, null);
        }

        public FrameChannel GetFrameChannel(Guid channelId)
        {
            lock (_frameChannels)
            {
                FrameChannel frameChannel;
                if (!_frameChannels.TryGetValue(channelId, out frameChannel))
                {
                    // The description is null when the config is not loaded yet or the id is not
                    // among the available channels; FrameChannel then asks for MJPEG.
                    var description = ServerConfig == null ? null : ServerConfig.AvailableChannels.FirstOrDefault(c => c.Id == channelId);
                    frameChannel = new FrameChannel(this, channelId, description);
                    _frameChannels.Add(channelId, frameChannel);
                }
                return frameChannel;
            }
        }

        /// <summary>
        /// Starts, restarts or stops each channel's streams to match the screens attached to it.
        /// </summary>
        public void UpdateCameras()
        {
            FrameChannel[] frameChannels;
            // Each channel is updated from a snapshot and outside this lock, so GetFrameChannel is
            // not held up while streams restart.
            lock (_frameChannels) frameChannels = _frameChannels.Values.ToArray();
            foreach (var frameChannel in frameChannels)
                frameChannel.Update();
        }

        /// <summary>
        /// Updates once, a moment after the first of a burst of calls.
        /// </summary>
        public void UpdateCamerasWithDelay()
        {
            lock (_frameChannels)
            {
                // While a delayed update is pending, further calls add nothing; that pending
                // update covers them.
                if (_delayedUpdateTimer != null) return;
                // The timer is made stopped and armed only once stored in the field, so the
                // callback always finds the field set when it disposes and clears it.
                _delayedUpdateTimer = new Timer(o =>
                    {
                        lock (_frameChannels)
                        {
                            _delayedUpdateTimer.Dispose();
                            _delayedUpdateTimer = null;
                        }
                        // The update runs after the field is cleared, so a call arriving during it
                        // schedules one more update.
                        UpdateCameras();
                    }, null, Timeout.Infinite, Timeout.Infinite);
                _delayedUpdateTimer.Change(UpdateDelayMs, Timeout.Infinite);
            }
        }

        public void UpdateFpsOnAllCamers(int fps)
        {
            lock (_frameChannels)
            {
                foreach (var frameChannel in _frameChannels.Values)
                    frameChannel.SetFrameRate(fps);
            }
            // A new rate changes the live queries, so the update restarts those live streams.
            UpdateCameras();
        }

        public void GetArchiveFragments(Guid channelId, EventHandler<GotArchiveFragmentsEventArgs> handler,
                                        DateTime fromTime, DateTime toTime)
        {
            // Failures, including a malformed answer that throws inside the answer handler, are
            // only logged, and the handler is then never called.
            SendRequest(StreamProtocol.FragmentsPath,
                        "channel=" + channelId + "&from=" + StreamProtocol.FormatTime(fromTime) + "&to=" + StreamProtocol.FormatTime(toTime),
                        answer =>
                            {
                                var fragments = new FragmentsList();
                                fragments.Fragments.AddRange(XElement.Parse(answer).Elements("Fragment").Select(ArchiveFragment.FromXml));
                                if (handler != null)
                                    handler(this, new GotArchiveFragmentsEventArgs { Fragments = fragments });
                            }, null);
        }

        public PtzRequester GetPtzRequester(Guid channelId)
        {
            return new PtzRequester(this, channelId);
        }

        /// <summary>
        /// The address of a request of this session: path, session id and the query.
        /// </summary>
        internal string GetUrl(string path, string query)
        {
            // For example, path P and query "a=1" give base + P + "?session=S&a=1"; before log-in
            // the session id is null and the value is empty.
            return _baseUrl + path + "?session=" + _sessionId + (query.Length > 0 ? "&" + query : "");
        }

        /// <summary>
        /// Sends a GET request and hands the answer text to onAnswer, or the failure to onError
        /// (logged when there is none).
        /// </summary>
        internal void SendRequest(string path, string query, Action<string> onAnswer, Action<Exception> onError)
        {
            try
            {
                var request = WebRequestFactory.Create(GetUrl(path, query));
                // The answer is read whole as text before onAnswer runs, so this suits short
                // replies, not streams.
                request.BeginGetResponse(ar =>
                    {
                        try
                        {
                            string answer;
                            using (var response = request.EndGetResponse(ar))
                            using (var reader = new StreamReader(response.GetResponseStream()))
                                answer = reader.ReadToEnd();
                            if (onAnswer != null) onAnswer(answer);
                        }
                        catch (Exception e)
                        {
                            // This also catches exceptions thrown by onAnswer itself, which go to
                            // onError as if the request had failed.
                            ReportError(e, onError);
                        }
                    }, null);
            }
            catch (Exception e)
            {
                // Failures while the request is being created or started take the same path as
                // failures in the callback.
                ReportError(e, onError);
            }
        }

        private static void ReportError(Exception e, Action<Exception> onError)
        {
            if (onError != null) onError(e);
            else SLogger.LogException(e);
        }
    }
}
