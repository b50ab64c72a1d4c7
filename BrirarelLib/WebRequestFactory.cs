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
            return WebRequest.Create(new Uri(url));
        }
    }
}
