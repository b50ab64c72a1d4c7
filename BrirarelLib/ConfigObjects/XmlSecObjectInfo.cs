/*
 * Builds a site and its whole subtree from nested SecObject elements. It then answers recursive
 * queries for every channel or site below it. Each site keeps only its direct children, and the
 * Get methods walk down from there lazily each time they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BrirarelLib.ConfigObjects
{
    /// <summary>
    /// A site of the server's sites tree: its own channels and sites, and through the Get methods
    /// every channel and site below it.
    /// </summary>
    public class XmlSecObjectInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Guid> ChildChannels { get; private set; }
        public List<XmlSecObjectInfo> ChildSecObjects { get; private set; }

        public XmlSecObjectInfo()
        {
            ChildChannels = new List<Guid>();
            ChildSecObjects = new List<XmlSecObjectInfo>();
        }

        public IEnumerable<Guid> GetChildChannels()
        {
            // Own channels come first, then each child site's subtree in order; for example, a
            // site with channel A and a child holding B yields A, B.
            return ChildChannels.Concat(ChildSecObjects.SelectMany(s => s.GetChildChannels()));
        }

        public IEnumerable<XmlSecObjectInfo> GetChildSecObjects()
        {
            // Gives the direct children first, then each child's descendants; for children C1
            // (with D) and C2, the order is C1, C2, D.
            return ChildSecObjects.Concat(ChildSecObjects.SelectMany(s => s.GetChildSecObjects()));
        }

        internal static XmlSecObjectInfo FromXml(XElement e)
        {
            // A missing or malformed Id makes the Guid constructor throw; a missing Name becomes
            // empty.
            var result = new XmlSecObjectInfo
            {
                Id = new Guid((string)e.Attribute("Id")),
                Name = (string)e.Attribute("Name") ?? string.Empty
            };
            result.ChildChannels.AddRange(e.Elements("Channel").Select(c => new Guid((string)c.Attribute("Id"))));
            // Recursion follows the XML nesting, so the depth of the tree is that of the document.
            result.ChildSecObjects.AddRange(e.Elements("SecObject").Select(FromXml));
            return result;
        }
    }
}
