/*
 * Fixed DMX limits: 16 universes, 16 output and 8 input, of 512 slots each; the public readonly
 * fields mirror the internal consts.
 */
namespace DMXLIB
{
    public static class LumosDMXConstants
    {
        internal const int __MAX_DMX_UNIVERSES = 16;
        internal const int __MAX_DMX_OUT_UNIVERSES = 16;
        internal const int __MAX_DMX_IN_UNIVERSES = 8;

        public static readonly int MAX_DMX_UNIVERSES = __MAX_DMX_UNIVERSES;
        public static readonly int MAX_DMX_OUT_UNIVERSES = __MAX_DMX_OUT_UNIVERSES;
        public static readonly int MAX_DMX_IN_UNIVERSES = __MAX_DMX_IN_UNIVERSES;
        public static readonly int UNIVERSE_SIZE = 512;
    }
}
