/*
 * Pan-tilt directions as single bits, diagonals included, so a camera's supported set combines
 * them.
 */
using System;

namespace BrirarelLib.ConfigObjects
{
    [Flags]
    public enum PanTiltDirection
    {
        None = 0,
        Left = 1,
        Up = 2,
        Right = 4,
        Down = 8,
        LeftUp = 16,
        RightUp = 32,
        RightDown = 64,
        LeftDown = 128
    }
}
