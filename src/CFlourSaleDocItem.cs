/*
 * Flour sale line that tracks permitted and exported quantities and derives remainders from them,
 * with the same figures expressed in package units when a packing is set.
 * PortPermitItemforOrderItem supplies CFlourOrder.CopyTo with this line's unconsumed valid permit
 * lines. GetCountItemWithRemainofSaleDoc counts the lines of a document that still have unexported
 * quantity.
 */
using Solvorio.Common;
using Solvorio.Sale;
using System;
using System.Collections;

namespace Solvorio.Flour
{
    public class CFlourSaleDocItem : CSaleDocItem
    {
        double exportedQty = 0;
        double permitedQty = 0;

        private CPortPermitItem relatedPortpermitItem;

        public CPortPermitItem RelatedPortpermitItem
        {
            get { return relatedPortpermitItem; }
            set { relatedPortpermitItem = value; }
        }

        public double ExportedQty
        {
            get { return exportedQty; }
            set { exportedQty = value; }
        }

        public double PermitedQty
        {
            get { return permitedQty; }
            set { permitedQty = value; }
        }


        /// <summary>
        /// RemainedQty subtracts the permitted quantity and PureRemainedQty the exported quantity.
        /// Either can go negative: Qty 100 with 120 exported gives -20.
        /// </summary>
        public double RemainedQty
        {
            get { return Qty - PermitedQty; }
        }

        public double PureRemainedQty
        {
            get { return Qty - ExportedQty; }
        }

        public bool IsSecondaryUnit
        {
            get
            {
                return UnitID != Good.UnitID;
            }
        }

        /// <summary>
        /// With a packing, the value is divided by Packing.QtyInVase, so 500 exported at 50 per
        /// vase gives 10.
        /// </summary>
        public double OutputUnitExportedQty
        {
            get
            {
                if (IsPacking)
                    return ExportedQty / Packing.QtyInVase;
                else
                    return ExportedQty;
            }
        }

        public double OutputUnitPermitedQty
        {
            get
            {
                if (IsPacking)
                    return PermitedQty / Packing.QtyInVase;
                else
                    return PermitedQty;
            }
        }

        public double OutputUnitRemained
        {
            get
            {
                if (IsPacking)
                    return PureRemainedQty / Packing.QtyInVase;
                else
                    return PureRemainedQty;
            }
        }
        /// <summary>
        /// A PackingID of 0 means the line has no packing.
        /// </summary>
        public bool IsPacking
        {
            get
            {
                return PackingID == 0 ? false : true;
            }
        }




        /// <summary>
        /// Returns this line's permit lines that are not yet tied to an invoice line, have a
        /// positive PortDocWeigh minus RejectWeigh, and belong to a valid permit. The session it
        /// uses is closed before the caller works with the list.
        /// </summary>
        public IList PortPermitItemforOrderItem()
        {
            DBSession oneSession = new DBSession();
            try
            {
                return oneSession.Session.CreateQuery(
                                @"from CPortPermitItem ppi  where ppi.InvoiceItem  IS NULL 
                             and (ppi.PortDocWeigh - ppi.RejectWeigh)> 0 
                             and  ppi.PortPermit.Validation=:xValid 
                             and ppi.OrderItem.ID= :xOrderItemID")
                            .SetInt32("xValid", (int)EValidation.Valid).SetInt32("xOrderItemID", ID).List();
            }
            finally
            {
                oneSession.Close();
            }
        }

        /// <summary>
        /// Counts the given document's lines whose Qty exceeds ExportedQty; any exception,
        /// including a null result, returns 0.
        /// </summary>
        public static int GetCountItemWithRemainofSaleDoc(DBSession xdbs,int xSaleDocID)
        {
           object i=null;
            try
            { 
               i= xdbs.Session.CreateQuery(
                @"select  count(sdi.id) from CFlourSaleDocItem sdi
                    where sdi.Qty > sdi.ExportedQty  and sdi.SaleDoc.ID=:xSaleDocID ").SetInt32("xSaleDocID",xSaleDocID).UniqueResult();
                return Convert.ToInt32(i.ToString());
            }
            catch (Exception)
            { 
                return 0;
            }
           
        }


    }
}
