using System;
using Solvorio.Common;

namespace Solvorio.Kernel
{
    /// <summary>
    /// A place (branch) that ledger rows can be booked to.
    /// </summary>
    public class CPlace : CPersistable
    {
        public string Name { get; set; }
    }
}
