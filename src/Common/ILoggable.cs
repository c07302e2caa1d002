namespace Solvorio.Common
{
    /// <summary>
    /// What the activity log records of a document.
    /// </summary>
    public interface ILoggable
    {
        string LogDescription { get; }
        string LogDocDate { get; }
        int LogDocNo { get; }
        string LogDocTitle { get; }
        string LogSystem { get; }
    }
}
