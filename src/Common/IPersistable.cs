/*
 * Exposes IsNew; CPersistable answers it with ID == 0.
 */
namespace Solvorio.Common
{
    public interface IPersistable
    {
        bool IsNew { get; }
    }
}
