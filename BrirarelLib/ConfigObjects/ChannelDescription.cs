/*
 * Holds one channel of the server's configuration. FromXml builds it from an element's attributes,
 * and RequestH264 combines the app-wide switch with the channel's own flags to choose between
 * H.264 and MJPEG.
 */
using System;
using System.Xml.Linq;

namespace BrirarelLib.ConfigObjects
{
    /// <summary>
    /// A channel of the server's configuration, with the flags the server gives for it.
    /// </summary>
    public class ChannelDescription
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int RotationDegree { get; set; }
        public bool IsH264Available { get; set; }
        /// <summary>
        /// Set when H.264 could not be shown, so the channel is asked for as MJPEG from then on.
        /// </summary>
        public bool DisableH264 { get; set; }
        public bool IsSoundOn { get; set; }
        public bool IsSoundArchivingEnabled { get; set; }
        public bool IsArchivingEnabled { get; set; }
        public bool AllowedArchive { get; set; }
        public bool IsPtzOn { get; set; }

        public int GetRotationDegree()
        {
            return RotationDegree;
        }

        public bool RequestH264()
        {
            // True only when all three flags allow it: with LibState.EnableH264 and H264 both
            // true, setting DisableH264 after a failed showing turns this false.
            return LibState.EnableH264 && IsH264Available && !DisableH264;
        }

        /// <summary>
        /// The Guid constructor throws when the Id attribute is missing or malformed. Every other
        /// attribute falls back to an empty string, 0 or false. DisableH264 is not read here, so it
        /// starts false.
        /// </summary>
        internal static ChannelDescription FromXml(XElement e)
        {
            return new ChannelDescription
            {
                Id = new Guid((string)e.Attribute("Id")),
                Name = (string)e.Attribute("Name") ?? string.Empty,
                Description = (string)e.Attribute("Description") ?? string.Empty,
                RotationDegree = (int?)e.Attribute("Rotation") ?? 0,
                IsH264Available = (bool?)e.Attribute("H264") ?? false,
                IsSoundOn = (bool?)e.Attribute("Sound") ?? false,
                IsSoundArchivingEnabled = (bool?)e.Attribute("SoundArchive") ?? false,
                IsArchivingEnabled = (bool?)e.Attribute("Archive") ?? false,
                AllowedArchive = (bool?)e.Attribute("AllowedArchive") ?? false,
                IsPtzOn = (bool?)e.Attribute("Ptz") ?? false
            };
        }
    }
}
