/*
 * Carries the grid type a user picked with a GridSelected event.
 */
using System;

namespace CameraView.Grids
{
    public class GridSelectedEventAgrs : EventArgs
    {
        public GridTypes GridType;
    }
}
