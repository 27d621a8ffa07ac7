/*
 * Declares the managed side of the native Art-Net library: its result codes, node and port enums,
 * the callback type for received DMX, and the imported functions. Every import loads the library
 * named by DLL with the C calling convention, so each signature and enum value has to match the
 * native declaration. The seven Supports_ fields are probed when an instance is built, and callers
 * check them before using the matching optional import.
 */
using System;
using System.Runtime.InteropServices;

namespace org.symefen.lumos.Kernel.DMX
{
    /// <summary>
    /// Mirrors the native return codes: zero is success and every error is negative.
    /// </summary>
    public enum EArtNetError
    {
        ARTNET_EOK = 0,
        ARTNET_ENET = -1,
        ARTNET_EMEM = -2,
        ARTNET_EARG = -3,
        ARTNET_ESTATE = -4,
        ARTNET_EACTION = -5
    }

    /// <summary>
    /// Crosses to native code as an int, so each value must equal the library's own node type
    /// constant.
    /// </summary>
    public enum EArtNetNodeType
    {
        SRV = 0,
        RAW = 5
    }

    /// <summary>
    /// The values are the port type bits of ArtPollReply.
    /// </summary>
    [Flags]
    public enum EArtNetPortSetting
    {
        /// <summary>
        /// Combined with | for artnet_set_port_type; ENABLE_INPUT | ENABLE_OUTPUT gives 0xC0 for a
        /// port that does both.
        /// </summary>
        ENABLE_INPUT = 0x40,
        ENABLE_OUTPUT = 0x80
    }

    public enum EArtNetPortDataCode
    {
        PORT_DMX = 0x00
    }

    public enum EArtNetPortDirection
    {
        INPUT = 1,
        OUTPUT = 2
    }

    /// <summary>
    /// Called by artnet_read for each output port of a node that received DMX; the data is then
    /// fetched with artnet_read_dmx.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int artnet_dmx_handler(IntPtr node, int port, IntPtr data);

    /// <summary>
    /// P/Invoke layer over the Art-Net node library (libartnet API). The Art-Net 4 extras may be
    /// missing from an older library, so an instance tells which of them the library exports.
    /// </summary>
    public class ArtNetWrapper
    {
        private const string DLL = "artnet";

        /// <summary>
        /// Field initializers run on every construction, so each new instance probes the library
        /// again; the results cannot change afterwards.
        /// </summary>
        public readonly bool Supports_join2 = Exports("artnet_join2");
        public readonly bool Supports_set_bindindex = Exports("artnet_set_bindindex");
        public readonly bool Supports_set_net_addr_support = Exports("artnet_set_net_addr_support");
        public readonly bool Supports_raw_send_dmx2 = Exports("artnet_raw_send_dmx2");
        public readonly bool Supports_set_receive_local = Exports("artnet_set_receive_local");
        public readonly bool Supports_set_net_addr = Exports("artnet_set_net_addr");
        public readonly bool Supports_send_sync = Exports("artnet_send_sync");

        /// <summary>
        /// Looks up the extern method of the same name on this class, so the string must match a
        /// declared method exactly.
        /// </summary>
        private static bool Exports(string function)
        {
            try
            {
                // Prelink binds the entry point without calling it, and throws
                // EntryPointNotFoundException if the library lacks that export.
                Marshal.Prelink(typeof(ArtNetWrapper).GetMethod(function));
                return true;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr artnet_new(string ip, int verbose);

        /// <summary>
        /// Native code keeps only a function pointer, so the caller must hold a reference to the
        /// delegate for as long as the node can call it, or the garbage collector may collect it.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_dmx_handler(IntPtr node, artnet_dmx_handler handler, IntPtr data);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_setesta(IntPtr node, int hi, int lo);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_setoem(IntPtr node, int hi, int lo);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_net_addr_support(IntPtr node, int enable);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_short_name(IntPtr node, string name);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_long_name(IntPtr node, string name);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_node_type(IntPtr node, EArtNetNodeType type);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_bindindex(IntPtr node, int bindIndex);

        /// <summary>
        /// Optional export: calling this or any other import whose Supports_ flag is false throws
        /// EntryPointNotFoundException.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_join2(IntPtr master, IntPtr node);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_start(IntPtr node);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_stop(IntPtr node);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_destroy(IntPtr node);

        /// <summary>
        /// data must point to length bytes that stay in place for the whole call, such as pinned or
        /// unmanaged memory.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_send_dmx(IntPtr node, int port, int length, IntPtr data);

        /// <summary>
        /// Addresses the universe by separate net, subnet and universe bytes, whereas
        /// artnet_raw_send_dmx below takes only one universe byte.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_raw_send_dmx2(IntPtr node, byte net, byte subnet, byte universe, ushort length, IntPtr data);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_raw_send_dmx(IntPtr node, byte universe, ushort length, IntPtr data);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_send_sync(IntPtr node);

        /// <summary>
        /// The registered DMX handler runs inside this call, on the calling thread.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_read(IntPtr node, int timeout);

        /// <summary>
        /// The library sets length to the number of bytes behind the returned pointer; copy them
        /// out, for example with Marshal.Copy.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr artnet_read_dmx(IntPtr node, int port, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_send_poll(IntPtr node, string ip, int talkToMe);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_bcast_limit(IntPtr node, int limit);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_receive_local(IntPtr node, int enable);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_net_addr(IntPtr node, byte net);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_subnet_addr(IntPtr node, byte subnet);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_port_type(IntPtr node, int port, EArtNetPortSetting settings, EArtNetPortDataCode dataCode);

        /// <summary>
        /// direction chooses whether the port's input or its output address is set.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern EArtNetError artnet_set_port_addr(IntPtr node, int port, EArtNetPortDirection direction, byte address);

        /// <summary>
        /// EntryPoint leaves the native name free for the public wrapper below, which turns the
        /// pointer into a string.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "artnet_strerror")]
        private static extern IntPtr artnet_strerror_native();

        /// <summary>
        /// The text of the library's last error; the library keeps the string, so it is copied,
        /// not freed.
        /// </summary>
        public static string artnet_strerror()
        {
            return Marshal.PtrToStringAnsi(artnet_strerror_native());
        }
    }
}
