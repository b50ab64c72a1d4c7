/*
 * Event payloads: a chosen time, and a from/to range the timeline asks its host to load.
 */
using System;

namespace CameraView.Controls.TimeLine
{
    public class TimeSelectedEventArgs : EventArgs
    {
        public DateTime SelectedTime;
    }

    public class UpdateBoundsEventArgs : EventArgs
    {
        public DateTime FromTime;
        public DateTime ToTime;
    }
}
