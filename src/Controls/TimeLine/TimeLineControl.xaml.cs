/*
 * Declares handler signatures for time-line events that update bounds and select a time.
 */
namespace CameraView.Controls.TimeLine
{
    #region Events

    public delegate void UpdateBoundsEventHandler(object source, UpdateBoundsEventArgs args);

    public delegate void TimeSelectedEventHandler(object source, TimeSelectedEventArgs args);

    #endregion
}
