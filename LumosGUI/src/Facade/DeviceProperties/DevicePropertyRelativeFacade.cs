/*
 * Presents a device property through its relative programmer value, the value the connection's
 * programmer session returns for this property's ID within its device group. Reads go through a
 * keyed cache that is filled from the session on first use, and writes update that cache and
 * usually send the value on. Each read of the underlying property value queries the session again,
 * and clearing the buffer also clears the wrapped facade when it is a DevicePropertyFacade.
 */
using System;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;

namespace Lumos.GUI.Facade.DeviceProperties
{
    internal class DevicePropertyRelativeFacade : DevicePropertyFacade
    {
        /// <summary>
        /// Reuses the wrapped facade's device group, so the relative value is looked up under the
        /// same group ID as the wrapped property.
        /// </summary>
        public DevicePropertyRelativeFacade(IDevicePropertyFacade facade)
            : base(facade, facade.DeviceGroup)
        {
        }

        /// <summary>
        /// Redirects the base programmer value to the relative one, so callers that read or assign
        /// ProgrammerValue work on the relative value without change.
        /// </summary>
        public override Object ProgrammerValue
        {
            get { return RelativeProgrammerValue; }
            set { RelativeProgrammerValue = value; }
        }

        public override IGUIPropertyValue ProgrammerPropValue
        {
            get { return RelativeProgrammerPropValue; }
        }

        public override IGUIPropertyType MergedGUIPropertyType
        {
            get { return RelativeProgrammerPropValue.GUIType; }
        }

        /// <summary>
        /// Not cached: every access asks the current programmer session again and yields null while
        /// no session exists.
        /// </summary>
        private IGUIPropertyValue RelativeProgrammerPropValue
        {
            get
            {
                var session = ConnectionManager.getInstance().ProgrammerSession;
                if (session == null) return null;
                return session.getRelativeProgrammerValue(DeviceGroup.ID, ID);
            }
        }

        private Object RelativeProgrammerValue
        {
            get
            {
                // A null entry means nothing is cached yet, so a null GUI value is fetched again
                // on each read.
                var cache = this["RelativeProgrammerValue"];
                if (cache != null)
                    return cache;

                var value = RelativeProgrammerPropValue;
                if (value == null)
                    return null;

                // Only the plain GUI value is cached; the property value object itself is always
                // taken fresh from the session.
                this["RelativeProgrammerValue"] = cache = value.GUIValue;
                return cache;
            }

            set
            {
                // The cache is updated first, so reads see the new value even when no send
                // follows.
                this["RelativeProgrammerValue"] = value;
                // sendProgrammerValue(value, true) is called only while _sendingProgrammerValue is
                // false; otherwise the value is only cached.
                if (!_sendingProgrammerValue)
                    sendProgrammerValue(value, true);
            }
        }

        public override void clearBuffer()
        {
            base.clearBuffer();

            // Value is tested by type because only a DevicePropertyFacade offers clearBuffer; for
            // any other Value only this facade's buffer is cleared.
            if (Value is DevicePropertyFacade)
                ((DevicePropertyFacade)Value).clearBuffer();
        }
    }
}
