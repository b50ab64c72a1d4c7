/*
 * Gives the outcome of a log-in; each status name is what the server's Status attribute must spell
 * exactly.
 */
using System;

namespace BrirarelLib.BrirarelManagerFiles
{
    public class ConfigLoadedEventArgs : EventArgs
    {
        public enum StatusResult
        {
            Ok,
            ConnectionError,
            IncorrectLogin,
            MobileAccessDenied,
            SessionLimitExcess,
            SessionTimePeriodBan
        }

        public StatusResult Result { get; set; }
    }

    public delegate void ConfigLoadedEventHandler(object sender, ConfigLoadedEventArgs args);
}
