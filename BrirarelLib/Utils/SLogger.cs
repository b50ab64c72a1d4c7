using System;
using System.Diagnostics;

namespace BrirarelLib.Utils
{
    /// <summary>
    /// Logs exceptions to the debug output; the app and the library report every caught error here.
    /// </summary>
    public static class SLogger
    {
        public static void LogException(Exception e)
        {
            if (e != null)
                Debug.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + e);
        }
    }
}
