/*
 * Models one line of a port permit: a good, a customer, weights and sack counts, linked to a sale
 * order or invoice line and optionally to a reject invoice line. The static methods turn selected
 * permit lines into a sale invoice or a reject invoice. Each run uses its own DBSession, saves the
 * new document before the permit lines that now point at its lines, and commits once. The delete
 * methods reverse this by unlinking the permit lines and moving the document back to draft. Most
 * display properties return an empty string, "-" or 0 instead of throwing when a link is missing.
 */
using System;
using System.Collections.Generic;

using NHibernate;
using Iesi.Collections;
using System.Collections;

using Solvorio.Common;
using Solvorio.Sale;
using Solvorio.Good;
using Solvorio.Customer;
using Solvorio.Resource;
using Solvorio.CommonWin;
using Solvorio.Kernel;
using Solvorio.Inventory;

namespace Solvorio.Flour
{
    #region CPortPermitItem
    public class CPortPermitItem : CPersistable
    {
        #region Constructors

        public CPortPermitItem() { }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Throws on the first failed rule: permit weight below 1, no permit, or no order or
        /// invoice line. The weight check against the remaining order quantity runs only for a
        /// positive port document weight on a permit without packaging.
        /// </summary>
        new public void Validate(DBSession dbs)
        {
            if (PortPermitWeigh < 1)
                throw new Exception("وزن اقلام صحيح نمي باشد!");
            if (PortPermit == null)
                throw new Exception("محوز اقلام مشخص نمي باشد!");
            if (SaleDocItem == null)
                throw new Exception("شماره سفارش يا فاكتور اقلام تعيين نشده است!");
            if (PortDocWeigh > 0 && !PortPermit.HasPackaging)
            {
                if (PortPermit.DocNoPortDoc == 0)
                    if (SaleDocItem.OutputUnitRemained < PortDocWeigh)
                        throw new Exception("وزن بار از مقدارمانده سفارش بيشتر است!");
                // Once the permit has a port document number, the item's own weight is added to
                // the remainder before comparing. For example, remainder 0 and weight 500 gives
                // 500, which is not below 500, so it passes.
                if (PortPermit.DocNoPortDoc > 0)
                    if (SaleDocItem.OutputUnitRemained + PortDocWeigh < PortDocWeigh)
                        throw new Exception("وزن بار از مقدارمانده سفارش بيشتر است!");
            }
        }
        public CPortPermitItem Clone()
        {
            CPortPermitItem item = new CPortPermitItem();
            Copy(item);
            return item;
        }

        /// <summary>
        /// Copies references, not the objects behind them, so the clone and the source share the
        /// permit, good, customer and sale lines. PortDocWeigh, PortDocGuunyCount,
        /// RejectInvoiceItem and PcNumbers are not copied.
        /// </summary>
        public void Copy(CPortPermitItem xCopyTo)
        {
            xCopyTo.InvoiceItem = InvoiceItem;
            xCopyTo.OrderItem = OrderItem;
            xCopyTo.PortPermit = PortPermit;
            xCopyTo.PortPermitGuunyCount = PortPermitGuunyCount;
            xCopyTo.GuunyWeigh = GuunyWeigh;
            xCopyTo.Good = Good;
            xCopyTo.Customer = Customer;
            xCopyTo.PortPermitWeigh = PortPermitWeigh;
            xCopyTo.PortPermitGuunyCount = portPermitGuunyCount;
            xCopyTo.OrderNumber = OrderNumber;
            xCopyTo.RejectWeigh = RejectWeigh;
            xCopyTo.GuunyWeigh = GuunyWeigh;
            xCopyTo.SaleDocItemBrief = SaleDocItemBrief;
        }

        /// <summary>
        /// The "{0}" placeholder is replaced with the query alias in Get, so xID 7 gives "
        /// ppi.PortPermit.Weighing.ID=7".
        /// </summary>
        public static CPortPermitItem GetByWeighing(int xID)
        {
            return Get(" {0}.PortPermit.Weighing.ID=" + xID);
        }

        /// <summary>
        /// cnd is spliced into the HQL text as it stands and must refer to the entity through
        /// "{0}". Only the first match is returned, or null if none; the session is closed even
        /// when the query throws.
        /// </summary>
        public static CPortPermitItem Get(string cnd)
        {
            DBSession dbs = new DBSession();
            try
            {
                cnd = string.Format(cnd, "ppi");
                return dbs.Session.CreateQuery("from CPortPermitItem ppi " +
                    " where " + cnd).SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity).SetMaxResults(1).UniqueResult<CPortPermitItem>();
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// Builds a draft sale invoice from the given permit lines and links each line to its new
        /// invoice line. Returns null if no line was produced. Any failure rolls back and is
        /// rethrown with the original message appended.
        /// </summary>
        static public CInvoice CreateInvoice(IList xPortDocItemList, CFlourInvoice xInvoice, string xDate)
        {
            Dictionary<int, CAbstractSaleDocItem> dic = new Dictionary<int, CAbstractSaleDocItem>();
            Dictionary<int, CAbstractSaleDocItem> dicForApxRemained = new Dictionary<int, CAbstractSaleDocItem>();
            Dictionary<int, CAbstractSaleDocItem> dicMainOrder = new Dictionary<int, CAbstractSaleDocItem>();
            DBSession dbs = new DBSession();
            try
            {
                List<int> lstIDs = new List<int>(xPortDocItemList.Count);
                foreach (CPortPermitItem item in xPortDocItemList)
                {
                    lstIDs.Add(item.ID);
                }

                // Stops the whole run if any selected line already points at an invoice line, so a
                // permit line is never billed twice.
                IList lstPortDocItemCheck = dbs.Session.CreateQuery("Select ppi from CPortPermitItem ppi where ppi.InvoiceItem is not null" +
                    " and ppi.ID in (:xIDs)").SetParameterList("xIDs", lstIDs).List();

                if (lstPortDocItemCheck.Count > 0)
                    throw new Exception("براي تعدادي از ايتم هاي انتخاب شده قبلا فاكتور صادر شده است");

                CFlourInvoice inv = xInvoice;
                // A passed invoice is reused after its items, generated lines and additions are
                // cleared. Without one, a fresh CFlourInvoice is created.
                if (inv == null)
                    inv = (CFlourInvoice)CAbstractSaleDoc.NewSaleDoc(typeof(CFlourInvoice));
                else
                {
                    inv.Items.Clear();
                    inv.GenLdItems.Clear();
                    inv.Apxes.Clear();
                }
                CAbstractSaleDocItem barItem = null;

                foreach (CPortPermitItem item in xPortDocItemList)
                {
                    // The first line's customer becomes the invoice customer. A different customer
                    // is rejected only when a new invoice is being built, not when one was passed
                    // in.
                    if (inv.Customer == null)
                        inv.Customer = item.Customer;
                    else if (inv.Customer.ID != item.Customer.ID && xInvoice == null)
                        throw new Exception("ايتم هاي انتخاب شده جهت ايجاد فاكتور متعلق به بيش از يك مشتري است:");

                    inv.DocDate = xDate;
                    // Set on every pass, so the invoice refers to the sale document of the last
                    // line in the list.
                    inv.RefSaleDoc = item.SaleDocItem.SaleDoc;

                    if (!dic.ContainsKey(item.SaleDocItemID))
                    {
                        barItem = inv.NewItem();
                        barItem.Good = item.Good;
                        // Links the permit line to its invoice line now. It is persisted only by
                        // the save loop after the invoice is saved.
                        item.InvoiceItem = (CFlourSaleDocItem)barItem;
                        barItem.Dsc = item.SaleDocDocNo + " پروانه " + item.portPermit.DocNoPortDoc;

                        barItem.Discount = item.SaleDocItem.Discount;
                        barItem.DiscountType = item.SaleDocItem.DiscountType;

                        inv.Items.Add(barItem);

                        // Packed goods are billed by sack count with the order's packing and unit.
                        // Bulk goods use the good's unit and bill the port document weight as the
                        // quantity.
                        if (item.SaleDocItem.Packing != null)
                        {
                            barItem.Packing = item.SaleDocItem.Packing;
                            barItem.Unit = item.SaleDocItem.Unit;
                            barItem.UnitAmount = item.SaleDocItem.UnitAmount;
                            barItem.PackCount = item.PortDocGuunyCount;
                        }
                        else
                        {
                            barItem.Unit = item.Good.Unit;
                            barItem.UnitAmount = item.SaleDocItem.UnitAmount;
                            barItem.PackCount = item.PortDocWeigh;
                            ((CFlourSaleDocItem)barItem).ExportedQty = item.PortDocWeigh;//should be porteddocweight not portpermit
                        }
                    }
                    else
                    {
                        barItem = dic[item.SaleDocItemID];
                        barItem.Dsc += ",پ " + item.PortPermit.DocNoPortDoc.ToString();
                        barItem.InputQty = barItem.InputQty + item.PortDocWeigh;
                    }

                    // Reject weight is taken off only when there is no reject invoice line yet, or
                    // the reject line is this same invoice line.
                    if (item.RejectWeigh > 0)
                        if (item.RejectInvoiceItem == null ||
                            (item.RejectInvoiceItem != null &&
                            item.InvoiceItem.ID == item.RejectInvoiceItem.ID))
                        {
                            if (item.SaleDocItem.Packing != null)
                            {
                                barItem.Qty -= item.RejectWeigh; //bcz of giving 1st packiing
                                barItem.InputQty = barItem.Qty;//bcz of giving 2nd packiing
                                // Sacks are recovered from weight: reject 100 with QtyInVase 50
                                // and VaseInPack 1 lowers PackCount by 2.
                                barItem.PackCount -= (item.RejectWeigh / barItem.Packing.QtyInVase) * barItem.Packing.VaseInPack;//bcz of givin 3rd packiing
                            }
                            else
                            {
                                barItem.PackCount -= item.RejectWeigh;
                                ((CFlourSaleDocItem)barItem).ExportedQty -= item.RejectWeigh;
                            }

                            barItem.UnitAmount = item.SaleDocItem.UnitAmount;

                            // Appends the rejected amount to the description.
                            barItem.Dsc = barItem.Dsc + " م " + item.RejectWeigh;

                        }

                    // Checked after each line, so an order with no price aborts the run and rolls
                    // back.
                    if (barItem.UnitAmount <= 0)
                    {
                        throw new Exception("قيمت سفارش " + item.SaleDocDocNo + " " + item.GoodName + " تعيين نشده!");
                    }
                }

                if (inv.Items.Count == 0)
                    return null;

                //AddTaxApx
                inv.CalcTotalTaxAmount();

                // The referenced sale document is loaded as a CFlourOrder. If it is another type,
                // the cast throws and the run is rolled back.
                CFlourOrder sob = (CFlourOrder)dbs.Session.Get(typeof(CFlourOrder), inv.RefSaleDoc.ID);

                //copy header and Apx details
                inv.Discount = inv.RefSaleDoc.Discount;
                inv.HasTax = inv.RefSaleDoc.HasTax;
                
                foreach (CAbstractSaleDocApx item in sob.Apxes)
                {
                    inv.AddApx(item.ApxRef, item.Amount);
                }

                // The invoice must be saved before the permit lines, because the lines reference
                // its new items.
                inv.Save(dbs);

                foreach (CPortPermitItem item in xPortDocItemList)
                {
                    dbs.Save(item);
                }
                dbs.Commit();
                return inv;
            }
            catch (Exception ex)
            {
                try { dbs.Rollback(); }
                catch { }
                throw new Exception("توليد پيش نويس  فاكتور فروش با خطا مواجه شد! علت خطا: " + ex.Message);
            }
        }

        /// <summary>
        /// Reverses CreateInvoice for every permit line that shares this line's invoice line. It
        /// refuses lines that have no order item, and any line that already has a reject invoice
        /// aborts the whole delete.
        /// </summary>
        public void FactorDelete()
        {
            if (orderItem == null)
                throw new Exception("فاكتور اين پروانه متعلق به مشتري نقدي (فاكتور خرده فروشي)است لذا قابل حذف نمي باشد");
            DBSession dbs = new DBSession();
            try
            {
                CAbstractSaleDoc doc = null;
                IList lst = dbs.Session.CreateQuery(
                    "from CPortPermitItem pdi where pdi.InvoiceItem.ID=:xID ")
                    .SetInt32("xID", this.InvoiceItem.ID).List();
                foreach (CPortPermitItem item in lst)
                {
                    if (item.RejectInvoiceItem != null)
                        throw new Exception("در پروانه شماره " + item.PortPermit.DocNoPortDoc +
                            " فاكتور مرجوعي با شماره " + item.RejectInvoiceItem.SaleDoc.DocNo +
                            " صادر شده لذا اين فاكتور قابل حذف نمي باشد!");
                    doc = item.InvoiceItem.SaleDoc;
                    // The document is moved back to draft before the lines are unlinked. Both
                    // links are cleared and each line is saved in the same session.
                    doc.DownToDraft(dbs);
                    item.InvoiceItem = null;
                    item.RejectInvoiceItem = null;
                    dbs.Save(item);
                }
                (doc as CInvoice).SetIdle(dbs);
                dbs.Commit();
            }
            catch (Exception ex)
            {
                try { dbs.Rollback(); }
                catch { }
                throw new Exception("حذف فاكتور با خطا مواجه شد! علت خطا: " + ex.Message);
            }

        }

        /// <summary>
        /// Builds a confirmed reject invoice with one line per permit line, billing its reject
        /// weight at the order's unit price. Every permit line must already have a sale invoice
        /// line.
        /// </summary>
        static public CRejectInvoice CreateRejectFactor(IList xPortDocItemList, CFlourRejectInvoice xRejectInvoice)
        {
            DBSession dbs = new DBSession();
            try
            {
                CFlourRejectInvoice inv = xRejectInvoice;
                if (inv == null)
                    inv = (CFlourRejectInvoice)CAbstractSaleDoc.NewSaleDoc(typeof(CFlourRejectInvoice));
                else
                {
                    inv.Items.Clear();
                    inv.GenLdItems.Clear();
                    inv.Apxes.Clear();
                }

                foreach (CPortPermitItem item in xPortDocItemList)
                {
                    if (item.InvoiceItem == null)
                        throw new Exception("قبلا براي پروانه " + item.PortDocNumber + " فاكتور فروش صادر نشده!");

                    // As in CreateInvoice, a customer mismatch is an error only when a new reject
                    // invoice is being created.
                    if (inv.Customer == null)
                        inv.Customer = item.Customer;
                    else if (inv.Customer.ID != item.Customer.ID && xRejectInvoice == null)
                        throw new Exception("ايتم هاي انتخاب شده جهت ايجاد فاكتور متعلق به بيش از يك مشتري است:" + inv.Customer.Name +
                             " و " + item.Customer.Name);

                    inv.RefSaleDoc = item.SaleDocItem.SaleDoc;
                    inv.DocStatus = EDocStatus.Confirmed;
                    CAbstractSaleDocItem ld = inv.NewItem();
                    // Links the permit line to its reject line. It is saved after the reject
                    // invoice, so the link points at a stored item.
                    item.RejectInvoiceItem = (CSaleDocItem)ld;
                    ld.Good = item.Good;
                    ld.Unit = item.SaleDocItem.Unit;
                    ld.UnitAmount = item.SaleDocItem.UnitAmount;
                    ld.Dsc = item.SaleDocDocNo + " پ " + item.PortDocNumber;
                    ld.PackCount = item.RejectWeigh;
                    if (ld.UnitAmount <= 0)
                    {
                        throw new Exception("قيمت حواله " + item.SaleDocDocNo + " " + item.GoodName + " تعيين نشده!");
                    }
                    inv.Items.Add(ld);
                }

                if (inv.Items.Count == 0)
                    return null;

                // The reject invoice is saved first, then each permit line, then a single commit.
                inv.Save(dbs);

                foreach (CPortPermitItem item in xPortDocItemList)
                {
                    dbs.Save(item);
                }
                dbs.Commit();
                return inv;
            }
            catch (Exception ex)
            {
                try { dbs.Rollback(); }
                catch { }
                throw new Exception("توليد پيش نويس  فاكتور مرجوعي با خطا مواجه شد! علت خطا: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlinks every permit line from this line's reject invoice line and commits. It then
        /// deletes the document in a second session, so the unlinking is already committed before
        /// the delete runs. Errors show a message box instead of being rethrown.
        /// </summary>
        public void RejectFactorDelete()
        {
            DBSession dbs = new DBSession();
            try
            {
                CAbstractSaleDoc doc = null;
                IList lst = dbs.Session.CreateQuery(
                    "from CPortPermitItem pdi where pdi.RejectInvoiceItem.ID=:xID")
                    .SetInt32("xID", this.RejectInvoiceItem.ID).List();
                foreach (CPortPermitItem item in lst)
                {
                    doc = item.RejectInvoiceItem.SaleDoc;
                    doc.DownToDraft(dbs);
                    item.RejectInvoiceItem = null;
                    dbs.Save(item);
                }
                dbs.Commit();
                dbs = new DBSession();
                doc.Delete(dbs);
                dbs.Commit();

            }
            catch (Exception)
            {
                dbs.Rollback();
                BehWinForms.Msg(MsgKind.Error, "خطا در حذف فاكتور فروش");
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Builds the text for the log from the sale document number, permit weight and customer
        /// name.
        /// </summary>
        public override string LogDescription
        {
            get
            {
                return "/ " + SaleDocDocNo +
                    "    مقدار: " + PortPermitWeigh + ": مشتري:  " + CustomerName;
            }
        }
        public CPortPermit PortPermit
        {
            get { return portPermit; }
            set { portPermit = value; }
        }
        public int PortPermitID
        {
            get { return portPermit == null ? 0 : portPermit.ID; }
        }

        public IGood Good
        {
            get { return good; }
            set { good = value; }
        }
        public string GoodName
        {
            get { return good == null ? "" : good.Name; }
        }

        public ICustomer Customer
        {
            get { return customer; }
            set { customer = value; }
        }
        public string CustomerName
        {
            get { return Customer != null ? Customer.Name : ""; }
        }
        public string CustomerNameWithAddress
        {
            get
            {
                return Customer != null ?
                Customer.Name + " " + customer.Address + " " + customer.Tel : "";
            }
        }
        public string CustomerEconomicalCode
        {
            get { return Customer != null ? Customer.EconomicalCode : ""; }
        }
        public int CustomerID
        {
            get { return Customer != null ? Customer.ID : 0; }
        }
        public int PortPermitGuunyCount
        {
            get { return portPermitGuunyCount; }
            set { portPermitGuunyCount = value; }
        }
        public int PortPermitWeigh
        {
            get { return portPermitWeigh; }
            set { portPermitWeigh = value; }
        }
        public int PortDocWeigh
        {
            get { return portDocWeigh; }
            set { portDocWeigh = value; }
        }
        public int PortDocGuunyCount
        {
            get { return portDocGuunyCount; }
            set { portDocGuunyCount = value; }
        }
        public int GuunyWeigh
        {
            get { return guunyWeigh; }
            set { guunyWeigh = value; }
        }

        /// <summary>
        /// The order number takes priority over the invoice number. Each is prefixed with a
        /// one-letter marker, and the result is empty when neither line is set.
        /// </summary>
        public string SaleDocDocNo
        {
            get
            {
                return orderItem != null ? "س " + orderItem.SaleDoc.DocNo.ToString() :
                    InvoiceItem != null ? "ف " + InvoiceItem.SaleDoc.DocNo.ToString() : "";
            }
        }

        public string InvoiceDocNo
        {
            get
            {
                return InvoiceItem != null ? "ف " + InvoiceItem.SaleDoc.DocNo.ToString() : "";
            }
        }

        public string CompanyAddress
        {
            get { return CFlourMgr.Instance().OwnerAddress; }
        }

        public string WeighingTruckNumber
        {
            get { return PortPermit.WeighingTruckNumber; }
        }

        public string OrderNumber
        {
            get { return orderNumber; }
            set { orderNumber = value; }
        }
        public int RejectWeigh
        {
            get { return rejectWeigh; }
            set { rejectWeigh = value; }
        }
        public int RejectGunnyCount
        {
            // Multiplies reject weight by the good's unit ratio. Convert.ToInt32 rounds halves to
            // even, so 2.5 gives 2. It throws when Good is null.
            get { return Convert.ToInt32(rejectWeigh *this.Good.UnitRatio); }
            
        }
        /// <summary>
        /// The order line wins over the invoice line, so validation and invoicing read from the
        /// order when both are set.
        /// </summary>
        public CFlourSaleDocItem SaleDocItem
        {
            get { return OrderItem != null ? OrderItem : InvoiceItem; }
        }
        /// <summary>
        /// Setting the ID clears both links, then loads the line and attaches it as invoice or
        /// order line by its document type. It also copies good and customer. When the line is not
        /// found, both links stay cleared and nothing else changes.
        /// </summary>
        public int SaleDocItemID
        {
            get { return OrderItem != null ? OrderItem.ID : (InvoiceItem != null ? InvoiceItem.ID : 0); }
            set
            {
                InvoiceItem = null;
                OrderItem = null;
                CFlourSaleDocItem item = CFlourSaleDocItem.Get<CFlourSaleDocItem>(value);
                if (item == null) return;

                if (item.SaleDoc is CFlourInvoice)
                    InvoiceItem = item;

                if (item.SaleDoc is CFlourOrder)
                    OrderItem = item;

                this.Good = item.Good;
                this.Customer = item.SaleDoc.Customer;

                // Sack weight comes from the packing's quantity per vase. It is 0 for unpacked
                // lines.
                if (item.IsPacking)
                    guunyWeigh = Convert.ToInt32(item.Packing.QtyInVase);
                else
                    guunyWeigh = 0;
            }
        }

        public CFlourSaleDocItem InvoiceItem
        {
            get { return invoiceItem; }
            set { invoiceItem = value; }
        }

        public CFlourSaleDocItem OrderItem
        {
            get { return orderItem; }
            set { orderItem = value; }
        }

        public CSaleDocItem RejectInvoiceItem
        {
            get { return rejectInvoiceItem; }
            set { rejectInvoiceItem = value; }
        }

        /// <summary>
        /// Setting a brief also sets the sale line through SaleDocItemID. Null clears only the
        /// brief and leaves the existing links.
        /// </summary>
        public CFlourSaleDocItemBrief SaleDocItemBrief
        {
            get { return saleDocItemBrief; }
            set
            {
                saleDocItemBrief = value;

                if (value == null)
                    return;
                SaleDocItemID = value.ID;
            }
        }

        public string PcNumbers
        {
            get { return this.pcNumbers; }
            set
            {
                this.pcNumbers = value;
            }
        }
        /// <summary>
        /// Shows "-" when no permit is attached.
        /// </summary>
        public string PortDocNumber
        {
            get { return portPermit != null ? PortPermit.DocNoPortDoc.ToString() : "-"; }
        }
        public string PortDocDocDate
        {
            get { return portPermit != null ? PortPermit.DocDatePortDoc.ToString() : "-"; }
        }
        #endregion Properties

        #region Fields
        CPortPermit portPermit;
        IGood good;
        ICustomer customer;
        int portPermitGuunyCount;
        int guunyWeigh;
        int portPermitWeigh;
        string orderNumber;
        int portDocWeigh;
        int portDocGuunyCount;
        int rejectWeigh;


        CFlourSaleDocItem invoiceItem;
        CFlourSaleDocItem orderItem;
        CSaleDocItem rejectInvoiceItem;
        CFlourSaleDocItemBrief saleDocItemBrief;

        string pcNumbers;
        #endregion Fields
    }
    #endregion CPortPermitItem
}
