using System;
using Solvorio.Common;

namespace Solvorio.Inventory
{
    /// <summary>
    /// A named kind of inventory document (e.g. wheat receipt, bag issue).
    /// </summary>
    public class CInvDocKind : CPersistable
    {
        public string Name { get; set; }
        public EInvDocType Type { get; set; }
    }
}
