using System;
using System.Collections.Generic;
using Solvorio.Common;
using Solvorio.Customer;
using Solvorio.Kernel;

namespace Solvorio.Sale
{
    /// <summary>
    /// Sale document base (invoice, order, reject invoice, proforma); all kinds share table SaleDoc,
    /// told apart by the DocKind discriminator.
    /// </summary>
    public abstract class CAbstractSaleDoc : CFinDoc
    {
        private ISet<CAbstractSaleDocItem> items = new HashSet<CAbstractSaleDocItem>();
        private ISet<CAbstractSaleDocApx> apxes = new HashSet<CAbstractSaleDocApx>();

        public CAbstractSaleDoc RefSaleDoc { get; set; }
        public ICustomer Customer { get; set; }
        public string SalePrice { get; set; }
        public string DeliveryAddress { get; set; }
        public string Hint { get; set; }

        /// <summary>Amount taken off the sum of the lines.</summary>
        public double Discount { get; set; }
        public bool HasTax { get; set; }

        /// <summary>Amount to be paid, stored so lists can read it without the lines; set by CalcTotalTaxAmount.</summary>
        public double PersistPayableAmount { get; protected set; }
        public int AttachmentCount { get; set; }

        /// <summary>Lines; add a line made by NewItem with Items.Add (NewItem does not add it).</summary>
        public ISet<CAbstractSaleDocItem> Items
        {
            get { return items; }
            protected set { items = value; }
        }

        public ISet<CAbstractSaleDocApx> Apxes
        {
            get { return apxes; }
            protected set { apxes = value; }
        }

        /// <summary>
        /// A new draft document of the asked type, dated today and numbered next in its class and year.
        /// The framework kinds (CInvoice, CSaleOrder, CRejectInvoice) become the installed concrete types.
        /// </summary>
        public static CAbstractSaleDoc NewSaleDoc(Type xType)
        {
            DBSession dbs = new DBSession();
            try
            {
                return NewSaleDoc(xType, dbs);
            }
            finally
            {
                dbs.Close();
            }
        }

        public static CAbstractSaleDoc NewSaleDoc(Type xType, DBSession xDbs)
        {
            Type type = ConcreteType(xType);
            if (type == null || type.IsAbstract || !typeof(CAbstractSaleDoc).IsAssignableFrom(type))
                throw new CException("نوع سند فروش معتبر نيست: " + xType);
            CAbstractSaleDoc doc = (CAbstractSaleDoc)Activator.CreateInstance(type);
            doc.DocDate = BehDateTime.ShamsiToday();
            doc.DocStatus = EDocStatus.Draft;
            doc.DocNo = doc.GetNewDocNo(xDbs);
            return doc;
        }

        static Type ConcreteType(Type xType)
        {
            CSaleDocTypeFactory factory = CSaleMgr.Instance().DocTypeFactory;
            if (xType == typeof(CInvoice)) return factory.InvoiceType;
            if (xType == typeof(CSaleOrder)) return factory.SaleOrderType;
            if (xType == typeof(CRejectInvoice)) return factory.RejectInvoiceType;
            return xType;
        }

        /// <summary>Next number in this document class for the Shamsi year of DocDate (today when unset).</summary>
        public override int GetNewDocNo(DBSession xDbs)
        {
            string date = BehOther.Empty(DocDate) ? BehDateTime.ShamsiToday() : DocDate;
            string year = date.Substring(0, 4);
            object max = xDbs.Session.CreateQuery("select max(d.GenericDoc.DocNo) from " + GetType().FullName + " d " +
                " where d.GenericDoc.DocDate between :xFrom and :xTo")
                .SetString("xFrom", year + "/01/01")
                .SetString("xTo", year + "/12/31")
                .UniqueResult();
            return max == null ? 1 : Convert.ToInt32(max) + 1;
        }

        /// <summary>A new CSaleDocItem of this document (not yet added to Items).</summary>
        public virtual CAbstractSaleDocItem NewItem()
        {
            CSaleDocItem item = new CSaleDocItem();
            InitializeNewSaleDocItem(item);
            return item;
        }

        /// <summary>Ties a new line to this document; the caller adds it to Items.</summary>
        protected void InitializeNewSaleDocItem(CAbstractSaleDocItem xItem)
        {
            xItem.SaleDoc = this;
        }

        public virtual void RemoveItem(CAbstractSaleDocItem xItem)
        {
            Items.Remove(xItem);
        }

        public void AddApx(object xApxRef, double xAmount)
        {
            CAbstractSaleDocApx apx = new CAbstractSaleDocApx();
            apx.SaleDoc = this;
            apx.ApxRef = xApxRef == null ? null : xApxRef.ToString();
            apx.Amount = xAmount;
            Apxes.Add(apx);
        }

        /// <summary>
        /// Total of the lines, less the discount, plus the appendixes, plus tax when HasTax
        /// (CSaleMgr.TaxPercent); stores it as PersistPayableAmount.
        /// </summary>
        public void CalcTotalTaxAmount()
        {
            double total = 0;
            foreach (CAbstractSaleDocItem item in Items)
            {
                CSaleDocItem saleItem = item as CSaleDocItem;
                if (saleItem != null) saleItem.CalcUnitAmount();
                total += item.Amount;
            }
            double apx = 0;
            foreach (CAbstractSaleDocApx a in Apxes)
                apx += a.Amount;
            double net = total - Discount + apx;
            PersistPayableAmount = net + (HasTax ? Math.Round(net * CSaleMgr.Instance().TaxPercent / 100, 2) : 0);
        }

        /// <summary>A new document of the given type with this one's header, lines and appendixes.</summary>
        public virtual CAbstractSaleDoc CopyTo(Type xType, DBSession xDbs)
        {
            CAbstractSaleDoc target = NewSaleDoc(xType, xDbs);
            target.Customer = Customer;
            target.SalePrice = SalePrice;
            target.DeliveryAddress = DeliveryAddress;
            target.Discount = Discount;
            target.HasTax = HasTax;
            foreach (CAbstractSaleDocItem item in Items)
            {
                CAbstractSaleDocItem newItem = target.NewItem();
                CSaleDocItem saleItem = item as CSaleDocItem;
                if (saleItem != null)
                    saleItem.CopyTo(newItem);
                newItem.SaleDoc = target;
                target.Items.Add(newItem);
            }
            foreach (CAbstractSaleDocApx apx in Apxes)
                target.AddApx(apx.ApxRef, apx.Amount);
            target.CalcTotalTaxAmount();
            return target;
        }

        /// <summary>CopyTo, then the copy refers back to this document.</summary>
        public virtual CAbstractSaleDoc ConvertTo(Type xType, DBSession xDbs)
        {
            CAbstractSaleDoc target = CopyTo(xType, xDbs);
            if (target != null)
                target.RefSaleDoc = this;
            return target;
        }

        public override void Validate(DBSession xDbs)
        {
            base.Validate(xDbs);
            if (Customer == null)
                throw new UIValidateException("Customer", "لطفا مشتري را وارد کنيد");
            if (Items.Count == 0)
                throw new UIValidateException("Items", "لطفا اقلام سند را وارد کنيد");
        }

        /// <summary>Validates, numbers a new document without a number, recomputes the amounts, then saves with its lines.</summary>
        public override void Save(DBSession xDbs)
        {
            Validate(xDbs);
            if (DocNo == 0)
                DocNo = GetNewDocNo(xDbs);
            CalcTotalTaxAmount();
            base.Save(xDbs);
        }
    }
}
