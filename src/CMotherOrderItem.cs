/*
 * Holds one quota line of a parent order. Its number and customer are stored on the sale document
 * the line belongs to, and Validate checks its quantity against that document's exports and
 * against the parent order.
 */
using System;
using Solvorio.Common;
using Solvorio.Sale;
using Solvorio.Customer;

namespace Solvorio.Flour
{
    public class CMotherOrderItemType : BindingSetType<CMotherOrderItem>
    {
    }

    public class CMotherOrderItem : CFlourSaleDocItem
    {
        private CMotherOrder motherOrder;

        public CMotherOrder MotherOrder
        {
            get { return motherOrder; }
            set { motherOrder = value; }
        }

        public double InputQtyToPackCount
        {
            get { return InputQty; }
            // Converts an input quantity into a pack count. With packing, the value is divided by
            // QtyInVase × VaseInPack; for example, 1000 with 50 × 2 gives 10 packs. Without
            // packing, the value is stored unchanged.
            set
            {
                if (Packing == null)
                    PackCount = value;
                else
                    PackCount = value / (Packing.QtyInVase * Packing.VaseInPack);
            }
        }


        /// <summary>
        /// Has no number of its own: it reads 0 without a sale document, and a set is ignored in
        /// that case.
        /// </summary>
        public override int DocNo
        {
            get { return SaleDoc != null ? SaleDoc.DocNo : 0; }
            set { if (SaleDoc != null) SaleDoc.DocNo = value; }
        }


        public override ICustomer Customer
        {
            get
            { return (SaleDoc != null ? SaleDoc.Customer : null); }
            set
            { if (SaleDoc != null) SaleDoc.Customer = value; }
        }

        public int CustomerID
        {
            get { return Customer != null ? Customer.ID : 0; }
            // Passes the factory a condition whose {0} placeholder stands for the entity alias.
            set { Customer = CFlourMgr.Instance().CustomerFactory.GetBiz("{0}.ID=" + value); }
        }

        /// <summary>
        /// Requires MotherOrder to be set. The quota must lie between the quantity already exported
        /// and the order's total Qty.
        /// </summary>
        public void Validate(DBSession dbs)
        {
            if (InputQtyToPackCount < ExportedQty)                
                throw new Exception(" مقدار سهميه از مقدار پروانه خروج  كمتر است !");

            if (InputQtyToPackCount > this.MotherOrder.Qty)
                throw new Exception(" مقدار سهميه از مقدار كل سفارش مادر بيشتر است !");
                        
        }

        public static CMotherOrderItem Get(string cnd)
        {
            DBSession dbs = new DBSession();
            try
            {
                // The caller's condition uses {0} for the alias, which is filled with ppi. The
                // query returns the first distinct match, or null.
                cnd = string.Format(cnd, "ppi");
                return dbs.Session.CreateQuery("from CMotherOrderItem ppi " +
                    " where " + cnd)
                    .SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity)
                    .SetMaxResults(1).UniqueResult<CMotherOrderItem>();
            }
            finally
            {
                dbs.Close();
            }
        }

    }
}
