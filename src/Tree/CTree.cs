using System;
using Solvorio.Common;

namespace Solvorio.Tree
{
    /// <summary>
    /// A node of a coded tree (e.g. the sub-ledgers); kinds of node share the Tree table.
    /// </summary>
    public class CTree : CPersistable
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public CTree Parent { get; set; }
    }
}
