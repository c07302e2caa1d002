namespace Solvorio.Sale
{
    /// <summary>A node of the sale goods tree.</summary>
    public interface ISaleGoodNode
    {
        string Name { get; }
    }
}
