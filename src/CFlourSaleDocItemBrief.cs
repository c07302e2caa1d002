/*
 * Read-only projection of a flour sale line with its document number, date, customer and good,
 * built directly by an HQL select-new in getRemainds. It repeats the quantity arithmetic of
 * CFlourSaleDocItem and adds display strings joining document number, customer, good and
 * description. The IBizObject persistence members throw NotImplementedException, and the
 * IPersistable, checkbox and version members return fixed values, so instances can be listed and
 * shown but never saved, reloaded or deleted.
 */
using System;
using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.Flour
{
    public class CFlourSaleDocItemBrief :IBizObject, IPersistable
    {
        private int id = 0;
        private int saleDocDocNo = 0;
        private int saleDocID = 0;
        private string saleDocDate;
        private string customerName = "";
        private string goodName = "";
        private string dsc = "";
        private double qty = 0;
        private double permitedQty = 0;
        private double exportedQty=0;
        /// <summary>
        /// Holds the document class discriminator selected as s.class; "FI" marks an invoice line.
        /// </summary>
        private string classname;

        public CFlourSaleDocItemBrief() { }
        /// <summary>
        /// Overload for callers that pass PermitedQty and ExportedQty as long; it converts both to
        /// double and forwards to the main constructor. SaleDocID comes before SaleDocDocNo in both
        /// signatures.
        /// </summary>
        public CFlourSaleDocItemBrief(int ID, int SaleDocID,int SaleDocDocNo
            ,string SaleDocDate, string CustomerName, string GoodName,string Dsc
            ,double Qty, long PermitedQty,string Classname,long ExportedQty)
            : this(ID, SaleDocID, SaleDocDocNo, SaleDocDate, CustomerName, GoodName, Dsc
            , Qty, (double)PermitedQty,Classname, (double)ExportedQty)
        {  }
        public CFlourSaleDocItemBrief(int ID, int SaleDocID, int SaleDocDocNo
            , string SaleDocDate, string CustomerName, string GoodName, string Dsc
            , double Qty, double PermitedQty,string Classname,double ExportedQty)
        {
            this.id = ID;
            this.saleDocDocNo = SaleDocDocNo;
            this.saleDocID = SaleDocID;
            this.saleDocDate = SaleDocDate;
            this.customerName = CustomerName;
            this.goodName = GoodName;
             this.dsc = Dsc;
            this.qty = Qty;
            this.permitedQty = PermitedQty;
            this.exportedQty = ExportedQty;
            this.classname = Classname;
        }

        public int ID
        {
            get { return id;  }
            set { id = value; }
        }
        public int SaleDocDocNo
        {
            get { return saleDocDocNo; }
            set { saleDocDocNo = value; }
        }
        public int SaleDocID
        {
            get { return saleDocID; }
            set { saleDocID = value; }
        }
        public string SaleDocDate
        {
            get { return saleDocDate; }
            set { saleDocDate = value; }
        }
        public string CustomerName
        {
            get { return customerName; }
            set { customerName = value; }
        }
        public string GoodName
        {
            get { return goodName; }
            set { goodName = value; }
        }
        public string Dsc
        {
            get { return dsc; }
            set { dsc = value; }
        }
        public virtual string GoodNameDsc
        {
            get
            {
                // The description follows a dash only when BehOther.Empty reports it as non-empty.
                return GoodName + (BehOther.Empty(Dsc) ? "" : " - " + Dsc);
            }
        }

        public bool IsInvoiceItem
        {
            get
            {
                // Any classname other than "FI", including null, makes the line count as an order
                // line.
                return "FI".Equals(classname);
            }
        }
        public bool IsOrderItem
        {
            get { return !IsInvoiceItem; }
        }
        public string TitleSaleDocNo
        {
            get
            {
                // A document number of 0 drops the prefix but still prints "0". Otherwise an
                // invoice or order prefix comes first, so an order numbered 12 shows the order
                // prefix followed by 12.
                return (SaleDocDocNo == 0 ? "" : (IsInvoiceItem ? " ف " : " س ")) + SaleDocDocNo.ToString();
            }
        }
        public virtual string DocNoCustomerGoodNameDsc
        {


            get
            {
                // Joins the title, customer and good-with-description using dashes, and skips an
                // empty customer or good part.
                return TitleSaleDocNo + (BehOther.Empty(CustomerName) ? "" : " - " + CustomerName) + (BehOther.Empty(GoodNameDsc) ? "" : " - " + GoodNameDsc);
            }
        }

        public double Qty
        {
            get { return qty; }
            set { qty = value; }
        }

        public double PermitedQty
        {
            get { return permitedQty; }
            set { permitedQty = value; }
        }


        public double RemainedQty
        {
            get { return Qty - PermitedQty; }
        }

        public double ExportedQty
        {
            get { return exportedQty; }
            set { exportedQty = value; }
        }

        public double PureRemainedQty
        {
            get { return Qty - ExportedQty; }
        }
        /// <summary>
        /// Lists lines still open for permits. The document must be original or refer to a
        /// proforma, must not be idle by DocStatus or IsIdle, and must be Deliverable, and Qty must
        /// exceed PermitedQty. Enum values are written into the query as integers. The projection's
        /// argument order matches the double/long constructors.
        /// </summary>
        public static IList<CFlourSaleDocItemBrief>
        getRemainds(DBSession dbs)
        {
            NHibernate.ISession session = dbs.Session;

            return session.CreateQuery(
                "select  new  CFlourSaleDocItemBrief (f.ID,s.ID,s.GenericDoc.DocNo,s.GenericDoc.DocDate,s.Customer.Person.Name,f.Good.Name,f.Dsc,f.Qty,f.PermitedQty,s.class , f.ExportedQty)  "
                + " from CFlourSaleDocItem as f left join f.SaleDoc as s "
                + " where (s.RefSaleDoc is null OR s.RefSaleDoc.ID in(select p.ID from CProforma p)) and s.GenericDoc.DocStatus != " + (int)EDocStatus.Idle
                +" and s.IsIdle =0  and s.DeliveryStatus="+(int)EDeliveryStatus.Deliverable
                + " and f.Qty>f.PermitedQty  "
                ).List<CFlourSaleDocItemBrief>();

        }

        #region IBizObject Members
        /// <summary>
        /// Every persistence call throws, so a brief is never written back or removed.
        /// </summary>
        public int Delete(DBSession dbs)
        {
            throw new NotImplementedException("It is  CFlourSaleDocItemBrief insted of CFlourSaleDocItem ");
        }

        public int Delete()
        {
            throw new NotImplementedException("It is  CFlourSaleDocItemBrief insted of CFlourSaleDocItem ");
        }

        public object Reload()
        {
            throw new NotImplementedException("It is  CFlourSaleDocItemBrief insted of CFlourSaleDocItem ");
        }

        public void Save(DBSession dbs)
        {
            throw new NotImplementedException("It is  CFlourSaleDocItemBrief insted of CFlourSaleDocItem ");
        }

        public void Save()
        {
            throw new NotImplementedException("It is  CFlourSaleDocItemBrief insted of CFlourSaleDocItem ");
        }

        #endregion

        #region IPersistable Members

        public bool IsNew
        {
            // Always false, so no caller treats a brief as unsaved.
            get { return false; }
        }

        #endregion

        #region CheckBox
        public bool IsActive
        {
            // IsActive and IsIdle ignore writes and always report an active, non-idle record.
            get { return !IsIdle; }
            set { }
        }
        public bool IsIdle { get { return false; } set { } }
        #endregion
        #region VersionCheck

        #region ObjVer
        /// <summary>
        /// ObjVer is fixed at 1 and ignores writes.
        /// </summary>
        public int ObjVer { get { return 1; } set { } }
        #endregion
        #endregion
    }
}
