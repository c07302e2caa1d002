using System;
using Solvorio.Common;

namespace Solvorio.Flour
{
    /// <summary>
    /// Each member but WheatPND is its own bit and there is no zero member, so an unset value
    /// matches none of them, NONE included.
    /// </summary>
    [Flags]
    public enum ECargoMgntStatus
    {
        NONE = 0x1,
        ACCEPT = 0x2,
        REJECT = 0x4,
        PENDING = 0x8,
        TOLERATE = 0x10,
        WheatPND = NONE | PENDING, // lab result still open: the truck may not be weighed out
    }

}
