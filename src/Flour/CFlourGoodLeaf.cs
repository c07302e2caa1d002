using Solvorio.Good;

namespace Solvorio.Flour
{
    /// <summary>
    /// A leaf of the flour goods tree: the place of one good (BizRef) in the tree.
    /// </summary>
    public class CFlourGoodLeaf : CFlourGoodNode, IFlourGoodLeaf
    {
        public IGood BizRef { get; set; }
    }
}
