using Solvorio.Kernel;

namespace Solvorio.Flour
{
    /// <summary>Port (loading) contract document, listed by date through CFlourMgr.GetUnGovPortContract.</summary>
    public class CPortContract : CFinDoc
    {
    }
}
