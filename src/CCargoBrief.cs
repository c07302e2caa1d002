/*
 * Holds a flat summary of one cargo, filled through several constructor shapes. Each shape copies
 * the arguments it receives into plain properties, stores dates as the string
 * BehDateTime.M2SDateTime returns, and derives MixedWheatType with
 * CInComingCargo.GetInComingMixedWheatType. The title properties turn enum values into display
 * text through CFlourMgr.GetFarsiTitle and use fixed text for idle records. The IBizObject and
 * IPersistable members keep the ID and the idle flag, but every persistence member throws
 * NotImplementedException, so an instance can be shown but not saved, reloaded or deleted.
 */
using System;
using Solvorio.Common;

namespace Solvorio.Flour
{
    public class CCargoBrief : IBizObject, IPersistable
    {

        #region IBizObject Members

        /// <summary>
        /// Leaves every field at its default: null strings, zero numbers, false IsIdle and the zero
        /// value of each enum.
        /// </summary>
        public CCargoBrief() { }
        /// <summary>
        /// Full shape: copies each argument and converts DocDate to its string form. WheatDepoName
        /// and LabDocDate stay null.
        /// </summary>
        public CCargoBrief(int xID, bool xIsIdle, string xTruckType, string xTruckNumber, string xDriverName, DateTime xDocDate, string xComments, int xDocNo, double xCargoWeight, string xBarnameh, string xPortSourceName, string xWheatDocNo, ECargoStatus xCargoStatus, EWheatType2 xwheatType2, EWheatType4 xwheatType4, ECargoMgntStatus xCargoMgnStatus
            )
        {
            this.ID = xID;
            this.IsIdle = xIsIdle;
            this.DocNo = xDocNo;
            this.DocDate = BehDateTime.M2SDateTime(xDocDate);
            this.WheatDocNo = xWheatDocNo;
            this.Comments = xComments;
            this.PortSourceName = xPortSourceName;
            this.CargoWeight = xCargoWeight;
            this.Barnameh = xBarnameh;
            this.TruckNumber = xTruckNumber;
            this.TruckType = xTruckType;
            this.DriverName = xDriverName;
            this.CargoStatus = xCargoStatus;
            this.WheatType2 = xwheatType2;
            this.WheatType4 = xwheatType4;
            // Derived once here into its own field, so later changes made through the WheatType2
            // or WheatType4 setters do not update MixedWheatType.
            MixedWheatType = CInComingCargo.GetInComingMixedWheatType(xwheatType2, xwheatType4);
            this.CargoMgnStatus = xCargoMgnStatus;
        }

        /// <summary>
        /// Same as the full shape, plus LabDocDate, which is converted with the same
        /// BehDateTime.M2SDateTime call as DocDate.
        /// </summary>
        public CCargoBrief(int xID, bool xIsIdle, string xTruckType, string xTruckNumber, string xDriverName, DateTime xDocDate, string xComments, int xDocNo, double xCargoWeight, string xBarnameh, string xPortSourceName, string xWheatDocNo, ECargoStatus xCargoStatus, EWheatType2 xwheatType2, EWheatType4 xwheatType4, ECargoMgntStatus xCargoMgnStatus, DateTime xLabDocDate
            )
        {
            this.ID = xID;
            this.IsIdle = xIsIdle;
            this.DocNo = xDocNo;
            this.DocDate = BehDateTime.M2SDateTime(xDocDate);
            this.WheatDocNo = xWheatDocNo;
            this.Comments = xComments;
            this.PortSourceName = xPortSourceName;
            this.CargoWeight = xCargoWeight;
            this.Barnameh = xBarnameh;
            this.TruckNumber = xTruckNumber;
            this.TruckType = xTruckType;
            this.DriverName = xDriverName;
            this.CargoStatus = xCargoStatus;
            this.WheatType2 = xwheatType2;
            this.WheatType4 = xwheatType4;
            MixedWheatType = CInComingCargo.GetInComingMixedWheatType(xwheatType2, xwheatType4);
            this.CargoMgnStatus = xCargoMgnStatus;
            this.LabDocDate = BehDateTime.M2SDateTime(xLabDocDate);
        }

        /// <summary>
        /// Short shape that carries the depot name. IsIdle stays false, so the title properties
        /// never take their idle branch, and the weight, status and driver fields keep their
        /// defaults.
        /// </summary>
        public CCargoBrief(int xID, int xDocNo, DateTime xDocDate, string xTruckNumber, EWheatType2 xwheatType2, EWheatType4 xwheatType4, ECargoMgntStatus xCargoMgnStatus, string xWheatDepoName)
        {
            ID = xID;
            DocNo = xDocNo;
            DocDate = BehDateTime.M2SDateTime(xDocDate);
            TruckNumber = xTruckNumber;
            WheatType2 = xwheatType2;
            WheatType4 = xwheatType4;
            MixedWheatType = CInComingCargo.GetInComingMixedWheatType(xwheatType2, xwheatType4);
            CargoMgnStatus = xCargoMgnStatus;
            WheatDepoName = xWheatDepoName;
        }
        
        /// <summary>
        /// Shape without wheat types or numbers: DocNo and CargoWeight stay zero, and
        /// MixedWheatType is never assigned, so it keeps the enum's zero value instead of a derived
        /// one.
        /// </summary>
        public CCargoBrief(int xID, bool xIsIdle, string xTruckType, string xTruckNumber, string xDriverName, DateTime xDocDate, string xComments, ECargoStatus xCargoStatus)
        {
            this.ID = xID;
            this.IsIdle = xIsIdle;
            this.DocDate = BehDateTime.M2SDateTime(xDocDate);
            this.Comments = xComments;
            this.TruckNumber = xTruckNumber;
            this.TruckType = xTruckType;
            this.DriverName = xDriverName;
            this.CargoStatus = xCargoStatus;
        }

        /// <summary>
        /// Lab-aware shape: each nullable lab value, when present, replaces the matching cargo
        /// value. Example: cargo types NARM and SEFID, with lab type2 null and lab type4 GHERMEZ,
        /// give WheatType2 NARM and WheatType4 GHERMEZ.
        /// </summary>
        public CCargoBrief(int xID, int xDocNo, DateTime xCargoDocDate, DateTime? xLabDocDate, EWheatType2 xwheatType2, EWheatType4 xwheatType4, EWheatType2? xLabwheatType2, EWheatType4? xLabwheatType4, double xCargoWeight, ECargoMgntStatus xCargoMgnStatus, ECargoStatus xECargoStatus, string xComment, string xTruckNumber)
        {
            ID = xID;
            DocNo = xDocNo;
            // The lab date, when supplied, becomes DocDate; this shape never sets LabDocDate
            // itself.
            DocDate = BehDateTime.M2SDateTime(xLabDocDate != null ? xLabDocDate.Value : xCargoDocDate);
            WheatType2 = xLabwheatType2 != null ? xLabwheatType2.Value : xwheatType2;
            WheatType4 = xLabwheatType4 != null ? xLabwheatType4.Value : xwheatType4;
            MixedWheatType = CInComingCargo.GetInComingMixedWheatType(WheatType2, xwheatType4);
            CargoWeight = xCargoWeight;
            CargoMgnStatus = xCargoMgnStatus;
            CargoStatus = xECargoStatus; 
            Comments = xComment;
            // Recomputed from the resolved WheatType2 and WheatType4, so the kept MixedWheatType
            // follows the lab override; in the example above it ends as Ghermez.
            MixedWheatType = CInComingCargo.GetInComingMixedWheatType(WheatType2, WheatType4);
            TruckNumber = xTruckNumber;
        }

        

        private int id;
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
        
        /// <summary>
        /// Derived as the negation of IsIdle. The setter discards its value, so activity can only
        /// change through IsIdle.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !IsIdle;
            }
            set
            { }
        }
        private bool isIdle;
        public bool IsIdle
        {
            get
            {
                return isIdle;
            }
            set
            {
                isIdle = value;
            }
        }
        /// <summary>
        /// Always reports 1 and ignores writes.
        /// </summary>
        public int ObjVer
        {
            get
            {
                return 1;
            }
            set
            { }
        }

        #endregion
        int docNo;
        public int DocNo { get { return docNo; } set { docNo = value; } }

        string docDate;
        public string DocDate { get { return docDate; } set { docDate = value; } }
        string labDocDate;
        public string LabDocDate { get { return labDocDate; } set { labDocDate = value; } }
        string wheatDocNo;
        public string WheatDocNo { get { return wheatDocNo; } set { wheatDocNo = value; } }
        string comments;
        public string Comments { get { return comments; } set { comments = value; } }
        string portSourceName;
        public string PortSourceName { get { return portSourceName; } set { portSourceName = value; } }
        string truckNumber;
        public string TruckNumber { get { return truckNumber; } set { truckNumber = value; } }
        string truckType;
        public string TruckType { get { return truckType; } set { truckType = value; } }
        string driverName;
        public string DriverName { get { return driverName; } set { driverName = value; } }
        double cargoWeight; 
        public double CargoWeight { get { return cargoWeight; } set { cargoWeight = value; } }
        string barnameh;
        public string Barnameh { get { return barnameh; } set { barnameh = value; } }
        EWheatType2 wheatType2;
        public EWheatType2 WheatType2 { get { return wheatType2; } set { wheatType2 = value; } }
        EWheatType4 wheatType4;
        public EWheatType4 WheatType4 { get { return wheatType4; } set { wheatType4 = value; } }
        ECargoStatus cargoStatus;
        public ECargoStatus CargoStatus { get { return cargoStatus; } set { cargoStatus = value; } }
        ECargoMgntStatus cargoMgnStatus;
        public ECargoMgntStatus CargoMgnStatus { get { return cargoMgnStatus; } set { cargoMgnStatus = value; } }

        /// <summary>
        /// Idle records show a fixed text instead of the status title, so they read the same
        /// whatever CargoStatus holds.
        /// </summary>
        public string CargoStatusTitle { get { return (IsIdle) ? "باطل" : CFlourMgr.GetFarsiTitle(typeof(ECargoStatus), (int)CargoStatus); } }
        /// <summary>
        /// Same rule for the management status, with "-" shown for idle records.
        /// </summary>
        public string CargoMgnStatusTitle { get { return (IsIdle) ? "-" : CFlourMgr.GetFarsiTitle(typeof(ECargoMgntStatus), (int)CargoMgnStatus); } }


        EMixedWheatType mixedWheatType;
        public EMixedWheatType MixedWheatType { get { return mixedWheatType; } set { mixedWheatType = value; } }
        /// <summary>
        /// Reads the stored MixedWheatType, not one derived from the current WheatType2 and
        /// WheatType4.
        /// </summary>
        public string MixedInComingCargoWheatTypeTitle { get { return CFlourMgr.GetFarsiTitle(typeof(EMixedWheatType), (int)MixedWheatType); } }

        string wheatDepoName;
        public string WheatDepoName { get { return wheatDepoName; } set { wheatDepoName = value; } }

        #region IBizObject Members


        /// <summary>
        /// Deleting throws NotImplementedException, as every persistence member below does, so this
        /// summary must not be handed to code that saves or deletes.
        /// </summary>
        public int Delete()
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief instead of CWheatRcvDoc");
        }

        #endregion



        #region IPersistable Members


        /// <summary>
        /// Even reading IsNew throws, so generic code that checks IsNew before saving fails on this
        /// type.
        /// </summary>
        public bool IsNew
        {
            get
            {
                throw new NotImplementedException("It is CWheatRcvDocBrief instead of CWheatRcvDoc");
            }
        }

        public object Reload()
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief instead of CWheatRcvDoc");
        }

        public void Save()
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief instead of CWheatRcvDoc");
        }

        public void Save(DBSession dbs)
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief insted of CPortDoc");
        }

        public int Delete(DBSession dbs)
        {
            throw new NotImplementedException("It is CWheatRcvDocBrief insted of CPortDoc");
        }

        #endregion
    }
}
