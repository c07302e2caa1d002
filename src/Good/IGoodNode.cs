namespace Solvorio.Good
{
    /// <summary>
    /// A node of the goods tree.
    /// </summary>
    public interface IGoodNode
    {
    }
}
