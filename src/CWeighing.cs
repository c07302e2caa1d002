/*
 * Records one truck weighing: two scale readings with their times and prices, plus the truck,
 * driver, person and good. The direction (IsPort versus IsRcv) follows from whether the second
 * reading is larger than the first. The load is the gap between the readings, and the per-reading
 * diffs can be added to or removed from that gap. Save numbers a new record as this year's highest
 * DocNo plus one, validates it, then persists it. Split cuts a finished weighing into two saved
 * records at a fraction of the load. Port permit and wheat receipt queries report whether another
 * document uses the weighing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvorio.Person;
using Solvorio.Common;
using Solvorio.Customer;
using NHibernate.Criterion;
using Solvorio.Sale;
using Solvorio.Kernel;
using Solvorio.AccessControl;
using Solvorio.WheatSupplier;
using System.Collections;
using NHibernate;

namespace Solvorio.Flour
{
    /// <summary>
    /// Stored as an int; the permit queries below bind (int)Valid to match rows.
    /// </summary>
    public enum EValidation
    {
        Valid = 1,
        InValid = 0
    }

    public enum AutoPrintOption
    {
        No = -1, Ask = 0, Yes = 1
    }

    /// <summary>
    /// Most display getters return empty text until the matching reading exists, so a first-stage
    /// weighing prints only its first half.
    /// </summary>
    public class CWeighing : CPersistable, ILoggable
    {
        private String comments;
        private CBaseUser creatorUser;
        /// <summary>
        /// The default year 2000 counts as "not entered": Validate rejects any DateTime1 or
        /// DateTime2 whose year is 2000 or earlier.
        /// </summary>
        private DateTime dateTime1 = new DateTime(2000, 1, 1);
        private DateTime dateTime2 = new DateTime(2000, 1, 1);
        private int docNo;
        private String driverName;
        private CBaseUser editorUser;
        private IPerson person;
        private double price1;
        private double price2;
        private String truckNumber;
        private CTruckType truckType;
        private int weigh1;
        private int weigh1Diff;
        private int weigh2;
        private int weigh2Diff;
        /// <summary>
        /// Stays true until a positive Weigh2 or a Validate call on a second-stage weighing
        /// recomputes it from the readings.
        /// </summary>
        private bool isMain = true;
        private bool isPort = true;
        private DateTime lastEdit = new DateTime(2000, 1, 1);
        /// <summary>
        /// Empty by default, so UsageTitle falls back to its fixed values.
        /// </summary>
        private String usageTitle = "";
        private bool isManual = false;
        private CCargo cargo;
        private ISaleGoodNode saleGood;
        private int goodGunnyCount;
        private int printCount;
        private EValidation validation = EValidation.Valid;

        public int DocNo
        {
            get
            {
                return docNo;
            }
            set { docNo = value; }
        }

        public bool IsPort
        {
            get { return isPort; }
            set { isPort = value; }
        }

        /// <summary>
        /// The inverse of IsPort; setting it writes IsPort, so both always agree.
        /// </summary>
        public bool IsRcv
        {
            get { return !IsPort; }
            set { IsPort = !value; }
        }

        public bool IsMain
        {
            get { return isMain; }
            set
            {
                isMain = value;
            }
        }

        public bool IsManual
        {
            get { return isManual; }
            set { isManual = value; }
        }

        /// <summary>
        /// A weighing is second-stage as soon as Weigh2 is positive; many getters and Validate
        /// branch on this.
        /// </summary>
        public bool IsSecondary
        {
            get { return Weigh2 > 0; }
        }

        public CCargo Cargo
        {
            get { return cargo; }
            set { cargo = value; }
        }

        public String UsageTitle
        {
            get
            {
                // When no title is stored, a main weighing shows "" and a non-main one shows a
                // fixed title; a stored title always wins.
                if (usageTitle.Empty())
                    return IsMain ? "" : "متفرقه";
                else
                    return usageTitle;
            }
            set { usageTitle = value; }
        }

        public ISaleGoodNode Good
        {
            get { return saleGood; }
            set { saleGood = value; }
        }

        public int GoodGunnyCount
        {
            get { return goodGunnyCount; }
            set { goodGunnyCount = value; }
        }

        public IPerson Person
        {
            get { return person; }
            set
            {
                // A customer or wheat supplier is unwrapped to its underlying person, so PersonID
                // and PersonName always read the plain person record.
                if (value is ICustomer) person = (value as ICustomer).Person;
                else if (value is IWheatSupplier) person = (value as IWheatSupplier).Person;
                else person = value;
            }
        }

        public int PersonID
        {
            get { return this.Person != null ? Person.ID : 0; }
        }

        public String PersonName
        {
            // Joins name and address with "-"; returns "" when no person is set.
            get { return this.Person != null ? Person.Name + "-" + person.Address : ""; ; }
        }

        public String PersonNameForWeighing
        {
            get { return this.Person != null ? Person.Name : ""; ; }
        }


        public String DriverName
        {
            get { return driverName; }
            set { driverName = value; }
        }


        public CTruckType TruckType
        {
            get { return truckType; }
            set { truckType = value; }
        }

        public int TruckTypeID
        {
            get { return TruckType == null ? 0 : TruckType.ID; }
            // Setting an ID loads the truck type through CPersistable.Get; the getter gives 0 when
            // no type is set.
            set { TruckType = CPersistable.Get<CTruckType>(value); }
        }

        public String TruckTypeName
        {
            get { return (TruckType == null) ? "-" : TruckType.Name; }
        }

        public int TruckTypeWeight
        {
            get { return (TruckType == null) ? 0 : TruckType.StandardWeight; }
        }

        public String TruckNumber
        {
            get { return truckNumber; }
            set { truckNumber = value; }
        }

        public String GoodName
        {
            get { return this.Good != null ? Good.Name : ""; }
        }

        public DateTime DateTime1
        {
            get
            {
                return dateTime1;
            }
            set
            {
                dateTime1 = value;
            }
        }

        public String Date1
        {
            get
            {
                // Takes only the date part of DateTime1 and passes year, month and day through
                // BehDateTime.M2S and CorrectDate.
                return BehDateTime.CorrectDate(BehDateTime.M2S(DateTime1.Year, DateTime1.Month, DateTime1.Day));
            }
        }

        public String Time1
        {
            get { return BehDateTime.Time(dateTime1); }
        }

        public String FullDateTime1
        {
            get
            {
                // Returns "" until a positive first reading exists, even if dateTime1 holds a
                // value.
                return Weigh1 > 0 ? BehDateTime.M2SDateTime(dateTime1) : "";
            }
            set
            {
                // An unparsable string leaves dateTime1 as it was, because the exception is
                // swallowed.
                try
                {
                    dateTime1 = BehDateTime.S2MDateTime(value);
                }
                catch (Exception)
                {
                }
            }
        }

        public DateTime DateTime2
        {
            get
            {
                return dateTime2;
            }
            set
            {
                dateTime2 = value;
            }
        }

        public String Date2
        {
            get
            {
                // Second-stage fields are "" until Weigh2 is positive.
                return IsSecondary ? BehDateTime.CorrectDate(BehDateTime.M2S(DateTime2.Year, DateTime2.Month, DateTime2.Day)) : "";
            }
        }
        
        public String Time2
        {
            get
            {
                return IsSecondary ? BehDateTime.Time(DateTime2) : "";
            }
        }

        public String FullDateTime2
        {
            get
            {
                return IsSecondary ? BehDateTime.M2SDateTime(dateTime2) : "";
            }
            set
            {
                try
                {
                    dateTime2 = BehDateTime.S2MDateTime(value);
                }
                catch (Exception)
                {
                }
            }
        }

        public String FullDateTime
        {
            // Shows the latest stage: the second date-time once Weigh2 is set, otherwise the
            // first.
            get { return IsSecondary ? FullDateTime2 : FullDateTime1 ; }
        }

        public int Weigh1
        {
            get
            {
                return weigh1;
            }
            set { weigh1 = value; }
        }

        public int Weigh1Diff
        {
            get
            {
                return weigh1Diff;
            }
            set { weigh1Diff = value; }
        }

        public int Weigh2
        {
            get
            {
                return weigh2;
            }
            set
            {
                // A positive value sets the direction by comparing it with the current weigh1, so
                // Weigh1 must be set first. For example, 12000 then 30000 gives isPort true. Zero
                // or negative values leave the direction unchanged.
                weigh2 = value;
                if (weigh2 > 0)
                    isPort = weigh2 > weigh1;
            }
        }


        public int Weigh2Diff
        {
           get { return weigh2Diff; }
           set { weigh2Diff = value; }
        }
        
        public int WeighDiff
        {
            // The getter sums both diffs. The setter takes the old total off one reading and
            // applies the new value to it. If weigh2 is larger, only a non-negative diff is
            // applied to weigh2: with 10000/30000 and diff 0, setting 50 makes weigh2 30050, and
            // then setting 20 makes it 30020. Otherwise only a non-positive diff is applied to
            // weigh1, so +40 becomes 0. With no second reading, both diffs are zeroed and the
            // readings stay as they are.
            get { return weigh1Diff + weigh2Diff; }
            set
            {
                int oldDiff = WeighDiff;
                weigh1Diff = 0;
                weigh2Diff = 0;
                int i;
                if (Weigh2 > 0)
                {
                    if (Weigh2 > Weigh1)
                    {
                        i = weigh2 - oldDiff;
                        weigh2Diff = Math.Max(0, value);
                        weigh2 = i + weigh2Diff;
                    }
                    else
                    {
                        i = weigh1 - oldDiff;
                        weigh1Diff = Math.Min(0, value);
                        weigh1 = i + weigh1Diff;
                    }
                }
            }
        }

        public int WeighOfLoad
        {
            get
            {
                // The load includes any applied diffs. For example, readings of 12000 and 30020
                // give 18020, whichever reading is larger.
                if (Weigh2 == 0)
                    return 0;
                else
                    return IsSecondary ? Math.Abs(weigh2 - weigh1) : 0;
            }
        }

        public int WeighOfLoadReal
        {
            get
            {
                // Removes each reading's diff before taking the gap. For example, 12000/0 and
                // 30020/20 give |30000 - 12000| = 18000.
                if (Weigh2 == 0)
                    return 0;
                else
                    return Math.Abs((weigh2 - weigh2Diff) - (weigh1 - weigh1Diff));
            }
        }

        public double Price1
        {
            get
            {
                return price1;
            }
            set { price1 = value; }
        }

        public double Price2
        {
            get
            {
                return price2;
            }
            set
            {
                price2 = value;
            }
        }

        public double TotalPrice
        {
            get { return Price1 + Price2; }
        }

        public String Comments
        {
            get
            {
                return comments;
            }
            set { comments = value; }
        }

        public CBaseUser CreatorUser
        {
            get { return creatorUser; }
            set { creatorUser = value; }
        }

        public String CreatorUserName
        {
            get
            {
                // Prefixes the creator's name with a fixed label, or returns "" when there is no
                // creator.
                if (CreatorUser != null) return " صادر كننده : " + CreatorUser.Name; else return "";
            }
        }

        public CBaseUser EditorUser
        {
            get { return editorUser; }
            set { editorUser = value; }
        }

        public String EditorUserName
        {
            get
            {
                // Adds the editor's name and the last-edit date after a fixed label; returns ""
                // when no editor is set.
                if (EditorUser != null) return "  ويرايش كننده : " + EditorUser.Name + "-" + LastEditText; else return "";
            }
        }
        
        public DateTime LastEdit
        {
            get
            {
                return lastEdit;
            }
            set { lastEdit = value; }
        }

        /* ILoggable Members */
        public String LastEditText
        {
            get
            {
                // Only the date part of LastEdit is shown; the time of day is dropped.
                return BehDateTime.CorrectDate(BehDateTime.M2S(this.LastEdit.Year, this.LastEdit.Month, this.LastEdit.Day));
            }
        }

        public int PrintCount
        {
            get { return printCount; }
            set { printCount = value; }
        }

        public EValidation Validation 
        {
            get { return validation; }
            set { validation = value; }
        }

        public String ValidationTitle
        {
            get
            {
                // Any value other than the two members, for example an out-of-range int cast,
                // falls through to "".
                switch (Validation)
                {
                    case EValidation.Valid:
                        return "معتبر";
                    case EValidation.InValid:
                        return "باطل";
                }
                return "";
            }
        }

        public String TruckNumberWithOutIran
        {
            get
            {
                // Returns the text after the first "-", for example "12-345" gives "345";
                // TruckNumber must not be null.
                return TruckNumber.Contains("-") ? TruckNumber.Substring(TruckNumber.IndexOf("-") + 1) : TruckNumber;
            }
        }
        
        /* ILoggable Members */
        public String LogDocDate { get { return !IsSecondary ? Date1 : Date2; } }
        public int LogDocNo { get { return DocNo; } }
        /// <summary>
        /// Manual weighings get a different log title from scale-driven ones.
        /// </summary>
        public String LogDocTitle { get { return IsManual ? " توزين دستي" : "توزين"; } }
        public String LogSystem { get { return "FLOUR"; } }
        


        /// <summary>
        /// True when a valid port permit for this weighing exists with both item sums at zero.
        /// SetMaxResults(1) keeps UniqueResult from failing on several matches. A CException yields
        /// false, and the session is closed in every case.
        /// </summary>
        public bool HasPortPermit()
        {
            DBSession dbs = new DBSession();
            try
            {
                String stmt = "from CPortPermit pr where pr.Weighing.ID=" + ID +
                   " and  pr.Validation=:xValid and  ( pr.ItemsSumWeighPortDoc =0) and ( pr.ItemsSumGunnyPortDoc =0) ";

                CPortPermit xPermit = (CPortPermit)dbs.Session.CreateQuery(stmt)
                    .SetInt32("xValid", (int)(EValidation.Valid))
                    .SetMaxResults(1).UniqueResult();
                if (xPermit != null) return true; else return false;
            }
            catch (CException)
            {
                return false;
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// The counterpart of HasPortPermit: true when a valid permit for this weighing already has
        /// a positive weight or gunny sum.
        /// </summary>
        public bool HasPortDoc()
        {
            DBSession dbs = new DBSession();
            try
            {
                String stmt = "from CPortPermit pr where pr.Weighing.ID=" + ID +
                   " and  pr.Validation=:xValid and (( pr.ItemsSumWeighPortDoc>0) OR ( pr.ItemsSumGunnyPortDoc>0)) ";

                CPortPermit xPermit = (CPortPermit)dbs.Session.CreateQuery(stmt)
                    .SetInt32("xValid", (int)(EValidation.Valid))
                    .SetMaxResults(1).UniqueResult();
                if (xPermit != null) return true; else return false;
            }
            catch (CException)
            {
                return false;
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// A new weighing has no users. Otherwise a port permit is checked first, then a wheat
        /// receipt document, and the first match is returned.
        /// </summary>
        public IBizObject UsedBy()
        {
            if (IsNew) return null;
            Object o = CPortPermit.GetXByWeighing(ID);
            if (o != null) return (CPortPermit)o;
            o = CWheatRcvDoc.GetXByWeighing(ID);
            if (o != null) return (CWheatRcvDoc)o;
            return null;
        }

        public bool HasWheatRcvDoc()
        {
            return CWheatRcvDoc.GetXByWeighing(ID) != null;
        }

        /// <summary>
        /// The first call records the creator and later calls record the editor. Either way,
        /// lastEdit takes its time from HBFactory's GetSQLDateTime rather than the local clock.
        /// </summary>
        public void SetCreatorOrEditor()
        {
            if (creatorUser == null)
                creatorUser = AccessControl.AccessMgr.Instance().CurrentUser;
            else
                editorUser = AccessControl.AccessMgr.Instance().CurrentUser;
            lastEdit = HBFactory.Instance().GetSQLDateTime();
        }
        
        /// <summary>
        /// Builds a new unsaved weighing and fills it through Copy, so the fields Copy skips keep
        /// their constructor defaults.
        /// </summary>
        public CWeighing Clone()
        {
            CWeighing c = new CWeighing();
            this.Copy(c);
            return c;
        }

        /// <summary>
        /// DocNo, both diffs, Cargo, GoodGunnyCount, PrintCount, Validation and LastEdit are not
        /// copied. weigh2 is set through the field, so the Weigh2 setter does not recompute IsPort
        /// on the copy; Split gives its clone the direction.
        /// </summary>
        public void Copy(CWeighing xCopyTo)
        {
            xCopyTo.IsMain = this.IsMain;
            xCopyTo.IsManual = this.IsManual;
            xCopyTo.dateTime1 = this.dateTime1;
            xCopyTo.weigh1 = this.weigh1;
            xCopyTo.price1 = this.price1;
            xCopyTo.dateTime2 = this.dateTime2;
            xCopyTo.weigh2 = this.weigh2;
            xCopyTo.price2 = this.price2;
            xCopyTo.comments = this.comments;
            xCopyTo.creatorUser = this.creatorUser;
            xCopyTo.editorUser = this.editorUser;
            xCopyTo.TruckNumber = this.truckNumber;
            xCopyTo.DriverName = this.driverName;
            xCopyTo.TruckType = this.truckType;
            xCopyTo.Good = this.Good;
            // Copied through the getter, so a non-main weighing with no stored title gives the
            // copy that fallback title as an explicit stored value.
            xCopyTo.UsageTitle = this.UsageTitle;
            xCopyTo.Person = this.Person;
        }

        /// <summary>
        /// Needs a second reading and a percent no larger than 1. The cut point is the lower
        /// reading plus load × percent, rounded to the nearest 10. The clone runs from the cut
        /// point to the original weigh2, and this weighing ends at the cut point. For example, with
        /// 10000→30000 and 0.25, the cut is 15000, so this weighing keeps a 5000 load and the clone
        /// gets 15000. When the readings run downward, this weighing keeps the larger part.
        /// </summary>
        public CWeighing Split(float percent, DBSession dbs)
        {
            try
            {
                if (!IsSecondary)
                    throw new Exception("اين توزين قابل شكستن نمي باشد زيرا باسكول دوم انجام نشده است!");
                if (percent > 1.0)
                    throw new Exception("اين توزين قابل شكستن نمي باشد زيرا وزن بار به اندازه كافي نمي باشد!");

                int reviseBy = 10;

                
                // The direction is taken before weigh2 is changed, because the clone's IsPort and
                // the choice of lower reading both depend on it.
                bool isPos = weigh2 > weigh1;
                CWeighing xClone =this.Clone();
                // The clone is numbered inside the caller's session; this weighing keeps its own
                // DocNo.
                xClone.DocNo = GetLastDocNo(dbs) + 1;
                xClone.Comments = "شكسته شده از توزين "+docNo;
                xClone.Person = this.Person;
                // The original weigh2 must be copied to the clone before the next step overwrites
                // this.weigh2 with the cut point.
                xClone.weigh2 = weigh2;
                xClone.IsPort = isPos;
                int i = (isPos? weigh1: weigh2 )+ (int)(WeighOfLoad * percent);
                // Rounds to the nearest 10, with a last digit of 5 rounding up: 15234 gives 15230,
                // and 15237 gives 15240.
                i = i + (i % reviseBy < reviseBy / 2 ? 0 : reviseBy) - (i % reviseBy);//Revise
                xClone.weigh1 = weigh2 = i;
                // Splits this weighing's Weigh2Diff in proportion to the two new loads, with the
                // product computed as a long. For example, diff 40 with loads 15000 (clone) and
                // 5000 gives the clone 30. this.weigh2 already holds the cut point here, so
                // WeighOfLoad is this weighing's reduced load.
                xClone.Weigh2Diff = (int)((long)Weigh2Diff * xClone.WeighOfLoad / (xClone.WeighOfLoad + WeighOfLoad));
                xClone.Weigh2Diff = xClone.Weigh2Diff + (xClone.Weigh2Diff % reviseBy < reviseBy / 2 ? 0 : reviseBy) - (xClone.Weigh2Diff % reviseBy);//Revise
                // This weighing keeps the rest of the diff (10 in that example), so the total diff
                // is unchanged.
                Weigh2Diff -= xClone.Weigh2Diff;
                    
                // Both records are saved in the caller's session; committing is left to the
                // caller, as the one-argument overload does.
                dbs.Save(xClone);
                dbs.Save(this);

                return xClone;
            }
            catch (Exception ex)
            {
                dbs.Rollback();
                throw ex;
            }
        }
        /// <summary>
        /// Runs the split in its own session and commits only if both saves succeed; any failure
        /// rolls back and rethrows.
        /// </summary>
        public CWeighing Split(float percent)
        {
            DBSession dbs = new DBSession();
            try
            {
                CWeighing xClone = Split(percent, dbs);
                dbs.Commit();
                return xClone;
            }
            catch (Exception ex)
            {
                dbs.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Each check throws UIValidateException with the name of the field to highlight, and the
        /// first failure stops validation. Weigh1, Price1 and DateTime1 are checked only for manual
        /// or first-stage weighings. Prices are required only for non-main weighings.
        /// </summary>
        public void Validate()
        { 
            if (DocNo == 0)
                throw new UIValidateException("DocNo", "توزين درست انجام نشده!");
            if (TruckNumber == null || TruckNumber.Trim().Length < 6)
                throw new UIValidateException("TruckNumber", "پلاك خودرو وارد نشده است!");
            if (IsMain && this.Good == null)
                throw new UIValidateException("GoodCode", "جنس تعيين نشده است!");
            if (IsManual || !IsSecondary)
            {
                if (weigh1 <= 0)
                    throw new UIValidateException("Weigh1", "وزن اول تعيين نشده است!");
                if (!IsMain && price1 <= 0)
                    throw new UIValidateException("Price1", "قيمت توزين اول وارد نشده!");
                if (DateTime1.Year <= 2000)
                    throw new UIValidateException("FullDateTime1", "تاريخ و زمان اول وارد نشده!");
            }
            if (IsSecondary)
            {
                // The direction is reset from the readings before the remaining checks run, so it
                // is updated even if a later check throws. Equal readings give isPort false.
                if (Weigh2 - Weigh1 > 0)
                    isPort = true;
                else
                    isPort = false;
                if (!IsMain && price2 <= 0)
                    throw new UIValidateException("Price2", "قيمت توزين دوم وارد نشده!");
                if (DateTime2.Year <= 2000)
                    throw new UIValidateException("FullDateTime2", "تاريخ و زمان دوم وارد نشده!");
            }
        }

        public override void Save(DBSession dbs)
        {
            try
            {
                // A new record is numbered before Validate, which rejects DocNo 0. GetLastDocNo()
                // here opens its own session instead of using dbs.
                DocNo = IsNew ? GetLastDocNo() + 1 : DocNo;
                Validate();
                base.Save(dbs);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Owns the session: it commits after a successful Save(dbs) and rolls back on any failure.
        /// </summary>
        public override void Save()
        {
            DBSession dbs = new DBSession();
            try
            {
                 Save(dbs);
                dbs.Commit();
            }
            catch (Exception)
            {
                dbs.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Unlike Save(), this does not assign a DocNo or call Validate itself; it hands the object
        /// straight to the session and commits.
        /// </summary>
        public void SaveSafe()
        {
            DBSession dbs = new DBSession();
            try
            {
                dbs.Save(this);
                dbs.Commit();
            }
            catch (Exception)
            {
                dbs.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Returns every CAppUser. The list is read before the session closes in the finally block.
        /// </summary>
        public static IList<CAppUser> GetAppUser()
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery("from CAppUser").List<CAppUser>();
            }
            finally
            {
                dbs.Close();
            }
        }

        public static int GetLastDocNo()
        {
            DBSession dbs = new DBSession();
            try
            {
                return GetLastDocNo(dbs);
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// Highest DocNo among weighings whose DateTime1 falls in the current year, from that
        /// year's first day (inclusive) to the next year's first day (exclusive). Numbering
        /// therefore restarts each year. With no rows, Max yields null and Convert.ToInt32 gives 0,
        /// so the first number is 1.
        /// </summary>
        public static int GetLastDocNo(DBSession xdbs)
        {
            Object o = xdbs.Session.CreateQuery(
                @"Select Max(d.DocNo) From CWeighing d 
                Where d.DateTime1 >= :xdate1  And  d.DateTime1 < :xdate2")
                .SetDateTime("xdate1", BehDateTime.S2MDateTime(BehDateTime.getFirstDayOfYear(BehDateTime.ShamsiToday())))
                .SetDateTime("xdate2", BehDateTime.S2MDateTime(BehDateTime.getFirstDayOfNextYear(BehDateTime.ShamsiToday())))
                .UniqueResult();
            return Convert.ToInt32(o);            
        }

        /// <summary>
        /// Uses a short-lived session only for numbering and closes it before returning.
        /// </summary>
        public static CWeighing New()
        {
            DBSession dbs = new DBSession();
            CWeighing xW = CWeighing.New(dbs);
            dbs.Close();
            return xW;
        }

        /// <summary>
        /// A newly constructed weighing has weigh1 of 0, so DocNo is set to 0 here; Save assigns
        /// the real number.
        /// </summary>
        public static CWeighing New(DBSession dbs)
        {
            CWeighing xW = new CWeighing();
            if (xW.weigh1 != 0)
                xW.DocNo = GetLastDocNo(dbs) + 1;
            else
                xW.DocNo = 0;
            return xW;
        }


    }
}
