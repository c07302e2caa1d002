/*
 * Four analysis stages with values 1, 2, 4 and 8.
 */
using Solvorio.Common;

namespace Solvorio.Flour
{
    public enum EWheatAnalysisStage
    {
        SareWals = 1, GandomKhoshk = 2, Khab1 = 4, Khab2 = 8
    }
}
