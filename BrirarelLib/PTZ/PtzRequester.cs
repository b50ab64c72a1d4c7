/*
 * Drives PTZ for one channel through the session's requests. Making a requester sends the
 * abilities request. The answer fills Presets and PtzCapabilities and then raises GotPtzCaps,
 * which is raised on failure too. Commands are sent without waiting for an answer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.ConfigObjects;
using BrirarelLib.Utils;

namespace BrirarelLib.PTZ
{
    /// <summary>
    /// Plain flags read from the abilities answer; an absent attribute means not supported.
    /// </summary>
    public class PtzCapabilities
    {
        public bool ZoomSupports { get; set; }
        public bool ManualFocusSupports { get; set; }
        public bool AutoFocusSupports { get; set; }
        public bool MoveToSupports { get; set; }
        public PanTiltDirection SupportedMoveDirections { get; set; }
        public PanTiltDirection SupportedContiniousMoveDirections { get; set; }
    }

    /// <summary>
    /// PTZ of one channel: asks the server for the abilities and presets when made (GotPtzCaps is
    /// raised when the answer is in; PtzCapabilities stays null for a channel without PTZ), and
    /// sends the commands.
    /// </summary>
    public class PtzRequester
    {
        private readonly BrirarelManager _manager;
        private readonly Guid _channelId;

        public event EventHandler GotPtzCaps;

        public PtzCapabilities PtzCapabilities { get; private set; }

        public string[] Presets { get; private set; }

        internal PtzRequester(BrirarelManager manager, Guid channelId)
        {
            _manager = manager;
            _channelId = channelId;
            Presets = new string[0];
            // A failed request raises GotPtzCaps too, with PtzCapabilities still null and Presets
            // empty.
            manager.SendRequest(StreamProtocol.PtzCapsPath, "channel=" + channelId, OnCaps, e => RaiseGotPtzCaps());
        }

        private void OnCaps(string answer)
        {
            try
            {
                var ptz = XElement.Parse(answer);
                // Presets is set before the abilities are read, so a later parse failure can leave
                // presets filled and PtzCapabilities null.
                Presets = ptz.Elements("Preset").Select(p => (string)p.Attribute("Name")).ToArray();
                PtzCapabilities = new PtzCapabilities
                {
                    ZoomSupports = (bool?)ptz.Attribute("Zoom") ?? false,
                    ManualFocusSupports = (bool?)ptz.Attribute("ManualFocus") ?? false,
                    AutoFocusSupports = (bool?)ptz.Attribute("AutoFocus") ?? false,
                    MoveToSupports = (bool?)ptz.Attribute("MoveTo") ?? false,
                    SupportedMoveDirections = ParseDirections((string)ptz.Attribute("Move")),
                    SupportedContiniousMoveDirections = ParseDirections((string)ptz.Attribute("ContinuousMove"))
                };
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
            // Raised after both success and failure, so a handler must check PtzCapabilities for
            // null.
            RaiseGotPtzCaps();
        }

        private static PanTiltDirection ParseDirections(string value)
        {
            // Names are matched ignoring case, and comma-separated names combine; for example
            // "left, up" gives Left|Up = 3. An unknown name throws, and OnCaps catches it.
            return string.IsNullOrEmpty(value) ? PanTiltDirection.None : (PanTiltDirection)Enum.Parse(typeof(PanTiltDirection), value, true);
        }

        private void RaiseGotPtzCaps()
        {
            if (GotPtzCaps != null)
                GotPtzCaps(this, EventArgs.Empty);
        }

        /// <summary>Steps the camera: positive tilt is up, positive pan is right.</summary>
        public void Move(int tilt, int pan)
        {
            Send("move", "&tilt=" + tilt + "&pan=" + pan);
        }

        public void Stop()
        {
            Send("stop", "");
        }

        public void Zoom(int direction)
        {
            Send("zoom", "&direction=" + direction);
        }

        public void StartChangeFocus(int direction)
        {
            Send("focus", "&direction=" + direction);
        }

        public void SetAutoFocus()
        {
            Send("autofocus", "");
        }

        public void GoHome()
        {
            Send("home", "");
        }

        public void GoToPreset(int index)
        {
            Send("preset", "&index=" + index);
        }

        /// <summary>Centres the view on a point given as fractions of the picture.</summary>
        public void MoveTo(double x, double y)
        {
            // The invariant culture keeps the decimal point a dot, so 0.25 is always sent as
            // "0.25".
            Send("moveto", "&x=" + x.ToString(CultureInfo.InvariantCulture) + "&y=" + y.ToString(CultureInfo.InvariantCulture));
        }

        private void Send(string command, string arguments)
        {
            // Both callbacks are null, so answers are ignored and failures only logged.
            _manager.SendRequest(StreamProtocol.PtzCommandPath, "channel=" + _channelId + "&cmd=" + command + arguments, null, null);
        }
    }
}
