/*
 * Reads the log-in answer into the channel list, the root of the sites tree and the user group's
 * rights.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BrirarelLib.ConfigObjects;

namespace BrirarelLib.BrirarelManagerFiles
{
    /// <summary>
    /// The configuration the server gives at log-in: channels, sites tree and the user's rights.
    /// </summary>
    public class ServerConfig
    {
        public List<ChannelDescription> AvailableChannels { get; private set; }
        public XmlSecObjectInfo RootSecObject { get; private set; }
        public UserGroupInfo UserGroup { get; private set; }

        /// <summary>
        /// The Channels, SecObject and UserGroup elements are required; without one a null
        /// reference is thrown, which the log-in handler reports as ConnectionError.
        /// </summary>
        internal static ServerConfig FromXml(XElement config)
        {
            var userGroup = config.Element("UserGroup");
            return new ServerConfig
            {
                AvailableChannels = config.Element("Channels").Elements("Channel").Select(ChannelDescription.FromXml).ToList(),
                RootSecObject = XmlSecObjectInfo.FromXml(config.Element("SecObject")),
                UserGroup = new UserGroupInfo
                {
                    CanReceiveSound = (bool?)userGroup.Attribute("CanReceiveSound"),
                    CanPTZ = (bool?)userGroup.Attribute("CanPTZ")
                }
            };
        }
    }

    public class UserGroupInfo
    {
        /// <summary>
        /// Null when the server's answer left the attribute out, which callers can tell apart from
        /// an explicit false.
        /// </summary>
        public bool? CanReceiveSound { get; set; }
        public bool? CanPTZ { get; set; }
    }
}
