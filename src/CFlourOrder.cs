/*
 * Flour sale order that extends the generic sale order with a delivery status, a mixed status held
 * by CFlourMgr, and copying, validation and deletion that take port permits into account. CopyTo
 * builds a new document from port permit lines rather than from ordered quantities, so the new
 * document reflects what actually passed the port. Validate blocks idling an order that has a
 * valid permit, checks mother-order lines against permits and exports, and moves DeliveryStatus
 * between Deliverable and Delivered based on each line's pure remainder.
 * PropagatePriceForAllFactors pushes the order's unit prices into every invoice that references
 * it.
 */
using Solvorio.Common;
using Solvorio.Sale;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Solvorio.Resource;

namespace Solvorio.Flour
{
    public class CFlourOrder : CSaleOrder, IFlourSaleDoc, IPersistable
    {
        /// <summary>
        /// Backing field for DeliveryStatus; Validate may overwrite it during a save.
        /// </summary>
        EDeliveryStatus deliverystatus;

        public EDeliveryStatus DeliveryStatus
        {
            get { return deliverystatus; }
            set { deliverystatus = value; }
        }


        /// <summary>
        /// Not kept on the order itself: reads and writes go through CFlourMgr, which is passed
        /// this order.
        /// </summary>
        public Solvorio.Flour.EMixedStatus MixedStatus
        {
            get { return CFlourMgr.GetSaleDocMixedStatus(this); }
            set { CFlourMgr.SetSaleDocMixedStatus(value, this); }
        }

        /// <summary>
        /// Copying to the same type uses the base copy. Any other type gets a fresh document with
        /// one line per open permit line, and the quantity is the port weight minus the rejected
        /// weight (1000 weighed with 40 rejected gives 960). An order line with no open permit
        /// lines adds nothing. Discount, tax flag and appendices are set after the lines so that
        /// CalcTotalTaxAmount works on the final set.
        /// </summary>
        public override Solvorio.Sale.CAbstractSaleDoc CopyTo(Type xType,
            DBSession dbs)
        {
            if (xType == typeof(CFlourOrder))
                return base.CopyTo(xType, dbs);
            Solvorio.Sale.CAbstractSaleDoc newSaleDoc
                = Solvorio.Sale.CAbstractSaleDoc.NewSaleDoc(xType, dbs);
            newSaleDoc.SalePrice = this.SalePrice;
            newSaleDoc.Customer = this.Customer;
            newSaleDoc.DeliveryAddress = this.DeliveryAddress;
            // Every line is cast to CFlourSaleDocItem, and each call to PortPermitItemforOrderItem
            // opens and closes its own session.
            foreach (CFlourSaleDocItem oneDocItem in this.Items)
            {
                foreach (CPortPermitItem item in oneDocItem.PortPermitItemforOrderItem())
                {
                    Solvorio.Sale.CAbstractSaleDocItem newDocItem = newSaleDoc.NewItem();
                    oneDocItem.CopyTo(newDocItem);
                    newDocItem.Qty = item.PortDocWeigh - item.RejectWeigh;
                    newDocItem.Dsc = newDocItem.Dsc + "ش پ :" + item.PortDocNumber;
                    // Packed lines count gunnies net of rejected gunnies; unpacked lines reuse the
                    // net weight as the pack count.
                    newDocItem.PackCount = oneDocItem.IsPacking ? item.PortDocGuunyCount - item.RejectGunnyCount : item.PortDocWeigh - item.RejectWeigh;
                    newDocItem.SaleDoc = newSaleDoc;
                    ((CFlourSaleDocItem)newDocItem).RelatedPortpermitItem = item;
                    newSaleDoc.Items.Add(newDocItem);
                }
            }

            newSaleDoc.Discount = this.Discount;
            newSaleDoc.HasTax = base.HasTax;
            foreach (CAbstractSaleDocApx apx in this.Apxes)
            {
                newSaleDoc.AddApx(apx.ApxRef, apx.Amount);
            }
            newSaleDoc.CalcTotalTaxAmount();
            return newSaleDoc;
        }


        public override Solvorio.Sale.CAbstractSaleDocItem NewItem()
        {
            CFlourSaleDocItem result = new CFlourSaleDocItem();
            // Base initialisation runs on a flour line, so both CopyTo and other callers receive a
            // CFlourSaleDocItem.
            InitializeNewSaleDocItem(result);
            return result;
        }



        public override void Validate(DBSession dbs)
        {
            // Base checks run first. An original order (no RefSaleDoc) being idled is refused when
            // CFlourMgr reports a valid port permit, and IsIdle is set back to false before the
            // throw so the object in memory does not stay idle.
            base.Validate(dbs);
            if (this.RefSaleDoc == null && this.IsIdle==true
                && CFlourMgr.Instance().HasValidPortPermit(this.ID, dbs))
            {
                this.IsIdle = false;
                throw new Exception(ResourceMgr.Instance().GetString("سفارش  شامل پروانه يا مجوز معتبر است لذا قابل ابطال نمي باشد"));
            }

            foreach (CFlourSaleDocItem itemInvoice in Items)
            {

                if (itemInvoice is CMotherOrderItem)
                {
                    // A mother-order line's input quantity must cover the larger of exported and
                    // permitted; with 300 exported and 500 permitted it must be at least 500.
                    if (((CMotherOrderItem)itemInvoice).InputQtyToPackCount < Math.Max(itemInvoice.ExportedQty, itemInvoice.PermitedQty))
                        throw new Exception(ResourceMgr.Instance().GetString("مقدار سفارش  كالاي " + itemInvoice.GoodName + "كمتر از مجموع پروانه هاي خروج است"));
                }

            }
            double sumPureRemainQty = 0;
            // Delivered falls back to Deliverable as soon as any line still has a nonzero pure
            // remainder. Deliverable becomes Delivered only when no line has anything left, and
            // other statuses are left alone.
            if (DeliveryStatus == EDeliveryStatus.Delivered)
            {
                foreach (CFlourSaleDocItem itemInvoice in Items)
                {
                    if (itemInvoice.PureRemainedQty != 0)
                        if (DeliveryStatus==EDeliveryStatus.Delivered)
                        DeliveryStatus = EDeliveryStatus.Deliverable;
                }
            }
            else if (DeliveryStatus == EDeliveryStatus.Deliverable)
            {
                foreach (CFlourSaleDocItem itemInvoice in Items)
                {
                    sumPureRemainQty += Math.Max(0, itemInvoice.PureRemainedQty);
                }
                // Over-exported lines count as zero, so one line over-exported by 5 does not
                // cover another short by 5.
                if (sumPureRemainQty == 0)
                {
                    DeliveryStatus = EDeliveryStatus.Delivered;
                }
            }
        }


        public override int Delete(DBSession xdbs)
        {
            // Any port permit blocks deletion, valid or not, whereas the idle check in Validate
            // looks only at valid permits.
            if (CFlourMgr.Instance().HasPortPermit(ID, xdbs))
                throw new Exception(ResourceMgr.Instance().GetString("سفارش  شامل پروانه يا مجوز  است لذا قابل حذف نمي باشد"));
            return base.Delete(xdbs);
        }

        public override void Save(DBSession xDbs)
        {

            base.Save(xDbs);
        }


        /// <summary>
        /// Loads the invoices that reference this order, oldest document date first, in a
        /// short-lived session. It then reloads each invoice in its own session and copies unit
        /// prices from order lines with the same Good ID. Each invoice commits on its own, so a
        /// failure rolls back only the current invoice, keeps earlier ones committed, and is
        /// rethrown with just its message.
        /// </summary>
        public void PropagatePriceForAllFactors()
        {

            DBSession oneSession = new DBSession();
            IList<CFlourInvoice> invoices = null;
            try
            {
                invoices = oneSession.Session.CreateQuery("from CFlourInvoice fi where  fi.RefSaleDoc.ID=" + ID.ToString() + " order by fi.GenericDoc.DocDate asc").List<CFlourInvoice>();
            }
            catch (Exception mex)
            {
                throw new Exception(mex.Message);
            }
            finally
            {
                // The session closes whether or not the query succeeds; afterwards the loaded
                // invoices are used only for their IDs.
                oneSession.Close();
            }

            foreach (CFlourInvoice invoice in invoices)
            {
                DBSession newDBs = new DBSession();
                try
                {
                    CFlourInvoice UpdatingInvoice = Get<CFlourInvoice>(newDBs, invoice.ID);
                    foreach (CFlourSaleDocItem newInvIteem in UpdatingInvoice.Items)
                    {
                        foreach (CFlourSaleDocItem orderItemItem in Items)
                        {
                            // If several order lines share a good, the price of the last matching
                            // line wins.
                            if (newInvIteem.Good.ID == orderItemItem.Good.ID)
                                newInvIteem.UnitAmount = orderItemItem.UnitAmount;
                        }

                    }
                    UpdatingInvoice.Save(newDBs);
                    newDBs.Commit();

                }
                catch (Exception mex)
                {
                    newDBs.Rollback();
                    throw new Exception(mex.Message);
                }
            }
        }
    }
}
