/*
 * Extension helpers that read and write the DMX start address and address count parameters of a
 * device facade through its string parameter access. TrySetDmxAddress asks testParameter before
 * setParameter.
 */
using Lumos.GUI.Facade.Devices;
using log4net;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Devices;

namespace Lumos.GUI.Facade
{
    public static class FacadeExtensions
    {

        public static bool IsDMXDevice(this IDeviceFacade facade)
        {
            return facade.WithName(DeviceParameter.PARA_DMX_START_ADDRESSES, false) != null;
        }

        public static DMXAddress? GetDmxAddress(this IDeviceFacade facade)
        {
            // If the facade does not implement IStringParameterable, the as cast gives null and
            // the call throws NullReferenceException.
            object result = (facade as IStringParameterable).getParameter(DeviceParameter.PARA_DMX_START_ADDRESSES);
            // Returns null when the value is missing or is not a DMXAddress.
            return result as DMXAddress?;
        }

        public static bool TrySetDmxAddress(this IDeviceFacade facade, DMXAddress a)
        {
            var para = facade.WithName(DeviceParameter.PARA_DMX_START_ADDRESSES, false);
            if (para == null) return false;

            // Validates first, so a rejected address returns false without a set call.
            if (!facade.testParameter(para, a)) return false;

            return facade.setParameter(para, a);
        }

        public static int? GetDmxAddressCount(this IDeviceFacade facade)
        {
            object result = (facade as IStringParameterable).getParameter(DeviceParameter.PARA_DMX_ADDRESS_COUNT);
            // Returns null when the value is missing or not an int.
            return result as int?;
        }
    }
}
