/*
 * Keeps a flour sales invoice in step with the port permit items that ship its goods.
 * GetFlourInvoices turns search arguments into one HQL filter and returns FlourSaleDocProxy rows
 * rather than full invoices. For an invoice without RefSaleDoc, Validate moves DeliveryStatus
 * between Delivered and Deliverable, and idling or deletion is refused while permits exist. For an
 * invoice with RefSaleDoc, Save links lines to their permit items, or unlinks them when idle, and
 * Delete unlinks them. CopyTo builds a reject invoice from permit items with pending reject
 * weight, saves it, then points those items at the new lines.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solvorio.Common;
using Solvorio.Good;
using Solvorio.Sale;
using NHibernate;
using Solvorio.Resource;
using Solvorio.Inventory;
using Solvorio.AccessControl;
using Solvorio.CommonWin;
using Solvorio.Kernel;

namespace Solvorio.Flour
{
    public class CFlourInvoice : CInvoice, IFlourSaleDoc, IPersistable
    {
        
        private EDeliveryStatus deliverystatus;
        /// <summary>
        /// Collects lines removed through RemoveItem; this class only adds to it, and the setter
        /// can replace the whole list.
        /// </summary>
        private IList removeItems = new ArrayList();

        public EDeliveryStatus DeliveryStatus
        {
            get { return deliverystatus; }
            set { deliverystatus = value; }
        }


        /// <summary>
        /// Not stored on this object: both the getter and the setter go through CFlourMgr, which
        /// works out or records the status from the invoice.
        /// </summary>
        public EMixedStatus MixedStatus
        {
            get
            {
                return CFlourMgr.GetSaleDocMixedStatus(this);
            }
            set
            {
                CFlourMgr.SetSaleDocMixedStatus(value, this);
            }
        }

        public System.Collections.IList RemoveItems
        {
            get { return removeItems; }
            set { removeItems = value; }
        }
        /// <summary>
        /// CopyTo calls NewItem on its target for every reject line, so each new line is a
        /// CFlourSaleDocItem set up by the base initializer.
        /// </summary>
        public override CAbstractSaleDocItem NewItem()
        {
            CFlourSaleDocItem item = new CFlourSaleDocItem();
            this.InitializeNewSaleDocItem(item);
            return item;
        }

        /// <summary>
        /// A zero document number and an empty date string mean "no bound". Customer IDs are
        /// comma-separated and each is trimmed and parsed as an int, so " 3, 7" becomes
        /// "d.Customer.ID In (3,7)", and a non-numeric entry throws a FormatException.
        /// </summary>
        public static IList GetFlourInvoices(Type xType, int xFromDocNo, int xToDocNo, string xFromDocDate, string xToDocDate, int xDocStatus, int xDeliveryStatus, string xCustomerIDs, IGood xGood, bool xIdleStatus, EInvoiceKind xKind)
        {
            string condition = null;
            if (xFromDocNo != 0 || xToDocNo != 0)
                condition = Condition.Merge(condition, Condition.MakeNumeric("d.GenericDoc.DocNo", Convert.ToString(xFromDocNo), Convert.ToString(xToDocNo)));
            if (xFromDocDate != "" || xToDocDate != "")
                condition = Condition.Merge(condition, Condition.Make("d.GenericDoc.DocDate", xFromDocDate, xToDocDate));
            if (!BehOther.Empty(xCustomerIDs))
                condition = Condition.Merge(condition, "d.Customer.ID In (" + string.Join(",", xCustomerIDs.Split(',').Select(x => Convert.ToInt32(x.Trim()).ToString()).ToArray()) + ")");
            // Keeps invoices that have at least one CFlourSaleDocItem whose good has the given ID.
            if (xGood != null)
                condition = Condition.Merge(condition, xGood.ID.ToString() + " In (Select i.Good.ID From CFlourSaleDocItem i Where i.SaleDoc = d.ID)");
            // With idle documents excluded, an IsIdle of false or null counts as active. The
            // status arguments are bit masks: a mask of 6 keeps any document with bit 2 or bit 4
            // set.
            if (!xIdleStatus)
            {
                condition = Condition.Merge(condition, " ( d.IsIdle = " + xIdleStatus + " or d.IsIdle IS NULL )");
                if (xDocStatus > 0) condition = Condition.Merge(condition, "d.GenericDoc.DocStatus&" + xDocStatus.ToString() + "<>0");
                if (xDeliveryStatus > 0) condition = Condition.Merge(condition, "d.DeliveryStatus&" + Convert.ToString(xDeliveryStatus) + "<>0");
            }
            else
            {
                // With idle documents included and a status mask given, idle documents pass
                // whatever their status. Without a mask, only idle documents are returned.
                if (xDocStatus > 0)
                    condition = Condition.Merge(condition, " ( d.IsIdle = " + xIdleStatus + " or d.GenericDoc.DocStatus&" + xDocStatus.ToString() + "<>0 ) ");
                else
                    condition = Condition.Merge(condition, "d.IsIdle = " + (xIdleStatus ? 1 : 0));
                if (xDeliveryStatus > 0) condition = Condition.Merge(condition, "d.DeliveryStatus&" + Convert.ToString(xDeliveryStatus) + "<>0");
            }
            // kindeAadi always filters to that kind. kindomdeForooshi filters to its own kind only
            // for users holding VIEW_KIND2. Users without that permission are limited to
            // kindeAadi. Permitted users asking for any other kind get no kind filter.
            if ((xKind == EInvoiceKind.kindomdeForooshi && AccessMgr.Instance().IsPermitted("VIEW_KIND2")) || xKind == EInvoiceKind.kindeAadi)
                condition = Condition.Merge(condition, "d.InvoiceKind = " + (int)xKind);
            else
                if (!AccessMgr.Instance().IsPermitted("VIEW_KIND2"))
                    condition = Condition.Merge(condition, "d.InvoiceKind = " + (int)EInvoiceKind.kindeAadi);
            // Merged conditions carry no "Where", so it is added once here; with no filters the
            // query has no Where clause.
            if (condition != null) condition = " Where " + condition;
            DBSession dbs = new DBSession();
            // "{0}" is the alias placeholder, filled with "d" by string.Format below. The order of
            // this list fixes the column indexes read into each proxy, so both places must change
            // together.
            List<string> attributs = new List<string>(new string[] { "{0}.ID", "{0}.GenericDoc.DocNo As DocNo", "{0}.GenericDoc.DocDate As DocDate", "{0}.Customer.Person.Name as CustomerName",
             "{0}.GenericDoc.Comments As Comments", "{0}.GenericDoc.DocStatus As DocStatus", "{0}.DeliveryStatus As DeliveryStatus",
                "Case When IsNull({0}.RefSaleDoc.ID,0)=0 Then 0 Else 1 End As HasRefSaleDoc","{0}.PersistPayableAmount",
                 "{0}.AttachmentCount", "{0}.IsIdle"
            });
            // xType.ToString() is used as the HQL entity name. Results come newest date first,
            // then highest number first.
            IList XInvoice = dbs.Session.CreateQuery("Select " + string.Format(string.Join(",", attributs.ToArray()), "d")
                                            + " From " + xType.ToString() + " d " + condition + " Order By d.GenericDoc.DocDate Desc, d.GenericDoc.DocNo Desc").List();
            // The session is closed before mapping; after this point only the scalar columns of
            // the returned rows are read.
            dbs.Close();

            List<FlourSaleDocProxy> resultList = new List<FlourSaleDocProxy>();

            // Each row is an object array in attribute order; the 0/1 HasRefSaleDoc column becomes
            // a bool.
            foreach (System.Array xx in XInvoice)
            {
                FlourSaleDocProxy fwp = new FlourSaleDocProxy()
                {
                     ID = Convert.ToInt32(xx.GetValue(0)),
                    DocNo = Convert.ToInt32(xx.GetValue(1)),
                    DocDate = Convert.ToString(xx.GetValue(2)),
                    CustomerName = Convert.ToString(xx.GetValue(3)),
                    Comments = Convert.ToString(xx.GetValue(4)),
                    DocStatus = Convert.ToInt32(xx.GetValue(5)),
                    DeliveryStatus = Convert.ToInt32(xx.GetValue(6)),
                    HasRefSaleDoc = Convert.ToBoolean(xx.GetValue(7)),
                    PersistPayableAmount = Convert.ToDouble(xx.GetValue(8)),
                    AttachmentCount = Convert.ToInt32(xx.GetValue(9)),
                    IsIdle = Convert.ToBoolean(xx.GetValue(10))

                };


                resultList.Add(fwp);

            }

            return resultList;

        }

        /// <summary>
        /// Returns this invoice's permit items that are on valid permits, have positive reject
        /// weight and have no reject invoice line yet. The caller's session is used and left open,
        /// because CopyTo edits and saves these same objects.
        /// </summary>
        public IList PortPermitItemHasReject(DBSession dbs)
        {
            return dbs.Session.CreateQuery("from CPortPermitItem ppi \r\n " +
                                                "                              where  ppi.RejectInvoiceItem is null \r\n " +
                                                "                               and ppi.PortPermit.Validation=:xValid \r\n " +
                                                "                               and ppi.RejectWeigh>0\r\n " +
                                                "                               and  ppi.InvoiceItem.SaleDoc.ID= :xInvoiceID")
                                          .SetInt32("xValid", (int)EValidation.Valid)
                                          .SetInt32("xInvoiceID", this.ID).List();
        }

        /// <summary>
        /// Uses the same rule across all non-idle invoices. With no distinct, an invoice with
        /// several such items appears once per item.
        /// </summary>
        public static IList GetInvoicesHasRejectItem()
        {
            DBSession dbs = new DBSession();
            IList resultList = dbs.Session.CreateQuery("select ppi.InvoiceItem.SaleDoc from CPortPermitItem ppi \r\n " +
                                            "                              where  ppi.RejectInvoiceItem is null \r\n " +
                                            "                               and ppi.InvoiceItem.SaleDoc.IsIdle=0 \r\n" +
                                            "                               and ppi.PortPermit.Validation=:xValid  \r\n " +
                                            "                               and ppi.RejectWeigh>0 ")
                                      .SetInt32("xValid", (int)EValidation.Valid)
                                      .List();
            dbs.Close();
            return resultList;
        }
        /// <summary>
        /// After the base checks, each line's InputQty must be at least the larger of ExportedQty
        /// and PermitedQty unless OmdeForoshi is true. For example, exported 40 and permitted 50
        /// make an InputQty of 45 throw.
        /// </summary>
        public override void Validate(DBSession dbs)
        {
            base.Validate(dbs);
            foreach (CFlourSaleDocItem item in this.Items)
            {
                if (!OmdeForoshi)
                    if (item.InputQty < Math.Max(item.ExportedQty, item.PermitedQty))
                        throw new Exception(ResourceMgr.Instance().GetString("مقدار فاكتور كالاي " + item.GoodName + "از مقدار پروانه خروج  كمتر است"));
            }

            // Only for invoices without RefSaleDoc, and it changes DeliveryStatus as a side
            // effect. Delivered drops to Deliverable if any line has a nonzero PureRemainedQty.
            // Deliverable rises to Delivered when the remainders sum to exactly 0, so remainders
            // of 5 and -5 also count as delivered.
            double sum = 0;
            if (RefSaleDoc == null)
            {
                if (DeliveryStatus == EDeliveryStatus.Delivered)
                {
                    foreach (CFlourSaleDocItem doneItem in this.Items)
                    {
                        if (doneItem.PureRemainedQty != 0)
                            if (DeliveryStatus == EDeliveryStatus.Delivered)
                                DeliveryStatus = EDeliveryStatus.Deliverable;
                    }
                }
                else if (DeliveryStatus == EDeliveryStatus.Deliverable)
                {
                    foreach (CFlourSaleDocItem deliverableItem in this.Items)
                    {
                        sum = sum + deliverableItem.PureRemainedQty;
                    }
                    if (sum == 0)
                    {
                        DeliveryStatus = EDeliveryStatus.Delivered;
                    }
                }
            }
            // IsIdle is set back to false before throwing, so the object in memory is active again
            // after the idling attempt fails.
            if (RefSaleDoc == null && IsIdle && CFlourMgr.Instance().HasValidPortPermit(this.ID, dbs))
            {
                this.IsIdle = false;
                throw new Exception(ResourceMgr.Instance().GetString("فاكتور خرده فروشي ميباشد و شامل پروانه يا مجوز معتبر است لذا قابل ابطال نمي باشد"));
            }

        }

        /// <summary>
        /// True only for saved invoices with RefSaleDoc, so a newly converted invoice still goes
        /// through the quantity check in Validate.
        /// </summary>
        public bool OmdeForoshi
        {
            get
            {
                if (!this.IsNew && RefSaleDoc != null)
                    return true;
                else
                    return false;
            }

        }
    

        /// <summary>
        /// A new invoice that has RefSaleDoc is stored as sold and fully delivered. Permit links
        /// change only after the base save, and only for invoices with RefSaleDoc.
        /// </summary>
        public override void Save(DBSession xDbs)
        {
            if (this.IsNew)
                if (RefSaleDoc != null)
                {
                    DocStatus = EDocStatus.saled;
                    DeliveryStatus = EDeliveryStatus.Delivered;
                }


            base.Save(xDbs);

            if (RefSaleDoc != null)
            {
                if (!IsIdle)
                {
                    foreach (CFlourSaleDocItem doneItem in this.Items)
                    {
                        if (doneItem.RelatedPortpermitItem != null)
                        {
                            // The permit item is fetched by ID in the same session before it is
                            // changed, and its reject link is set only when it has reject weight.
                            CPortPermitItem ppItem = (CPortPermitItem)xDbs.Get(typeof(CPortPermitItem), doneItem.RelatedPortpermitItem.ID);
                            ppItem.InvoiceItem = doneItem;
                            if (ppItem.RejectWeigh > 0)
                                ppItem.RejectInvoiceItem = doneItem;
                            xDbs.Save(ppItem);
                        }
                    }
                }
                else
                {
                    // The reject link is cleared first: its update filters on InvoiceItem, so it
                    // must run while InvoiceItem still points at this invoice's lines.
                    xDbs.Session.CreateQuery("update CPortPermitItem set RejectInvoiceItem=null where OrderItem is not null and RejectWeigh>0 and InvoiceItem in (select sdi.ID from CSaleDocItem sdi where sdi.SaleDoc=" + this.ID + ")").ExecuteUpdate();
                    // Only permit items with OrderItem set are unlinked; this invoice's ID is
                    // written into the HQL text.
                    xDbs.Session.CreateQuery("update CPortPermitItem set InvoiceItem=null where OrderItem is not null and InvoiceItem in (select sdi.ID from CSaleDocItem sdi where sdi.SaleDoc=" + this.ID + ")").ExecuteUpdate();


                }
            }

        }

        /// <summary>
        /// Every exception, including one from base.Delete, is shown in a message box and turned
        /// into a return value of 0, so callers get 0 and no exception.
        /// </summary>
        public override int Delete(DBSession xdbs)
        {
            try
            {
                // An invoice without RefSaleDoc can be deleted only when it has no port permit at
                // all.
                if (RefSaleDoc == null && CFlourMgr.Instance().HasPortPermit(this.ID, xdbs))
                    throw new Exception(ResourceMgr.Instance().GetString("فاكتور خرده فروشي ميباشد و شامل پروانه يا مجوز  است لذا قابل حذف نمي باشد"));

                if (RefSaleDoc != null)
                {
                    // The same rule holds here as in Save: clear RejectInvoiceItem first, because
                    // its update matches on InvoiceItem.
                    DownToDraft(xdbs);
                    xdbs.Session.CreateQuery("update CPortPermitItem set RejectInvoiceItem=null where OrderItem is not null and RejectWeigh>0 and InvoiceItem in (select sdi.ID from CSaleDocItem sdi where sdi.SaleDoc=" + this.ID + ")").ExecuteUpdate();
                    xdbs.Session.CreateQuery("update CPortPermitItem set InvoiceItem=null where OrderItem is not null and InvoiceItem in (select sdi.ID from CSaleDocItem sdi where sdi.SaleDoc=" + this.ID + ")").ExecuteUpdate();
                }
                else
                {
                    // Unlike the RefSaleDoc branch, these updates do not require OrderItem, so
                    // every permit item pointing at this invoice's lines is unlinked.
                    xdbs.Session.CreateQuery("update CPortPermitItem set RejectInvoiceItem=null " +
                                                "where  RejectWeigh>0 and InvoiceItem in (select sdi.ID from CSaleDocItem sdi where sdi.SaleDoc=" + this.ID + ")").ExecuteUpdate();
                    xdbs.Session.CreateQuery("update CPortPermitItem set InvoiceItem=null " +
                                                 " where InvoiceItem in (select sdi.ID from CSaleDocItem sdi where sdi.SaleDoc=" + this.ID + ")").ExecuteUpdate();
                }
                return base.Delete(xdbs);
            }
            catch (Exception ex)
            {
                BehWinForms.Msg(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// The base removal runs first, then the line is recorded in RemoveItems.
        /// </summary>
        public override void RemoveItem(CAbstractSaleDocItem xItem)
        {
            base.RemoveItem(xItem);
            RemoveItems.Add(xItem);
        }

        /// <summary>
        /// Null from CopyTo, which means there was nothing to reject, is passed through without
        /// setting RefSaleDoc.
        /// </summary>
        public override CAbstractSaleDoc ConvertTo(Type xType, DBSession dbs)
        {
            CAbstractSaleDoc retValue = CopyTo(xType, dbs);
            if (retValue != null)
                retValue.RefSaleDoc = this;
            return retValue;
        }
        
        /// <summary>
        /// The same type uses the base copy. Any other type is treated as a CRejectInvoice whose
        /// RefInvoice is this invoice, and the result is saved here.
        /// </summary>
        public override CAbstractSaleDoc CopyTo(Type xType, DBSession dbs)
        {
            if (xType == typeof(CFlourInvoice))
                return base.CopyTo(xType, dbs);
            CAbstractSaleDoc target = null;
            target = CAbstractSaleDoc.NewSaleDoc(xType, dbs);
            target.SalePrice = SalePrice;
            target.Customer = Customer;
            target.DeliveryAddress = DeliveryAddress;
            target.RefSaleDoc = null;
            (target as CRejectInvoice).RefInvoice = this;
            target.Hint = ResourceMgr.Instance().GetString("مرجع: ") + (target as CRejectInvoice).RefInvoice.DocDescription + "\n";
            // Each pending permit item becomes one line: Qty is RejectWeigh, and InputQty is
            // RejectGunnyCount for packed goods, otherwise RejectWeigh. A line with InputQty of 0
            // or less is dropped, but null keeps newitems index-aligned with arjList, so [packed A
            // with gunny 0, B of 120] gives [null, line B].
            IList arjList = PortPermitItemHasReject(dbs);
            ArrayList newitems = new ArrayList();
            foreach (CPortPermitItem arj in arjList)
            {
                CAbstractSaleDocItem newItem = target.NewItem();
                arj.InvoiceItem.CopyTo(newItem);
                newItem.Qty = arj.RejectWeigh;
                newItem.Dsc = "مرجوعي از ش پ :" + arj.PortDocNumber;
                newItem.InputQty = arj.InvoiceItem.IsPacking ? arj.RejectGunnyCount : arj.RejectWeigh;
                if (newItem.InputQty > 0)
                {
                    target.Items.Add(newItem);
                    newitems.Add(newItem);
                }
                else newitems.Add(null);
            }

            // With no lines, nothing is saved and the target from NewSaleDoc is left unsaved.
            if (target.Items.Count == 0)
                return null;

            // Discount, tax flag and appendices are copied after the lines, and the tax is
            // calculated once all of them are in place.
            target.Discount = Discount;
            target.HasTax = HasTax;
            foreach (CAbstractSaleDocApx apx in Apxes)
            {
                target.AddApx(apx.ApxRef, apx.Amount);
            }
            target.CalcTotalTaxAmount();
            // The target is saved before any permit item is pointed at its new lines.
            target.DocStatus = EDocStatus.saled;
            target.Save(dbs);
            // Once RejectInvoiceItem is set, PortPermitItemHasReject no longer returns these
            // items, so converting the same invoice again yields null.
            for (int cnt = 0; cnt < arjList.Count; cnt++)
            {
                if (newitems[cnt] == null)
                    continue;
                (arjList[cnt] as CPortPermitItem).RejectInvoiceItem = newitems[cnt] as CSaleDocItem;
                (arjList[cnt] as CPortPermitItem).Save(dbs);
            }
            return target;
        }

        
    }
}
