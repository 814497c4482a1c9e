/*
 * Log levels as single bits, so several combine into one mask.
 */
using System;

namespace g
{
    [Flags]
    public enum xloglevel
    {
        none = 0x00,
        debug = 0x01,
        info = 0x02,
        notice = 0x04,
        warn = 0x08,
        error = 0x10,
        crit = 0x20,
        alert = 0x40,
        emerg = 0x80,

        /// <summary>
        /// 0xFF sets every bit from debug through emerg.
        /// </summary>
        all = 0xFF,
    }
}
