using System;
using Solvorio.Common;

namespace Solvorio.Kernel
{
    /// <summary>
    /// The ledger book of one day; ledger rows of that date point at it.
    /// </summary>
    public class CGenLd : CPersistable
    {
        public string Date { get; set; }
    }
}
