using Solvorio.Common;

namespace Solvorio.Sale
{
    /// <summary>Addition (positive) or deduction (negative) row of a sale document, table SaleDocApx.</summary>
    public class CAbstractSaleDocApx : CPersistable
    {
        public CAbstractSaleDoc SaleDoc { get; set; }

        /// <summary>What the row stands for (e.g. a title or code of the addition kind).</summary>
        public string ApxRef { get; set; }

        public double Amount { get; set; }
    }
}
