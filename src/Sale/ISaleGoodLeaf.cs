namespace Solvorio.Sale
{
    /// <summary>A leaf of the sale goods tree (a node that stands for one good).</summary>
    public interface ISaleGoodLeaf
    {
    }
}
