using System;

namespace BrirarelLib.Utils
{
    public static class Common
    {
        /// <summary>
        /// True when more than ms milliseconds have passed since startTick (an Environment.TickCount
        /// value); the int subtraction stays right across a TickCount wrap.
        /// </summary>
        public static bool IsTimeOver(int startTick, int ms)
        {
            return Environment.TickCount - startTick > ms;
        }
    }
}
