/*
 * Sale document line with read-through views of its document and of its good, unit and packing,
 * plus a per-pack price. DocNo and Customer are not stored on the line; they read from and write
 * to the owning SaleDoc. PackingAmount is worked out only by CalcUnitAmount, which
 * CAbstractSaleDoc.CalcTotalTaxAmount calls on each CSaleDocItem line, and CopyTo carries it over
 * so CAbstractSaleDoc.CopyTo gets a full copy.
 */
using Solvorio.Customer;

namespace Solvorio.Sale
{
    /// <summary>Ordinary sale line.</summary>
    public class CSaleDocItem : CAbstractSaleDocItem
    {
        private double packingAmount;

        /// <summary>
        /// Setting this renumbers the whole document, not just the line; with no SaleDoc the set is
        /// dropped and the get gives 0.
        /// </summary>
        public virtual int DocNo
        {
            get { return SaleDoc != null ? SaleDoc.DocNo : 0; }
            set { if (SaleDoc != null) SaleDoc.DocNo = value; }
        }

        public virtual ICustomer Customer
        {
            get { return SaleDoc != null ? SaleDoc.Customer : null; }
            set { if (SaleDoc != null) SaleDoc.Customer = value; }
        }

        /// <summary>
        /// 0 stands for no unit, so callers can compare ids without a null check.
        /// </summary>
        public int UnitID
        {
            get { return Unit == null ? 0 : Unit.ID; }
        }

        public int PackingID
        {
            get { return Packing == null ? 0 : Packing.ID; }
        }

        public string GoodName
        {
            get { return Good == null ? "" : Good.Name; }
        }

        /// <summary>Price of one pack (UnitAmount * QtyInVase * VaseInPack), set by CalcUnitAmount.</summary>
        public double PackingAmount
        {
            get { return packingAmount; }
        }

        /// <summary>Works out PackingAmount from UnitAmount and the packing (UnitAmount itself without packing).</summary>
        public void CalcUnitAmount()
        {
            // Example: UnitAmount 1000, QtyInVase 50, VaseInPack 2 gives 100000; with no packing
            // it stays 1000.
            packingAmount = Packing == null ? UnitAmount : UnitAmount * Packing.QtyInVase * Packing.VaseInPack;
        }

        /// <summary>Copies the line's values (not its document) to another line.</summary>
        public void CopyTo(CAbstractSaleDocItem xTarget)
        {
            xTarget.Good = Good;
            xTarget.Unit = Unit;
            // Packing must be set before PackCount, because the PackCount setter reads Packing to
            // work out InputQty and Qty.
            xTarget.Packing = Packing;
            xTarget.PackCount = PackCount;
            // Qty and InputQty are copied after PackCount because its setter overwrites both; this
            // keeps values set apart from PackCount.
            xTarget.Qty = Qty;
            xTarget.InputQty = InputQty;
            xTarget.UnitAmount = UnitAmount;
            xTarget.Dsc = Dsc;
            xTarget.Discount = Discount;
            xTarget.DiscountType = DiscountType;
            // The private field is reachable here because the target is the same class; other line
            // kinds get no pack price.
            CSaleDocItem target = xTarget as CSaleDocItem;
            if (target != null)
                target.packingAmount = packingAmount;
        }
    }
}
