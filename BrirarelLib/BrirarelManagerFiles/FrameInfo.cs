using System;

namespace BrirarelLib.BrirarelManagerFiles
{
    /// <summary>
    /// One video frame (JPEG or H.264 in Annex B form) with its UTC time stamp; a frame with
    /// EndOfArchive set and no picture marks the end of the recording.
    /// </summary>
    public class FrameInfo
    {
        public byte[] Frame { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool EndOfArchive { get; set; }

        public bool IsMjpegFrame()
        {
            return Frame != null && Frame.Length > 1 && Frame[0] == 0xFF && Frame[1] == 0xD8;
        }
    }

    /// <summary>
    /// A piece of sound: 16-bit mono PCM samples at StreamProtocol.SoundSampleRate.
    /// </summary>
    public class SoundFrameInfo
    {
        public byte[] Frame { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
