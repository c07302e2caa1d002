namespace Solvorio.Good
{
    /// <summary>
    /// A leaf of the goods tree (one that stands for a good).
    /// </summary>
    public interface IGoodLeaf
    {
    }
}
