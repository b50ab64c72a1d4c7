using System;
using System.Net;

namespace BrirarelLib
{
    /// <summary>
    /// Makes every web request of the library and the app; when RelayState is set (the sign-in
    /// relay cookie of the host page) it is sent along as a query parameter.
    /// </summary>
    public static class WebRequestFactory
    {
        public static string RelayState;

        public static WebRequest Create(string url)
        {
            if (!string.IsNullOrEmpty(RelayState))
                url += (url.Contains("?") ? "&" : "?") + "RelayState=" + Uri.EscapeDataString(RelayState);
#if SILVERLIGHT
            // The browser's own stack knows only GET and POST and buffers whole answers; the
            // password change sends PUT and the frame streams are read as they come.
            return System.Net.Browser.WebRequestCreator.ClientHttp.Create(new Uri(url));
#else
            return WebRequest.Create(new Uri(url));
#endif
        }
    }
}
