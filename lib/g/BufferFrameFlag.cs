/*
 * Bit flags for a buffer frame, stored in one byte.
 */
using System;

namespace g
{
    [Flags]
    public enum BufferFrameFlag : byte
    {
        none = 0,
        encrypt = 1 << 0,
        compress = 1 << 1,
        headers = 1 << 2,

        /// <summary>
        /// Covers the five upper bits, 0xF8, that no named flag uses.
        /// </summary>
        unused = ((1 << 3) | (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7))
    }
}
