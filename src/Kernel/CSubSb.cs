using System;
using Solvorio.Tree;

namespace Solvorio.Kernel
{
    /// <summary>
    /// A sub-ledger (detail account) node of the tree, e.g. a supplier's or carrier's own account.
    /// </summary>
    public class CSubSb : CTree
    {
    }
}
