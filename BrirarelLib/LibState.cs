namespace BrirarelLib
{
    /// <summary>
    /// Settings of the app that the library reads when it asks for streams.
    /// </summary>
    public static class LibState
    {
        public static bool EnableH264 = true;
    }
}
