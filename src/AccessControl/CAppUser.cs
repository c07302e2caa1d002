namespace Solvorio.AccessControl
{
    /// <summary>
    /// A user who signs in to the application.
    /// </summary>
    public class CAppUser : CBaseUser
    {
    }
}
