/*
 * Plays 16-bit mono PCM at StreamProtocol.SoundSampleRate from a bounded queue that other code
 * fills through GetQueue. OpenMediaAsync describes the stream as a WAVEFORMATEX hex string. Each
 * GetSampleAsync hands over one queued frame, or a 20 ms block of zero bytes when the queue is
 * empty. Sample times count the audio already reported, not the wall clock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Utils;

namespace BrirarelLib.Sound
{
    /// <summary>
    /// Plays the sound frames put into its queue (16-bit mono PCM) in a MediaElement; while the
    /// queue is empty it plays silence, so the element keeps running.
    /// </summary>
    public class BrirarelAudioMediaStreamSource : LiveMediaStreamSource
    {
        /// <summary>
        /// At 8000 Hz a silent block is 8000 * 20 / 1000 * 2 = 320 bytes, which is 160 samples.
        /// </summary>
        private const int SilenceMs = 20;

        /// <summary>
        /// Holds at most 100 frames; when full, FrameQueue drops the oldest.
        /// </summary>
        private readonly FrameQueue<SoundFrameInfo> _queue = new FrameQueue<SoundFrameInfo>(100);
        private MediaStreamDescription _audioDescription;
        /// <summary>
        /// Running sample total that every time stamp is derived from; CloseMedia does not reset
        /// it.
        /// </summary>
        private long _samplesPlayed;

        /// <summary>The media element's audio buffer, in ms.</summary>
        public int BufferLength { get; set; }

        public FrameQueue<SoundFrameInfo> GetQueue()
        {
            return _queue;
        }

        protected override void OpenMediaAsync()
        {
            // Zero or a negative value keeps the element's own buffer length.
            if (BufferLength > 0) AudioBufferLength = BufferLength;
            // The WAVEFORMATEX fields in order are: format tag, channels, sample rate, bytes per
            // second (rate * 2, so 16000 at 8000 Hz), block align, bits per sample and extra size.
            int rate = StreamProtocol.SoundSampleRate;
            // WAVEFORMATEX of PCM, one channel, 16 bits, as little-endian hex.
            string waveFormat = Hex(1, 2) + Hex(1, 2) + Hex(rate, 4) + Hex(rate * 2, 4) + Hex(2, 2) + Hex(16, 2) + Hex(0, 2);
            var streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            streamAttributes[MediaStreamAttributeKeys.CodecPrivateData] = waveFormat;
            _audioDescription = new MediaStreamDescription(MediaStreamType.Audio, streamAttributes);

            ReportLiveMediaOpened(_audioDescription);
        }

        /// <summary>
        /// Writes the lowest byte first, so Hex(8000, 4) is 0x1F40 as "401F0000".
        /// </summary>
        private static string Hex(int value, int bytes)
        {
            string result = "";
            for (int i = 0; i < bytes; i++)
                result += ((value >> (8 * i)) & 0xFF).ToString("X2", CultureInfo.InvariantCulture);
            return result;
        }

        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            var frame = _queue.Dequeue();
            byte[] data = frame != null ? frame.Frame : new byte[StreamProtocol.SoundSampleRate * SilenceMs / 1000 * 2];
            // This is computed before the count grows, so each sample starts where the last one
            // ended; 160 samples at 8000 Hz give 200000 ticks, which is 20 ms.
            long time = _samplesPlayed * TimeSpan.TicksPerSecond / StreamProtocol.SoundSampleRate;
            // Two bytes per sample.
            _samplesPlayed += data.Length / 2;
            ReportGetSampleCompleted(new MediaStreamSample(_audioDescription, new MemoryStream(data), 0, data.Length, time, NoAttributes));
        }

        protected override void CloseMedia()
        {
            _queue.Clear();
        }
    }
}
