using System;
using System.Net;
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
                using (var response = _request.EndGetResponse(result))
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

        public void Stop()
        {
            _stopped = true;
            try
            {
                if (_request != null) _request.Abort();
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }
    }
}
