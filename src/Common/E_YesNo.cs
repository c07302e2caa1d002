/*
 * Enum with the single member Yes, numbered 1.
 */
namespace Solvorio.Common
{
    public enum E_YesNo
    {
        Yes = 1
    }
}
