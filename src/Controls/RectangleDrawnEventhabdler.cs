/*
 * Declares the handler signature for an event that reports a drawn rectangle.
 */
namespace CameraView.Controls
{
    public delegate void RectangleDrawnEventhabdler(object source, RectangleSrawnEventArgs args);
}
