/*
 * Two document kinds, One and Two, stored as 1 and 2.
 */
using Solvorio.Common;

namespace Solvorio.Flour
{
    public enum EWheatDocKind
    {
        One = 1, Two = 2
    }

}
