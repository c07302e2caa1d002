using Solvorio.Common;
using Solvorio.Good;

namespace Solvorio.Sale
{
    /// <summary>
    /// Sale document line, table SaleDocItem. Qty is in the good's unit (e.g. kg) and is what permits
    /// count against; PackCount is what was entered in the line's unit (packs when Packing is set).
    /// Setting PackCount sets InputQty and Qty to PackCount * QtyInVase * VaseInPack (or PackCount without packing).
    /// </summary>
    public abstract class CAbstractSaleDocItem : CPersistable
    {
        private double packCount;
        private double qty;
        private double inputQty;

        public CAbstractSaleDoc SaleDoc { get; set; }
        public IGood Good { get; set; }
        public CGoodUnit Unit { get; set; }
        public CPacking Packing { get; set; }

        /// <summary>Price of one unit of Qty.</summary>
        public double UnitAmount { get; set; }

        public double PackCount
        {
            get { return packCount; }
            set
            {
                packCount = value;
                inputQty = Packing == null ? value : value * Packing.QtyInVase * Packing.VaseInPack;
                qty = inputQty;
            }
        }

        public double Qty
        {
            get { return qty; }
            set { qty = value; }
        }

        public double InputQty
        {
            get { return inputQty; }
            set { inputQty = value; }
        }

        public string Dsc { get; set; }

        /// <summary>Line discount: an amount, or a percent of Qty * UnitAmount when DiscountType is 1.</summary>
        public double Discount { get; set; }
        public int DiscountType { get; set; }

        /// <summary>Qty * UnitAmount less the line discount.</summary>
        public double Amount
        {
            get
            {
                double gross = Qty * UnitAmount;
                return gross - (DiscountType == 1 ? gross * Discount / 100 : Discount);
            }
        }
    }
}
