/*
 * Describes a recorded span of a channel, built from a server XML element, and the list and event
 * arguments that carry those spans back to the caller of an archive fragment request.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BrirarelLib
{
    /// <summary>
    /// A recorded span of a channel, in UTC; fragments sort by their start.
    /// </summary>
    public class ArchiveFragment : IComparable<ArchiveFragment>
    {
        public long Id { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }

        /// <summary>
        /// Only the start times are compared, so two fragments with the same start but different
        /// ends compare as equal.
        /// </summary>
        public int CompareTo(ArchiveFragment other)
        {
            return FromTime.CompareTo(other.FromTime);
        }

        internal static ArchiveFragment FromXml(XElement e)
        {
            // From and To hold tick counts and are read as UTC; a missing Id, From or To attribute
            // makes the cast throw.
            return new ArchiveFragment
            {
                Id = (long)e.Attribute("Id"),
                FromTime = new DateTime((long)e.Attribute("From"), DateTimeKind.Utc),
                ToTime = new DateTime((long)e.Attribute("To"), DateTimeKind.Utc)
            };
        }
    }

    public class FragmentsList
    {
        public List<ArchiveFragment> Fragments { get; private set; }

        public FragmentsList()
        {
            Fragments = new List<ArchiveFragment>();
        }
    }

    public class GotArchiveFragmentsEventArgs : EventArgs
    {
        public FragmentsList Fragments { get; set; }
    }
}
