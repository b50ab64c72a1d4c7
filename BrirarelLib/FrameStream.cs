using System;
using System.Net;
using System.Threading;
using BrirarelLib.Utils;

namespace BrirarelLib
{
    /// <summary>
    /// One stream answer of the server, read record by record off the UI thread and handed to its
    /// frame channel until it ends or is stopped.
    /// </summary>
    internal class FrameStream
    {
        private readonly FrameChannel _channel;
        private volatile bool _stopped;
        private bool _responded;
        private WebRequest _request;

        public readonly string Query;

        public FrameStream(FrameChannel channel, string query)
        {
            _channel = channel;
            Query = query;
        }

        public void Start(string url)
        {
            try
            {
                _request = WebRequestFactory.Create(url);
#if SILVERLIGHT
                ((HttpWebRequest)_request).AllowReadStreamBuffering = false;
#endif
                _request.BeginGetResponse(OnResponse, null);
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        private void OnResponse(IAsyncResult result)
        {
            try
            {
                var response = _request.EndGetResponse(result);
                lock (_request)
                {
                    if (_stopped)
                    {
                        response.Close();
                        return;
                    }
                    _responded = true;
                }
                // The stream lasts as long as the screens watch it: it is read on a thread of its
                // own rather than holding a thread of the pool.
                new Thread(() => Read(response)) { IsBackground = true }.Start();
            }
            catch (Exception e)
            {
                if (!_stopped) SLogger.LogException(e);
            }
        }

        private void Read(WebResponse response)
        {
            try
            {
                using (response)
                using (var stream = response.GetResponseStream())
                {
                    byte kind;
                    DateTime timeStamp;
                    byte[] payload;
                    while (!_stopped && StreamProtocol.ReadRecord(stream, out kind, out timeStamp, out payload))
                        _channel.Dispatch(this, kind, timeStamp, payload);
                }
            }
            catch (Exception e)
            {
                if (!_stopped) SLogger.LogException(e);
            }
        }

        /// <summary>
        /// A stream whose answer has not come yet is closed as soon as it comes; one being read is
        /// aborted, which ends the read.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (_request == null) return;
                lock (_request)
                {
                    _stopped = true;
                    if (!_responded) return;
                }
                _request.Abort();
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }
    }
}
