namespace Solvorio.Common
{
    /// <summary>
    /// The kind of a message shown to the user; it sets the message box's caption and icon.
    /// </summary>
    public enum MsgKind
    {
        Error
    }
}
