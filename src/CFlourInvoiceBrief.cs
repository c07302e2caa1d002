/*
 * Read-only summary of a flour invoice, filled entirely by its constructor, with only ID writable
 * afterwards. It meets IBizObject and IPersistable so it can be handled like other business
 * objects. Every persistence call throws NotImplementedException, and the flags are fixed: it is
 * never new, never idle, always version 1, and their setters discard values.
 */
using System;
using Solvorio.Common;
using Solvorio.CommonWin;
using Solvorio.Good;
using Solvorio.Sale;
using NHibernate;
using Solvorio.Resource;
using Solvorio.Kernel;
using Solvorio.Inventory;
using Solvorio.AccessControl;

namespace Solvorio.Flour
{
    public class CFlourInvoiceBrief : IBizObject, IPersistable
    {
        int id = 0;
        /// <summary>
        /// Values are stored as given, with no checks or lookups.
        /// </summary>
        public CFlourInvoiceBrief(int ID, int DocNo,string DocDate,
            string CustomerName,EDeliveryStatus DeliveryStatus,
            int CustomerID)
        {
            id = ID;
            docNo = DocNo;
            docDate = DocDate;
            customerName = CustomerName;
            deliveryStatus = DeliveryStatus;
            customerID = CustomerID;
        }
        #region IBizObj
        /// <summary>
        /// The only member that can change after construction.
        /// </summary>
        public int ID {
            get { return id; }
            set { id = value; }
        }
        string docDate = "";
        public string DocDate { get { return docDate; } }


        int docNo;
        public int DocNo { get { return docNo; } }

        string customerName = "";
        public string CustomerName { get { return customerName; } }

        EDeliveryStatus deliveryStatus;
        public EDeliveryStatus DeliveryStatus { get { return deliveryStatus; } }

        int customerID;
        public int CustomerID { get { return customerID; } }

        /// <summary>
        /// Each persistence method throws, so deleting, reloading or saving requires loading the
        /// full invoice by ID.
        /// </summary>
        public int Delete()
        {
            throw new NotImplementedException("It is CFlourInvoiceBrief insted of CPortDoc");
        }

        public bool IsNew
        {
            get {return false;}
        }

        public object Reload()
        {
            throw new NotImplementedException("It is CFlourInvoiceBrief insted of CFlourInvoice");
        }

        public void Save()
        {
            throw new NotImplementedException("It is CFlourInvoiceBrief insted of CFlourInvoice");
        }

        /// <summary>
        /// IsIdle is always false, so IsActive is always true; the setter discards the value.
        /// </summary>
        public bool IsActive
        {
            get {return !IsIdle;}
            set {}
        }

        public bool IsIdle
        {
            get {return false;}
            set {}
        }

        /// <summary>
        /// Constant 1; writes are ignored.
        /// </summary>
        public int ObjVer
        {
            get {return 1;}
            set {}
        }
        #endregion

        #region IPersistable Members

        public void Save(Common.DBSession dbs)
        {
            throw new NotImplementedException("It is CFlourInvoiceBrief insted of CFlourInvoice");
        }

        public int Delete(Solvorio.Common.DBSession dbs)
        {
            throw new NotImplementedException("It is CFlourInvoiceBrief insted of CFlourInvoice");
        }

        #endregion
    }
}
