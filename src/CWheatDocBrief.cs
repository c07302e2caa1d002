/*
 * Holds a read-only summary of a wheat document for lists and grids. The constructor fills every
 * field from its arguments, and most properties only return them; RemainAmount is computed and the
 * WheatTypeText getters look up titles. It implements IBizObject, but every persistence member
 * (Delete, Reload, both Save overloads) throws NotImplementedException. The state flags are fixed
 * values, so the object always looks existing and active.
 */
using System;
using Solvorio.Customer;
using Solvorio.Common;
using Solvorio.Person;
using Solvorio.Tree;

namespace Solvorio.Flour
{
    /// <summary>
    /// Built from query results rather than loaded as a persisted entity, so it carries only
    /// display values and the document ID.
    /// </summary>
    public class CWheatDocBrief : IBizObject
    {
        /// <summary>
        /// With the parameterless constructor, strings read as "" and amounts as 0; the enums keep
        /// their zero default.
        /// </summary>
        private int id = 0;
        private String manualDocNo = "";
        private String docDate = "";
        private String wheatSupplierName = "";
        private String flourGoodBaseName = "";
        private double docAmount = 0;
        private double enteredAmount = 0;
        private double remainAmount = 0;

        private EWheatType1 wheatType1;
        private EWheatType2 wheatType2;
        private EWheatType3 wheatType3;
        private EWheatType4 wheatType4;
        private EWheatType5 wheatType5;
        private EWheatType6 wheatType6;
        private String portSourceName;
        private String subSbName;
        private double basePrice;
        private EWheatDocKind wheatDocKind;

        public CWheatDocBrief()
        {

        }

        /// <summary>
        /// The arguments come in a different order from the fields. FlourGoodBaseName comes before
        /// WheatSupplierName and the amounts come early, so callers must pass them exactly by
        /// position.
        /// </summary>
        public CWheatDocBrief(int ID, String ManualDocNo, String DocDate, double DocAmount,
            double EnteredAmount, String FlourGoodBaseName, String WheatSupplierName,
            String PortSourceName, String SubSbName, double BasePrice, EWheatDocKind WheatDocKind,
            EWheatType1 WheatType1, EWheatType2 WheatType2, EWheatType3 WheatType3,
            EWheatType4 WheatType4, EWheatType5 WheatType5, EWheatType6 WheatType6)
        {
            id = ID;
            manualDocNo = ManualDocNo;
            docDate = DocDate;
            wheatSupplierName = WheatSupplierName;
            docAmount = DocAmount;
            enteredAmount = EnteredAmount;
            flourGoodBaseName = FlourGoodBaseName;
            // The RemainAmount getter computes from docAmount and enteredAmount, both set above.
            // The getter never reads this field.
            remainAmount = RemainAmount;
            portSourceName = PortSourceName;
            subSbName = SubSbName;
            basePrice = BasePrice;
            wheatDocKind = WheatDocKind;

            wheatType1 = WheatType1;
            wheatType2 = WheatType2;
            wheatType3 = WheatType3;
            wheatType4 = WheatType4;
            wheatType5 = WheatType5;
            wheatType6 = WheatType6;
        }

        /// <summary>
        /// Only ID and ManualDocNo can be set after construction; all other values are fixed by the
        /// constructor.
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public String ManualDocNo
        {
            get
            {
                return manualDocNo;
            }
            set
            {
                manualDocNo = value;
            }
        }

        public String DocDate
        {
            get
            {
                return docDate;
            }
        }

        public String WheatSupplierName
        {
            get
            {
                return wheatSupplierName;
            }
        }
       
        public String FlourGoodBaseName
        {
            get
            {
                return flourGoodBaseName ;
            }
        }

        public double DocAmount
        {
            get
            {
                return docAmount;
            }
        }

        public double EnteredAmount
        {
            get
            {
                return enteredAmount;
            }
        }

        public double RemainAmount
        {
            get
            {
                // For example, a document of 1000 with 350 entered leaves 650; the result goes
                // negative if more than the document amount was entered.
                return DocAmount - EnteredAmount;
            }
        }

        public EWheatType1 WheatType1 { get { return wheatType1; } }

        /// <summary>
        /// Each text getter passes its enum type and the stored value to CFlourMgr.GetFarsiTitle.
        /// </summary>
        public String WheatTypeText1 { get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType1), (int)wheatType1); } }

        public EWheatType2 WheatType2 { get { return wheatType2; } }

        public String WheatTypeText2 { get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType2), (int)wheatType2); } }

        public EWheatType3 WheatType3 { get { return wheatType3; } }

        public String WheatTypeText3 { get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType3), (int)wheatType3); } }

        public EWheatType4 WheatType4 { get { return wheatType4; } }

        public String WheatTypeText4 { get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType4), (int)wheatType4); } }

        public EWheatType5 WheatType5 { get { return wheatType5; } }

        public String WheatTypeText5 { get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType5), (int)wheatType5); } }

        public EWheatType6 WheatType6 { get { return wheatType6; } }

        public String WheatTypeText6 { get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType6), (int)wheatType6); } }

        public String PortSourceName
        {
            get
            {
                return portSourceName;
            }
        }

        public String SubSbName
        {
            get
            {
                return subSbName;
            }
        }

        public double BasePrice
        {
            get
            {
                return basePrice;
            }
        }

        public EWheatDocKind WheatDocKind
        {
            get
            {
                return wheatDocKind;
            }
        }
             

            /* IBizObject Members */
        public int Delete()
        {
            // A brief cannot be deleted, reloaded or saved; callers needing that must load the
            // full document.
            throw new NotImplementedException("It is CWheatDocBrief insted of CWheatDoc");
        }

        public bool IsNew
        {
            // Always false, so code that branches on IsNew treats a brief as an existing record.
            get { return false; }
        }

        public object Reload()
        {
            throw new NotImplementedException("It is CWheatDocBrief insted of CWheatDoc");
        }
        public void   Save()
        {
            throw new NotImplementedException("It is CWheatDocBrief insted of CWheatDoc");
        }
        public void Save(DBSession dbs)
        {
            throw new NotImplementedException("It is CWheatDocBrief insted of CPortDoc");
        }
        public int Delete(DBSession dbs)
        {
            throw new NotImplementedException("It is CWheatDocBrief insted of CPortDoc");
        }

        public bool IsActive
        {
            // Always true because IsIdle is always false; both setters discard the value.
            get { return ! IsIdle; }
            set { }
        }

        public bool IsIdle
        {
            get { return false; }
            set { }
        }

        public int ObjVer
        {
            // Fixed at 1, and the setter discards the value.
            get { return 1; }
            set { }
        }

    }
}
