using System;
using System.IO;

namespace BrirarelLib
{
    /// <summary>
    /// The protocol between the library and the video server, defined once here: the request
    /// paths, and the records of a stream answer (kind byte, UTC time stamp in ticks, payload
    /// length, payload; little-endian).
    /// </summary>
    public static class StreamProtocol
    {
        public const string ConfigPath = "/brirarel/config";
        public const string KeepAlivePath = "/brirarel/keepalive";
        public const string LogoutPath = "/brirarel/logout";
        public const string VideoPath = "/brirarel/video";
        public const string ArchivePath = "/brirarel/archive";
        public const string FragmentsPath = "/brirarel/fragments";
        public const string PtzCapsPath = "/brirarel/ptz/caps";
        public const string PtzCommandPath = "/brirarel/ptz/command";

        public const byte JpegFrame = 1;
        public const byte H264Frame = 2;
        public const byte InfoText = 3;
        public const byte SoundFrame = 4;
        public const byte EndOfArchive = 5;

        public const int SoundSampleRate = 8000;

        /// <summary>Time in query strings: UTC ticks.</summary>
        public static string FormatTime(DateTime time)
        {
            return time.ToUniversalTime().Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void WriteRecord(Stream stream, byte kind, DateTime timeStamp, byte[] payload)
        {
            var header = new byte[13];
            header[0] = kind;
            Array.Copy(BitConverter.GetBytes(timeStamp.ToUniversalTime().Ticks), 0, header, 1, 8);
            Array.Copy(BitConverter.GetBytes(payload.Length), 0, header, 9, 4);
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads the next record; false when the stream has ended.
        /// </summary>
        public static bool ReadRecord(Stream stream, out byte kind, out DateTime timeStamp, out byte[] payload)
        {
            kind = 0;
            timeStamp = DateTime.MinValue;
            payload = null;
            var header = new byte[13];
            if (!ReadExactly(stream, header)) return false;
            kind = header[0];
            timeStamp = new DateTime(BitConverter.ToInt64(header, 1), DateTimeKind.Utc);
            payload = new byte[BitConverter.ToInt32(header, 9)];
            return ReadExactly(stream, payload);
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0) return false;
                offset += read;
            }
            return true;
        }
    }
}
