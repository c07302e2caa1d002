using System;

namespace Solvorio.Inventory
{
    /// <summary>
    /// A good that is kept in stock.
    /// </summary>
    public interface IInvGood
    {
    }
}
