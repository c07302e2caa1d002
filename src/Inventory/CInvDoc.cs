using System;
using System.Collections.Generic;
using Solvorio.Common;
using Solvorio.Kernel;

namespace Solvorio.Inventory
{
    /// <summary>
    /// An inventory document moving goods into or out of a stock. Workflow: Draft, then
    /// quantity-confirmed (Confirmed), then value-confirmed (Confirm2); DownToDraft goes back.
    /// </summary>
    public class CInvDoc : CFinDoc
    {
        private ICollection<CInvDocItem> items = new HashSet<CInvDocItem>();

        public EInvDocType Type { get; set; }
        public CStock Stock { get; set; }

        public object StockID
        {
            get { return Stock == null ? null : (object)Stock.ID; }
            set { Stock = value == null ? null : CPersistable.Get<CStock>(Convert.ToInt32(value)); }
        }

        public CInvDocKind InvDocKind { get; set; }

        public int InvDocKindID
        {
            get { return InvDocKind == null ? 0 : InvDocKind.ID; }
            set { InvDocKind = CPersistable.Get<CInvDocKind>(value); }
        }

        public bool IsSystemObj { get; set; }
        public CSubSb SubSb { get; set; }

        public ICollection<CInvDocItem> Items
        {
            get { return items; }
            protected set { items = value; }
        }

        public override string DocTypeTitle
        {
            get { return "سند انبار"; }
        }

        /// <summary>
        /// A new line of this document; the caller adds it to Items.
        /// </summary>
        public CInvDocItem NewItem()
        {
            CInvDocItem item = new CInvDocItem();
            item.InvDoc = this;
            return item;
        }

        /// <summary>
        /// A new draft document of xType on xStock dated today; not saved.
        /// </summary>
        public static CInvDoc New(EInvDocType xType, CStock xStock, DBSession xDbs)
        {
            CInvDoc doc = new CInvDoc();
            doc.Type = xType;
            doc.Stock = xStock;
            doc.DocDate = BehDateTime.ShamsiToday();
            doc.DocStatus = EDocStatus.Draft;
            return doc;
        }

        public override void Validate(DBSession xDbs)
        {
            base.Validate(xDbs);
            if (Stock == null)
                throw new UIValidateException("Stock", "انبار سند مشخص نشده است");
            foreach (CInvDocItem item in Items)
                if (item.Good == null)
                    throw new UIValidateException("Items", "كالاي يكي از رديف هاي سند انبار مشخص نشده است");
        }

        /// <summary>
        /// Confirms the quantities (a draft becomes Confirmed; a later state is kept) and saves.
        /// </summary>
        public void UpToQtyConfirm(DBSession xDbs)
        {
            Validate(xDbs);
            if (DocStatus == EDocStatus.Draft) DocStatus = EDocStatus.Confirmed;
            xDbs.Save(this);
        }

        /// <summary>
        /// Confirms the values (Confirm2) and saves.
        /// </summary>
        public void UpToConfirm(DBSession xDbs)
        {
            Validate(xDbs);
            DocStatus = EDocStatus.Confirm2;
            xDbs.Save(this);
        }
    }
}
