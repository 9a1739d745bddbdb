/*
 * Bit flags for trace sources that combine into one mask: FDT through CHANNEL use bits 0 to 5,
 * DTM1 to DTM4 bits 16 to 19.
 */
using System;

namespace CyleNor
{
    [Flags]
    public enum TRACE_MODULE
    {
        FDT =       0x00000001,
        SDK =       0x00000002,
        COMMUNICATION =       0x00000004,
        GENERICBASE =       0x00000008,
        JOB =       0x00000010,
        CHANNEL =       0x00000020,
        DTM1 =       0x00010000,
        DTM2 =       0x00020000,
        DTM3 =       0x00040000,
        DTM4 =       0x00080000
    }
}
