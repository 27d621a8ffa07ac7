using System;
using System.Diagnostics.CodeAnalysis;
#pragma warning disable 1591

namespace DMXLIB
{
    public static class DMXTools
    {
        /// <summary>
        /// Offsets a Pointer by an int value
        /// </summary>
        /// <param name="src">The source-pointer.</param>
        /// <param name="offset">The Value to Offset the Pointer. performs C-Style pointer arithmetic</param>
        /// <returns>The new Pointer</returns>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static unsafe IntPtr Offset(this IntPtr src, int offset)
        {
            // Offset 0 returns the source unchanged; otherwise byte-wise arithmetic, so 4 moves
            // the pointer four bytes.
            return offset == 0 ? src : new IntPtr((byte*)src.ToPointer() + offset);
        }

        /// <summary>
        /// Offsets a Pointer by an int value
        /// </summary>
        /// <param name="src">The source-pointer.</param>
        /// <param name="offset">The Value to Offset the Pointer. performs C-Style pointer arithmetic</param>
        /// <returns>The new Pointer</returns>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static unsafe IntPtr Offset(this IntPtr src, long offset)
        {
            // Same as the int overload; on a 32-bit process a sum beyond the pointer range makes
            // IntPtr throw OverflowException.
            return offset == 0 ? src : new IntPtr((byte*)src.ToPointer() + offset);
        }
    }
}
