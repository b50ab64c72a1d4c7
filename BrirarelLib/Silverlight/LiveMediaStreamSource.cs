/*
 * The base of the audio and video sources: ReportLiveMediaOpened reports a single stream with a
 * duration of zero and seeking off. A seek is completed at once at the time asked for, and
 * diagnostic and stream switch requests get no answer.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace BrirarelLib
{
    /// <summary>
    /// What the library's media stream sources share: one live stream with no duration and no
    /// seeking.
    /// </summary>
    public abstract class LiveMediaStreamSource : MediaStreamSource
    {
        /// <summary>
        /// One empty dictionary shared by every sample of every instance.
        /// </summary>
        protected static readonly Dictionary<MediaSampleAttributeKeys, string> NoAttributes = new Dictionary<MediaSampleAttributeKeys, string>();

        protected void ReportLiveMediaOpened(MediaStreamDescription description)
        {
            var sourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();
            sourceAttributes[MediaSourceAttributesKeys.Duration] = "0";
            sourceAttributes[MediaSourceAttributesKeys.CanSeek] = "false";
            ReportOpenMediaCompleted(sourceAttributes, new[] { description });
        }

        protected override void SeekAsync(long seekToTime)
        {
            // Confirming the seek at once lets playback go on, although the stream has no position
            // to move to.
            ReportSeekCompleted(seekToTime);
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
        }
    }
}
