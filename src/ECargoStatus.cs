/*
 * Cargo states as separate bits: queue, reject, entered, exit.
 */
using System;
using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.Flour
{
    [Flags]
    public enum ECargoStatus
    {
        Queue = 1, Reject = 2, Entered = 4, Exit = 8
    }

}
