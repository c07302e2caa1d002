namespace Solvorio.Common
{
    /// <summary>
    /// Any business object a list or a document link can show.
    /// </summary>
    public interface IBizObject
    {
    }
}
