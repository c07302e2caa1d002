using System;

namespace Solvorio.Common
{
    /// <summary>
    /// Document states, one bit each so that a query can ask for several; FINALIZED is the
    /// value-confirmed state (تاييد ريالي) also named Confirm2.
    /// </summary>
    [Flags]
    public enum EDocStatus
    {
        Draft = 1,
        Confirmed = 2,
        Final = 4,
        Approved = 8,
        Observed = 16,
        saled = 32,
        Confirm2 = 64,
        FINALIZED = Confirm2,
        ACTIVE = 128,
        Deleted = 256,
        Idle = 512
    }
}
