namespace Solvorio.Common
{
    /// <summary>
    /// An object that files can be attached to.
    /// </summary>
    public interface IAttachmentMaster
    {
    }
}
