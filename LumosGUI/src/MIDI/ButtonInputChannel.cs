/*
 * Defines a MIDI input channel whose value runs from false to true while it reports a STEP_FLOAT
 * type to the graph. It also defines a device identifier made of a device type and an integer id,
 * written as "type/id", which Parse reads back.
 */
using org.symefen.lumos.Kernel.Input.v2;
using System;

namespace Lumos.GUI.MIDI
{
    public class ButtonInputChannel : MidiInputChannel
    {
        public override EWellKnownInputType AutoGraphIOType
        {
            get { return EWellKnownInputType.STEP_FLOAT; }
        }

        public ButtonInputChannel(RuleSet parent, DeviceRule d)
            : base(parent, d, true, true)
        {
        }

        public override object Min
        {
            get { return false; }
        }

        public override object Max
        {
            get { return true; }
        }
    }

    public class DeviceId : IEquatable<DeviceId>
    {
        public EDeviceType t;
        public int id;

        public override string ToString()
        {
            return t.ToString()+"/"+id;
        }

        public static DeviceId Parse(string v)
        {
            if (v == null)
                return null;

            // Either slash or backslash separates the parts. "a/b/c" or a string with no separator
            // does not split into 2 parts and gives null. An unknown type name, or an id that is
            // not an integer or overflows, throws inside the try and also yields null.
            string[] split = v.Split("/\\".ToCharArray());
            if (split.Length != 2)
                return null;

            DeviceId result = new DeviceId();

            try
            {
                result.t = (EDeviceType)Enum.Parse(typeof(EDeviceType), split[0]);
                result.id = int.Parse(split[1]);
            }
            catch
            {
                return null;
            }

            return result;
        }

        public bool Equals(DeviceId other)
        {
            return other != null && id == other.id && t == other.t;
        }
    }
}
