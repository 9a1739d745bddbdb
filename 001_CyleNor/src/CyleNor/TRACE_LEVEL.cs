/*
 * Trace levels as bit flags; AVERAGED, 3, equals ALWAYS and FREQUENTLY combined.
 */
using System;

namespace CyleNor
{
    [Flags]
    public enum TRACE_LEVEL
    {
        OFF = 0x0000,
        ALWAYS = 0x0001,
        FREQUENTLY = 0x0002,
        AVERAGED = 0x0003,
        RARELY = 0x0004
    }
}
