using Solvorio.Common;

namespace Solvorio.Good
{
    /// <summary>
    /// A good (product) as the sale, inventory and production documents see it.
    /// </summary>
    public interface IGood
    {
        int ID { get; }
        string Name { get; }
        int Code { get; }
        string Comments { get; }
        CGoodUnit Unit { get; }
        int UnitID { get; }
        double UnitRatio { get; }
    }
}
