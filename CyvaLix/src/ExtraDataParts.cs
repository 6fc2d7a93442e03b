using System;

namespace CyvaLix
{
    /// <summary>
    /// Custom array that is used to extend or truncate base values returned when reading point data
    /// </summary>
    [Flags] internal enum ExtraDataParts
    {
        /// <summary>
        /// Bit flags, so several parts can be combined; every value must stay a distinct power of
        /// two.
        /// </summary>
        None = 0,
        Pretreatment = 1,
        OCP = 2,
        OSC = 4,
        CorrosionRateMonitor = 8,
        MulitCycle = 16,
        BiPot = 32
    };
}
