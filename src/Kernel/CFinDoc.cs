using System;
using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.Kernel
{
    /// <summary>
    /// Base of the financial documents: number, date, status and ledger rows live in the
    /// document's CGenericDoc row, which is saved by cascade with the document.
    /// </summary>
    public abstract class CFinDoc : CPersistable
    {
        private CGenericDoc genericDoc;
        private string appClassName;

        protected CFinDoc()
        {
            genericDoc = new CGenericDoc();
        }

        public CGenericDoc GenericDoc
        {
            get { return genericDoc; }
            protected set { genericDoc = value; }
        }

        public int DocNo
        {
            get { return GenericDoc.DocNo; }
            set { GenericDoc.DocNo = value; }
        }

        public string DocDate
        {
            get { return GenericDoc.DocDate; }
            set { GenericDoc.DocDate = value; }
        }

        public EDocStatus DocStatus
        {
            get { return GenericDoc.DocStatus; }
            set { GenericDoc.DocStatus = value; }
        }

        public string Comments
        {
            get { return GenericDoc.Comments; }
            set { GenericDoc.Comments = value; }
        }

        public string AppClassName
        {
            get { return appClassName ?? GetType().FullName; }
            set { appClassName = value; }
        }

        public virtual string DocTypeTitle
        {
            get { return "سند"; }
        }

        public virtual string BizType
        {
            get { return GetType().Name; }
        }

        public ICollection<CGenLdItem> GenLdItems
        {
            get { return GenericDoc.GenLdItems; }
        }

        public void AddGenLdItem(CGenLdItem xItem)
        {
            xItem.GenericDoc = GenericDoc;
            GenericDoc.GenLdItems.Add(xItem);
        }

        /// <summary>
        /// Builds the document's ledger rows; a document without ledger effect has none.
        /// </summary>
        public virtual void GenerateGenLdItems(DBSession xDbs)
        {
        }

        public int GetNewDocNo()
        {
            DBSession dbs = new DBSession();
            try
            {
                return GetNewDocNo(dbs);
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// The highest number among the documents of this class, plus one (1 for the first).
        /// </summary>
        public virtual int GetNewDocNo(DBSession xDbs)
        {
            object max = xDbs.Session.CreateQuery("select max(d.GenericDoc.DocNo) from " + GetType().Name + " d").UniqueResult();
            return max == null ? 1 : Convert.ToInt32(max) + 1;
        }

        public virtual void Validate(DBSession xDbs)
        {
            if (DocDate.Empty())
                throw new UIValidateException("DocDate", "تاريخ سند وارد نشده است");
        }

        public void DownToDraft(DBSession xDbs)
        {
            DocStatus = EDocStatus.Draft;
            xDbs.Save(this);
        }
    }
}
