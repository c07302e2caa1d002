/*
 * Read-only report row for a wheat receipt. It holds the receipt's number, date and weights, the
 * linked wheat document's number and amount, good and supplier names, truck and driver details,
 * the kind and six classification values. The constructor fills every value once and derives the
 * load weight, and the text properties turn each classification value into a display title through
 * CFlourMgr.GetFarsiTitle. The class implements IBizObject and IPersistable, but every save,
 * delete, reload and IsNew member throws NotImplementedException, while IsActive, IsIdle and
 * ObjVer return fixed values and ignore writes.
 */
using System;
using Solvorio.Common;
using Solvorio.Kernel;
using Solvorio.AccessControl;
using Solvorio.Good;
using Solvorio.Sale;

namespace Solvorio.Flour
{
	/// <summary>
	/// گزارش تفصيلي حواله هاي ترخيص گندم
	/// </summary>
	public class CWheatRcvDocBrief : IBizObject, IPersistable
	{
        private int id = 0;
        private int docNo = 0;
        private string docDate = "";
        private int weighOfLoad =0;
        private int weigh2 = 0;
        private int weigh1 = 0;
        private double docAmount = 0;
        private string wheatDocNo = "";
        private double wheatDocAmount = 0;
        EWheatType1 wheatType1 = new EWheatType1();
        EWheatType2 wheatType2 = new EWheatType2();
        EWheatType3 wheatType3 = new EWheatType3();
        EWheatType4 wheatType4 = new EWheatType4();
        EWheatType5 wheatType5 = new EWheatType5();
        EWheatType6 wheatType6 = new EWheatType6();
        EWheatDocKind wheatRcvDocKind = new EWheatDocKind();
		private string goodName = "";
		private string wheatSupplierName = "";
		private int weighDocNo = 0;
		private string truckNumber = "";
		private string truckType = "";
		private string driverName ="";		

        /// <summary>
        /// Leaves every field at its initializer: zeros, empty strings and zero enum values.
        /// </summary>
        public CWheatRcvDocBrief() { }

        public CWheatRcvDocBrief(int xID,int xDocNo, string xDocDate, int xWeigh2, int xWeigh1, double xDocAmount, string xWheatDocNo, double xWheatDocAmount, string xGoodName, string xWheatSupplierName, int xWeighDocNo, 
            string xTruckNumber, string xTruckType, string xDriverName,EWheatDocKind WheatRcvDocKind,
                 EWheatType1 WheatType1, EWheatType2 WheatType2, EWheatType3 WheatType3, EWheatType4 WheatType4, EWheatType5 WheatType5, EWheatType6 WheatType6)
        {
            this.id = xID;
            this.docNo = xDocNo;
            this.docDate = xDocDate;
            this.weigh2 = xWeigh2;
            this.weigh1 = xWeigh1;
            // The load weight is the absolute difference of the two weighings, taken only when a
            // second weighing is positive. Example: xWeigh2 10000 and xWeigh1 32000 give 22000,
            // while xWeigh2 0 gives 0 whatever xWeigh1 holds.
            this.weighOfLoad = xWeigh2 > 0 ? Math.Abs(xWeigh2 - xWeigh1) : 0;
            this.docAmount = xDocAmount;
            this.wheatDocAmount = xWheatDocAmount;
            this.wheatDocNo = xWheatDocNo;
            this.goodName = xGoodName;
            this.wheatSupplierName = xWheatSupplierName;
            this.weighDocNo = xWeighDocNo;
            this.truckNumber = xTruckNumber;
            this.truckType = xTruckType;
            this.driverName = xDriverName;
            this.wheatRcvDocKind = WheatRcvDocKind;
            this.wheatType1 = WheatType1;
            this.wheatType2 = WheatType2;
            this.wheatType3 = WheatType3;
            this.wheatType4 = WheatType4;
            this.wheatType5 = WheatType5;
            this.wheatType6 = WheatType6;
        }

        /// <summary>
        /// ID is the only property with a setter; every other value stays as the constructor set
        /// it.
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public int DocNo
        {
            get { return docNo; }
        }        

        public string DocDate
        {
            get { return docDate; }
        }          

        public int WeighOfLoad
        {
            get { return weighOfLoad;}
        }        

        public int Weigh2
        {
            get { return weigh2; }
        }

        public int Weigh1
        {
            get { return weigh1; }
        }

        public double DocAmount
        {
            get { return docAmount;}
        }

        public string WheatDocNo
        {
            get { return wheatDocNo; }
        }

        public double WheatDocAmount
        {
            get { return wheatDocAmount; }
        }

        public string GoodName
        {
            get { return goodName;}
        }

        public string WheatSupplierName
        {
            get { return wheatSupplierName; }
        }

        public int WeighDocNo
        {
            get { return weighDocNo; }
        }

        public string TruckNumber
        {
            get { return truckNumber; }
        }

        public string TruckType
        {
            get { return truckType; }
        }

        public string DriverName 
        {
            get { return driverName; }
        }


        public EWheatType1 WheatType1
        {
            get { return wheatType1; }
        }

        public string WheatTypeText1
        {
            // Looks up the display title by enum type and integer value; the five text properties
            // below do the same for their own types.
            get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType1), (int)wheatType1); }

        }

        public EWheatType2 WheatType2
        {
            get {return wheatType2; }
        }

        public string WheatTypeText2
        {
            get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType2), (int)wheatType2); }
            
        }

        public EWheatType3 WheatType3
        {
            get { return wheatType3; }
        }

        public string WheatTypeText3
        {
            get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType3), (int)wheatType3); }
        }

        public EWheatType4 WheatType4
        {
            get { return wheatType4; }
        }

        public string WheatTypeText4
        {
            get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType4), (int)wheatType4); }
        }

        public EWheatType5 WheatType5
        {
            get { return wheatType5; }
        }

        public string WheatTypeText5
        {
            get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType5), (int)wheatType5); }
        }

        public EWheatType6 WheatType6
        {
            get { return wheatType6; }
        }

        public string WheatTypeText6
        {
            get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType6), (int)wheatType6); }
        }

        public EWheatDocKind  WheatRcvDocKind
        {
            get { return wheatRcvDocKind; }
        }

        #region IBizObject Members

        /// <summary>
        /// This row has no stored form, so every persistence call throws; code that holds it as
        /// IBizObject must not save, delete or reload it.
        /// </summary>
        public int Delete()
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief instead of CWheatRcvDoc");
        }

        public bool IsNew
        {
            get { throw new NotImplementedException("It is CWheatRcvDocBrief instead of CWheatRcvDoc"); }
        }

        public object Reload()
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief instead of CWheatRcvDoc");
        }

        public void Save()
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief instead of CWheatRcvDoc");
        }

        #endregion

        #region IBizObject Members


        /// <summary>
        /// The overloads that take a session throw NotImplementedException as well.
        /// </summary>
        public void Save(DBSession dbs)
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief insted of CPortDoc");
        }

        public int Delete(DBSession dbs)
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief insted of CPortDoc");
        }

        public bool IsActive
        {
            get
            {
                // Always true, because IsIdle always returns false; both setters discard the
                // assigned value.
                return !IsIdle;
            }
            set
            {
            }
        }

        public bool IsIdle
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public int ObjVer
        {
            get
            {
                // Always reports version 1 and ignores assignments.
                return 1;
            }
            set
            {
            }
        }
        #endregion
    }
}
