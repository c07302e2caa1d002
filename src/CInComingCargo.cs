/*
 * Extends CCargo for incoming wheat trucks with a document number, a weight, a port source, a
 * wheat document link, and a mapping between the two wheat type codes and one combined type. New
 * fills a fresh record with the server date, the next daily number, Queue status and the current
 * user. NextStatus then walks Queue, Entered and Exit using the management status, the second
 * weighing and the receipt check. Voiding runs inside the caller's DBSession, or inside one that
 * the parameterless overload opens and then commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Solvorio.Common;
using Solvorio.AccessControl;

namespace Solvorio.Flour
{
    public class CInComingCargo : CCargo
    {
        private int docNo;
        private double cargoWeight;
        private string barNameh;
        private CPortSource portSource;
        private EWheatType2 wheatType2;
        private EWheatType4 wheatType4;
        private CWheatDoc wheatDoc; // حواله گندم
        private double fee;

        public int DocNo { get { return docNo; } set { docNo = value; } }
        public double CargoWeight { get { return cargoWeight; } set { cargoWeight = value; } }
        public string BarNameh { get { return barNameh; } set { barNameh = value; } }

        public CPortSource PortSource { get { return portSource; } set { portSource = value; } }
        /// <summary>
        /// The getter yields 0 when no port source is set. The setter looks the source up by ID
        /// through CPersistable.Get, so assigning an ID replaces the referenced object.
        /// </summary>
        public int PortSourceID { get { if (PortSource == null) return 0; return PortSource.ID; } set { PortSource = (CPortSource)CPersistable.Get(typeof(CPortSource), value); } }
        public string PortSourceName { get { return PortSource == null ? "-" : PortSource.Name; } }
        public EWheatType2 WheatType2 { get { return wheatType2; } set { wheatType2 = value; } }

        public string WheatTypeText2 { get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType2), (int)WheatType2); } }
        public EWheatType4 WheatType4 { get { return wheatType4; } set { wheatType4 = value; } }

        public string WheatTypeText4 { get { return CFlourMgr.GetFarsiTitle(typeof(EWheatType4), (int)WheatType4); } }

        /// <summary>
        /// Not stored: the getter derives the combined type from the two codes, and the setter
        /// writes back into the wheatType2 and wheatType4 fields.
        /// </summary>
        public EMixedWheatType MixedWheatType { get { return GetInComingMixedWheatType(WheatType2, WheatType4); } set { SetInComingMixedWheatType(value, ref wheatType2, ref wheatType4); } }
        public string MixedInComingCargoWheatTypeTitle { get { return CFlourMgr.GetFarsiTitle(typeof(EMixedWheatType), (int)MixedWheatType); } }

        /// <summary>
        /// Derum sets only t2 and leaves t4 as it was. Any other value sets t2 to NARM, and only
        /// Sefid or Ghermez also set t4. Example: passing UnKnown while t4 is GHERMEZ leaves t4
        /// GHERMEZ, so the getter afterwards reads Ghermez, not UnKnown.
        /// </summary>
        public static void SetInComingMixedWheatType(EMixedWheatType value, ref EWheatType2 t2, ref EWheatType4 t4)
        {
            if (value == EMixedWheatType.Derum)
                t2 = EWheatType2.DEROUM;
            else
            {
                t2 = EWheatType2.NARM;//در صورتیکه سرشماره ۴ نباشد گندم نادرومی محسوب می شود

                if (value == EMixedWheatType.Sefid)
                    t4 = EWheatType4.SEFID;
                else if (value == EMixedWheatType.Ghermez)
                    t4 = EWheatType4.GHERMEZ;
            }
        }
        /// <summary>
        /// DEROUM in t2 wins whatever t4 holds; otherwise t4 decides. Example: (NARM, SEFID) gives
        /// Sefid, (DEROUM, GHERMEZ) gives Derum, and a t4 that is neither GHERMEZ nor SEFID gives
        /// UnKnown.
        /// </summary>
        public static EMixedWheatType GetInComingMixedWheatType(EWheatType2 t2, EWheatType4 t4)
        {
            if (t2 == EWheatType2.DEROUM)
                return EMixedWheatType.Derum;
            else
            {
                if (t4 == EWheatType4.GHERMEZ)
                    return EMixedWheatType.Ghermez;
                else if (t4 == EWheatType4.SEFID)
                    return EMixedWheatType.Sefid;
            }
            return EMixedWheatType.UnKnown;
        }

        /// <summary>
        /// New records start at NONE, which NextStatus treats like ACCEPT when a truck leaves the
        /// queue.
        /// </summary>
        private ECargoMgntStatus cargoMgnStatus=ECargoMgntStatus.NONE;
        public ECargoMgntStatus CargoMgnStatus { get { return cargoMgnStatus; } set { cargoMgnStatus = value; } }

        public string CargoMgnStatusTitle { get { return (IsIdle) ? "-" : CFlourMgr.GetFarsiTitle(typeof(ECargoMgntStatus), (int)CargoMgnStatus); } }
        public CWheatDoc WheatDoc { get { return wheatDoc; } set { wheatDoc = value; } }
        /// <summary>
        /// Returns 0 when no wheat document is linked. The setter loads the document by ID through
        /// CPersistable.Get&lt;CWheatDoc&gt;.
        /// </summary>
        public int WheatDocID { get { if (WheatDoc == null) return 0; else return WheatDoc.ID; } set { WheatDoc = CPersistable.Get<CWheatDoc>(value); } }
        /// <summary>
        /// These read-through values fall back to an empty string or 0 when no wheat document is
        /// linked, so callers need no null check.
        /// </summary>
        public string WheatDocNo { get { return WheatDoc != null ? WheatDoc.ManualDocNo : ""; } }
        public string WheatDocDate { get { return WheatDoc != null ? WheatDoc.DocDate : ""; } }
        public double WheatDoctRemainAmount { get { return WheatDoc != null ? WheatDoc.RemainAmount : 0; } }
        public double WheatDocAmount { get { return WheatDoc != null ? WheatDoc.DocAmount : 0; } }
        public double Fee { get { return fee; } set { fee = value; } }
        
        /// <summary>
        /// Queue moves to Entered under ACCEPT, NONE or TOLERATE, and to Reject under REJECT; Queue
        /// with PENDING stays unchanged. Entered under REJECT moves straight to Exit. Under ACCEPT
        /// or TOLERATE it exits only when Weigh2 is positive and HasValidWheatRcvDoc is true,
        /// throws when Weigh2 is positive without a receipt, and stays put while Weigh2 is zero or
        /// less. Entered with NONE or PENDING throws, and a Reject status is left unchanged.
        /// </summary>
        public override void NextStatus()
        {
            if (IsIdle)
                throw new Exception("خودرو مربوطه باطل شده است!");
            if (CargoStatus == ECargoStatus.Exit)
                throw new Exception("خودرو مربوطه خارج شده است!");
            
            // غربالگری ظاهری خودرو
            if ((CargoStatus == ECargoStatus.Queue) && (CargoMgnStatus == ECargoMgntStatus.ACCEPT))
                    CargoStatus = ECargoStatus.Entered;
            else if ((CargoStatus == ECargoStatus.Queue) && (CargoMgnStatus == ECargoMgntStatus.NONE))
                    CargoStatus = ECargoStatus.Entered;
            else if ((CargoStatus == ECargoStatus.Queue) && (CargoMgnStatus == ECargoMgntStatus.TOLERATE))
                    CargoStatus = ECargoStatus.Entered;
            else if ((CargoStatus == ECargoStatus.Queue) && (CargoMgnStatus == ECargoMgntStatus.REJECT))
                    CargoStatus = ECargoStatus.Reject;  //عدم پذیرش ظاهری
            
            // بارکردن و خروج خودرو
            else if ((CargoStatus == ECargoStatus.Entered) && (cargoMgnStatus== ECargoMgntStatus.REJECT))
                CargoStatus = ECargoStatus.Exit;
            else if ((CargoStatus == ECargoStatus.Entered) && (cargoMgnStatus == ECargoMgntStatus.ACCEPT))
            {
                   if ((Weigh2 > 0) && (HasValidWheatRcvDoc()))
                      CargoStatus = ECargoStatus.Exit;
                   else if ((Weigh2 > 0) && (!HasValidWheatRcvDoc()))
                        throw new Exception("براي اين خودرو رسيد گندم صادر نشده  لذا نميتواند خارج شود!");
             }
           else if ((CargoStatus == ECargoStatus.Entered) && (cargoMgnStatus == ECargoMgntStatus.TOLERATE))
           {
               
                   if ((Weigh2 > 0) && (HasValidWheatRcvDoc()))
                       CargoStatus = ECargoStatus.Exit;
                   else if ((Weigh2 > 0) && (!HasValidWheatRcvDoc()))
                       throw new Exception(" براي اين خودرو رسيد گندم صادر نشده لذا نميتواند خارج شود!");
          }
          else if((CargoStatus == ECargoStatus.Entered) && (cargoMgnStatus == ECargoMgntStatus.NONE))
              throw new Exception("خودرو مربوطه منتظر جواب آزمايش است!");
         else if((CargoStatus == ECargoStatus.Entered) && (cargoMgnStatus == ECargoMgntStatus.PENDING))
              throw new Exception("خودرو مربوطه منتظر جواب ارفاق مديريت است!");
        }
        /// <summary>
        /// The date and the number both come from the database server clock, which is read twice.
        /// The number is the current day's maximum plus one, for example 42 when today's highest
        /// DocNo is 41.
        /// </summary>
        public static CInComingCargo New()
        {
            CInComingCargo res = new CInComingCargo();
            res.DocDate = HBFactory.Instance().GetSQLDateTime();
            res.docNo = GenerateLastDocNo(HBFactory.Instance().GetSQLDateTime());
            res.CargoStatus = ECargoStatus.Queue;
            res.CargoMgnStatus = ECargoMgntStatus.NONE;
            res.CreatorUser = AccessMgr.Instance().CurrentUser;
            return res;
        }
        /// <summary>
        /// Refuses to void a truck that already has a valid analysis or weighing. Otherwise it
        /// marks the truck idle and saves it in the given session, leaving the commit to the
        /// caller.
        /// </summary>
        public void SetIdleIncomingCargo(DBSession dbs)
        {
            if (HasValidWheatAnalysis(dbs))
                throw new Exception("اين كاميون داري آزمايش معتبر  مي باشد لذا قابل ابطال نيست!");
            if (HasValidWeighing(dbs))
                throw new Exception("اين كاميون داري توزين معتبر مي باشد لذا قابل ابطال نيست!");
            IsIdle = true;
            Save(dbs);
        
        }
        /// <summary>
        /// Owns its session: commits when voiding succeeds, and otherwise rolls back and rethrows
        /// the exception.
        /// </summary>
        public void SetIdleIncomingCargo()
        {
            DBSession dbs = new DBSession();
            try
            {
                SetIdleIncomingCargo(dbs);
                dbs.Commit();
            }
            catch (Exception e)
            {
                dbs.Rollback();
                 throw e;
            }
        }
        
        /// <summary>
        /// Counts only cargos whose DocDate falls between midnight of the given date and the next
        /// midnight, so numbering restarts each day. With no rows, max returns null and the result
        /// is 1.
        /// </summary>
        public static int GenerateLastDocNo(DateTime date)
        {
            DBSession dbs = new DBSession();
            object lastMaxNo = dbs.Session.CreateQuery(
                @"select max(c.DocNo) from  CInComingCargo c where    c.DocDate>= :xdate1  And   c.DocDate< :xdate2").
                SetDateTime("xdate1", new DateTime(date.Year, date.Month, date.Day)).
                SetDateTime("xdate2", new DateTime(date.Year, date.Month, date.Day).AddDays(1)).UniqueResult();
            dbs.Close();

            if (lastMaxNo == null)
                return 1;
            else
                return int.Parse(lastMaxNo.ToString()) + 1;
        }

        /// <summary>
        /// Base checks run first. After them, an UnKnown combined type, a weight of exactly 0 or a
        /// missing wheat document each raise a UIValidateException that names the field.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (MixedWheatType == EMixedWheatType.UnKnown)
                throw new UIValidateException("WheatType", "لطفا  نوع گندم وارد کنيد");
            if (CargoWeight == 0)
                throw new UIValidateException("CargoWeight", "لطفا  وزن بار وارد کنيد");
            if (wheatDoc == null)
                throw new UIValidateException("wheatdoc", "لطفا شماره حواله وارد کنيد");
        }

        /// <summary>
        /// Uses no instance state. Returns the incoming cargo with the highest ID for that truck
        /// number, or null when the truck has none, and closes its own session before returning.
        /// </summary>
        public CInComingCargo GetTruckInfo(string xTruckNumber)
        {
            DBSession dbs = new DBSession();

            var res = dbs.Session.CreateQuery(
            @"from CInComingCargo c where  
                    c.ID in (select max(ID) from CInComingCargo ic where ic.TruckNumber=:xTruckNumber)")
            .SetString("xTruckNumber", xTruckNumber).UniqueResult();
            dbs.Close();

            return (CInComingCargo)res;
        }
    }
}
