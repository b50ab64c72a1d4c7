/*
 * A CheckBox that carries the ChannelDescription it was created for, so handlers can tell which
 * channel a box stands for.
 */
using System.Windows.Controls;
using BrirarelLib.ConfigObjects;

namespace CameraView.Controls
{
    public class ChannelCheckBox : CheckBox
    {
        public ChannelDescription Channel { get; private set; }

        public ChannelCheckBox(ChannelDescription description)
        {
            Channel = description;
        }
    }
}
