/*
 * Holds a read-only summary of a port permit: its own number and date, the linked port document's
 * number and date, weighing details, a gunny count, a usage title, item weight and gunny totals,
 * and the weighing customer. All values come in through the constructor. Only ID, NumberPortDoc
 * and Number can be changed afterwards. The IBizObject and IPersistable members give fixed
 * answers, and every save, delete and reload throws. A second class declares a binding set type
 * for CPortPermitItem.
 */
using System;
using NHibernate;

using Solvorio.Common;
using Solvorio.Customer;
using Solvorio.Person;
using Solvorio.WheatSupplier;
using Solvorio.Kernel;
using Solvorio.Sale;
using Solvorio.AccessControl;
using Solvorio.Inventory;
using Solvorio.Good.bll;

namespace Solvorio.Flour
{
    /// <summary>
    /// Flat view object that only carries values for display or reporting; it cannot be loaded or
    /// stored through its own persistence methods.
    /// </summary>
    public class CPortPermitBrief : IBizObject, IPersistable
    {
        private int id = 0;
        private int numberPortDoc = 0;
        private string docDatePortDoc = "";
        private int number = 0;
        private string docDate = "";
        private string weighingDocNo = "";
        private string weighingDriverName = "";
        private string weighingTruckNumber = "";
        private int guunyCount = 0;
        private string usageTitle = "";
        private int itemsSumWeighPortDoc=0;
        private int itemsSumGunnyPortDoc = 0;
        private string customerOfWeigh = "";

        public CPortPermitBrief() { }
        /// <summary>
        /// The weighing document number comes in as an int but is kept as a string; all other
        /// arguments are stored unchanged.
        /// </summary>
        public CPortPermitBrief(int ID,int Number, string DocDate, int WeighingDocNo, string WeighingDriverName, string WeighingTruckNumber,int GuunyCount, string UsageTitle,
                              int ItemsSumWeighPortDoc, int ItemsSumGunnyPortDoc, int NumberPortDoc, string DocDatePortDoc, string CustomerOfWeigh)
        {
            id = ID;
            number = Number;
            docDate = DocDate;
            numberPortDoc = NumberPortDoc;
            docDatePortDoc = DocDatePortDoc;
            // A zero is stored as an empty string, so 0 shows as "" and 1532 shows as "1532".
            weighingDocNo = WeighingDocNo == 0 ? "" : WeighingDocNo.ToString(); 
            weighingDriverName = WeighingDriverName;
            weighingTruckNumber = WeighingTruckNumber;
            guunyCount = GuunyCount;
            usageTitle = UsageTitle;
            itemsSumWeighPortDoc = ItemsSumWeighPortDoc;
            itemsSumGunnyPortDoc = ItemsSumGunnyPortDoc;
            customerOfWeigh = CustomerOfWeigh;
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public int NumberPortDoc
        {
            get { return numberPortDoc; }
            set { numberPortDoc = value; }
        }
        /// <summary>
        /// This and the following properties have no setter, so they keep the values given to the
        /// constructor.
        /// </summary>
        public string DocDatePortDoc
        {
            get { return docDatePortDoc; }
        }
        public int Number
        {
            get { return number; }
            set { number = value; }
        }
        public string DocDate
        {
            get { return docDate; }
        }
        public string WeighingDocNo
        {
            get { return weighingDocNo; }
        }
        public string WeighingDriverName
        {
            get { return weighingDriverName; }
        }
        public string WeighingTruckNumber
        {
            get { return weighingTruckNumber; }
        }
        public int GuunyCount
        {
            get { return guunyCount; }
        }
        public string UsageTitle
        {
            get { return usageTitle; }
        }
        public int ItemsSumWeighPortDoc
        {
            get { return itemsSumWeighPortDoc; }
        }
        public int ItemsSumGunnyPortDoc
        {
            get { return itemsSumGunnyPortDoc; }
        }
        public string CustomerOfWeigh
        {
            get { return customerOfWeigh; }
        }

        /// <summary>
        /// Every persistence operation here, with or without a DBSession, throws
        /// NotImplementedException, so generic code must not save, delete or reload this object.
        /// </summary>
        public int Delete()
        {
             throw new NotImplementedException("It is CPortPermitBrief insted of CPortDoc");
        }

        /// <summary>
        /// Always reports itself as not new.
        /// </summary>
        public bool IsNew
        {
            get { return false; }
        }

        public object Reload()
        {
            throw new NotImplementedException("It is CPortPermitBrief insted of CPortDoc");
        }

        public void Save()
        {
            throw new NotImplementedException("It is CPortPermitBrief insted of CPortDoc");
        }

        public void Save(DBSession dbs)
        {
           throw new NotImplementedException("It is CPortPermitBrief insted of CPortDoc");
        }

        public int Delete(DBSession dbs)
        {
            throw new NotImplementedException("It is CPortPermitBrief insted of CPortDoc");
        }

        /// <summary>
        /// IsIdle is always false, so this is always true; the empty setter ignores any assigned
        /// value.
        /// </summary>
        public bool IsActive
        {
            get{return !IsIdle;}
            set{}
        }
        public bool IsIdle
        {
            get{return false;}
            set{}
        }
         /// <summary>
         /// The version is fixed at 1, and any assigned value is discarded.
         /// </summary>
         public int ObjVer
         {
             get { return 1; }
             set{}
         }
    }

    /// <summary>
    /// Adds nothing to its base; it only names the BindingSetType for CPortPermitItem.
    /// </summary>
    public class CPortPermitItemType : BindingSetType<CPortPermitItem>
    {
        public CPortPermitItemType()
            : base()
        {
        }
    }
}
