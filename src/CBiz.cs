/*
 * Supplies the truck lists, the open-or-new weighing and the wheat-receipt prefill used around
 * weighing, in two interchangeable rule sets. CStandardBizRule works straight from CWeighing rows:
 * trucks with no second weight yet today, and finished weighings from the last three days that no
 * valid CWheatRcvDoc references. CProfessionalBizRule instead starts from today's eligible cargos,
 * so a truck can be weighed only against a cargo. It fills a receipt from that cargo's analysis,
 * unload depot and wheat document. Each query method opens its own DBSession and closes it in
 * finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Solvorio.Common;
using Solvorio.Sale;
using Solvorio.WheatSupplier;

namespace Solvorio.Flour
{
    public class CStandardBizRule : IBusinessRule
    {
        /// <summary>
        /// Suggests trucks whose number contains the trimmed text, newest first by latest
        /// DateTime1, at most 25. Each entry shows truck and driver separated by a tab and carries
        /// the bare truck number as its value. A null input becomes empty, which matches every
        /// truck. Any failure returns null instead of a list.
        /// </summary>
        public virtual Solvorio.Common.TextValueList SearchTruckNumberForWeighing(string xTruckNumber)
        {
            DBSession dbs = new DBSession();
            try
            {
                if (xTruckNumber == null)
                    xTruckNumber = "";
                TextValueList resultWords = new TextValueList();
                // Grouping by truck and driver gives one row per pair, so a truck recorded with
                // two driver names appears twice.
                IList lst = dbs.Session.CreateQuery(@"select w.TruckNumber, ''+isnull(w.DriverName,'') as DriverName from CWeighing w 
                          where w.TruckNumber like '%'+:xTruckNumber+'%'
                          group by w.TruckNumber, w.DriverName order by max(w.DateTime1) desc")
                    .SetString("xTruckNumber", xTruckNumber.Trim())
                    .SetMaxResults(25).List();
                foreach (object[] row in lst)
                    resultWords.Add(new TextValue(row[0] + " \t " + row[1]
                        , row[0].ToString()));

                return resultWords;
            }
            catch
            {
                return null;
            }
            finally
            {        
                dbs.Close();
            }
            
        }

        /// <summary>
        /// Lists trucks with an open weighing: valid, of the requested main or non-main kind, first
        /// weighed on or after today's date as given by BehDateTime, and with Weigh2 still null or
        /// 0. A null driver leaves just the truck number as the text. Errors return null.
        /// </summary>
        public virtual Solvorio.Common.TextValueList GetTruckNumbersForWeighing(bool xIsMain)
        {
            DBSession dbs = new DBSession();
            try
            {
                TextValueList resultWords = new TextValueList();
                IList lst = dbs.Session.CreateQuery(@"select w.TruckNumber, w.DriverName from CWeighing  w
                     where isnull(w.Weigh2,0) = 0 and  w.Validation=:xValid and w.IsMain=:xIsMain and w.DateTime1 >= :xDate
                     group by w.TruckNumber, w.DriverName order by max(w.DateTime1) desc")
                    .SetInt32("xValid", (int)EValidation.Valid).SetInt32("xIsMain", (xIsMain ? 1 : 0))
                    .SetDateTime("xDate", BehDateTime.S2MDateTime(BehDateTime.ShamsiToday()))
                    .List();
                foreach (object[] row in lst)
                    resultWords.Add(new TextValue(row[0] + (row[1] == null ? "" : (" \t " + row[1]))
                        , row[0].ToString()));

                return resultWords;

            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {              
                dbs.Close();
            }
        }

        /// <summary>
        /// Truck numbers that are null or shorter than 6 characters give null at once. Query
        /// failures are not caught here; they propagate after the session is closed.
        /// </summary>
        public virtual CWeighing FindOrNewWeighing(string xTruckNumber, CTruckType xTruckType, bool xIsMain)
        {
            if (xTruckNumber == null || xTruckNumber.Length < 6)
                return null;


            DBSession dbs = new DBSession();
            try
            {
                CWeighing w = null;
                DateTime _Now = HBFactory.Instance().GetSQLDateTime();
                w = dbs.Session.CreateQuery(@"from CWeighing 
                     where isnull(Weigh2,0) = 0 and  Validation=:xValid and IsMain=:xIsMain and DateTime1 >= :xDate
                     and TruckNumber = :xTruckNumber 
                     order by DateTime1")
                    .SetInt32("xValid", (int)EValidation.Valid).SetInt32("xIsMain", (xIsMain ? 1 : 0))
                    .SetDateTime("xDate", BehDateTime.S2MDateTime(BehDateTime.ShamsiToday()))
                    .SetString("xTruckNumber", xTruckNumber)
                    .SetMaxResults(1).UniqueResult<CWeighing>();
                // The earliest open weighing from today is reused for the second weigh-in: it gets
                // the editor stamp, and DateTime2 takes the time from GetSQLDateTime.
                if (w != null)
                {
                    w.SetCreatorOrEditor();
                    w.DateTime2 = _Now;
                    return w;
                }

                w = Solvorio.Flour.CWeighing.New(dbs);
                w.TruckNumber = xTruckNumber;
                w.TruckType = xTruckType;
                w.DateTime1 = _Now;
                w.IsMain = xIsMain;
                w.SetCreatorOrEditor();
                // The newest valid weighing of this truck, from any date, fills a missing truck
                // type or driver name. Example: xTruckType null and a last trip of type X gives X,
                // while a type passed in is kept.
                CWeighing old = dbs.Session.CreateQuery(@"from CWeighing  where Validation=:xValid 
                           and TruckNumber = :xTruckNumber 
                          order by DateTime1 desc")
                    .SetInt32("xValid", (int)EValidation.Valid).SetString("xTruckNumber", xTruckNumber)
                    .SetMaxResults(1).UniqueResult<CWeighing>();
                w.TruckType = (old != null && w.TruckType == null) ? old.TruckType : w.TruckType;
                w.DriverName = (old != null && BehOther.Empty(w.DriverName)) ? old.DriverName : w.DriverName;

                return w;
            }
            finally
            {             
                dbs.Close();
            }
        }

        /// <summary>
        /// Main, non-port weighings that have a second weight, were first weighed no earlier than
        /// three days before today, and are not yet linked from a valid CWheatRcvDoc. The most
        /// recently completed (DateTime2) come first.
        /// </summary>
        public IList<CWeighing> GetWeighingForNewWheatRcv()
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery(@"from CWeighing 
                      where Weigh2 > 0 and  Validation=:xValid and IsMain=1 and IsPort=0 and DateTime1 >= :xDate and
                      not ID in (select d.Weigh.ID from CWheatRcvDoc d where d.Validation=:xValid  and d.Weigh is not null)
                      order by DateTime2 desc")
                    .SetInt32("xValid", (int)EValidation.Valid).SetDateTime("xDate", BehDateTime.S2MDateTime(BehDateTime.ShamsiToday()).AddDays(-3))
                    .List<CWeighing>();
            }
            finally
            {                
                dbs.Close();
            }
        }
        /// <summary>
        /// PopulateWheatRcv is virtual, so the professional checks apply when that rule set is in
        /// use.
        /// </summary>
        public virtual CWheatRcvDoc NewWheatRcv(CWeighing xWeighing)
        {
            if (xWeighing == null || xWeighing.IsPort)
                return null;

            CWheatRcvDoc wrcv = CWheatRcvDoc.New();
            PopulateWheatRcv(wrcv, xWeighing);
            return wrcv;
        }
        public virtual void PopulateWheatRcv(CWheatRcvDoc xWheatRcv, CWeighing xWeighing)
        {
            xWheatRcv.WeighID = xWeighing.ID;
            xWheatRcv.DocDate = xWeighing.Date2;
            xWheatRcv.WheatSupplier = CPersistable.Get<CWheatSupplier>("{0}.Person.ID=" + xWeighing.PersonID);
        }

    }
    /// <summary>
    /// Every truck list and weighing lookup here comes from GetCargosForWeighing. Receipts need an
    /// incoming cargo that has an accepted analysis and an unload depot.
    /// </summary>
    public class CProfessionalBizRule : CStandardBizRule
    {
        /// <summary>
        /// Eligible cargos are not idle, have status Entered and are dated today or later. Three
        /// kinds are left out: cargos with a valid completed weighing (Weigh2 &gt; 0) from today,
        /// today's incoming cargos whose CargoMgnStatus is REJECT, and today's incoming cargos on
        /// an open weighing whose status has the WheatPND bit set. The result is ordered by
        /// DocDate, oldest first.
        /// </summary>
        private IList<CCargo> GetCargosForWeighing()
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery(@"from CCargo where IsIdle=0 and CargoStatus=:xEntered and DocDate >= :xDate 
                    and not ID in (select w.Cargo.ID from CWeighing w where w.DateTime1 >= :xDate and w.Validation = :xValid and w.Weigh2 > 0)
                    and not ID in (select ID from CInComingCargo ci where ci.DocDate >= :xDate and ci.CargoMgnStatus=:xREJECT) 
                    and not ID in (select ci.ID from CInComingCargo ci, CWeighing w where w.Cargo=ci 
                    and ci.DocDate >= :xDate and w.DateTime1 >= :xDate and w.Weigh2=0 
                    and ci.CargoMgnStatus & :xNPND <> 0 ) 
                    order by DocDate ")
                    .SetInt32("xEntered", (int)ECargoStatus.Entered)
                    .SetInt32("xREJECT", (int)ECargoMgntStatus.REJECT)
                    .SetInt32("xNPND", (int)ECargoMgntStatus.WheatPND)
                    .SetDateTime("xDate", BehDateTime.S2MDateTime(BehDateTime.ShamsiToday()))
                    .SetInt32("xValid", (int)EValidation.Valid).List<CCargo>()
                    ;
            }
            finally
            {             
                dbs.Close();
            }
        }

        /// <summary>
        /// Filters the eligible cargos in memory by substring. Unlike the base rule, there is no
        /// cap of 25 results.
        /// </summary>
        public override Solvorio.Common.TextValueList SearchTruckNumberForWeighing(string xTruckNumber)
        {
            IList<CCargo> lst = GetCargosForWeighing();
            TextValueList resultWords = new TextValueList();
            foreach (CCargo cg in lst)
                if (cg.TruckNumber.Contains(xTruckNumber.Trim()))
                    resultWords.Add(new TextValue(cg.TruckNumber + " \t " + cg.DriverName
                         , cg.TruckNumber));
            return resultWords;
        }

        /// <summary>
        /// Main lists take cargos that are not CMiscCargo, and non-main lists only CMiscCargo.
        /// Example: a CMiscCargo with xIsMain true compares true with false, so it is skipped.
        /// </summary>
        public override Solvorio.Common.TextValueList GetTruckNumbersForWeighing(bool xIsMain)
        {
            IList<CCargo> lst = GetCargosForWeighing();
            TextValueList resultWords = new TextValueList();
            foreach (CCargo cg in lst)
                if (xIsMain == (!(cg is CMiscCargo)))
                    resultWords.Add(new TextValue(cg.TruckNumber + " \t " + cg.DriverName
                         , cg.TruckNumber));
            return resultWords;
        }

        /// <summary>
        /// Uses the first eligible cargo, in DocDate order, whose truck number matches exactly. A
        /// valid weighing already tied to it is returned with DateTime2 set to now and without the
        /// base rule's editor stamp. Otherwise a new weighing copies the cargo's data. Null means
        /// no cargo matched.
        /// </summary>
        public override CWeighing FindOrNewWeighing(string xTruckNumber, CTruckType xTruckType, bool xIsMain)
        {

            IList<CCargo> lst = GetCargosForWeighing();

            DateTime _Now = HBFactory.Instance().GetSQLDateTime();
            foreach (CCargo cg in lst)
            {
                if (cg.TruckNumber.Equals(xTruckNumber))
                {
                    CWeighing w = CPersistable.Get<CWeighing>("{0}.Cargo.ID=" + cg.ID + " and Validation=" + (int)EValidation.Valid);
                    if (w != null)
                    {
                        w.DateTime2 = _Now;
                        return w;
                    }

                    w = CWeighing.New();
                    w.Cargo = cg;
                    // For incoming cargos, the weighing is marked non-port and its comment is
                    // built from DocNo, BarNameh and CargoWeight. The person is taken from the
                    // wheat document's supplier when both exist.
                    if (cg is CInComingCargo)
                    {
                        CInComingCargo inComingCargo = cg as CInComingCargo;
                        w.IsPort = false;
                        w.Comments = string.Format("نوبت {0}      بارنامه   {1}     وزن بارنامه   {2}", inComingCargo.DocNo,
                            inComingCargo.BarNameh, inComingCargo.CargoWeight);
                        // The good is taken from the first node of the wheat good tree.
                        w.Good = (ISaleGoodNode)CFlourMgr.Instance().GetGoodTreeForSpicificType((int)EGoodType.Wheat)[0];
                        if (inComingCargo.WheatDoc != null && inComingCargo.WheatDoc.WheatSupplier != null)
                            w.Person = inComingCargo.WheatDoc.WheatSupplier.Person;
                    }
                    w.TruckNumber = cg.TruckNumber;
                    w.TruckType = cg.TruckType;
                    w.DriverName = cg.DriverName;
                    w.DateTime1 = _Now;
                    w.IsMain = xIsMain;
                    w.SetCreatorOrEditor();
                    return w;

                }
            }
            return null;

        }

        /// <summary>
        /// The base fill runs first. Then three checks throw, in this order: a status other than
        /// ACCEPT or TOLERATE, no CWheatRcvAnalysis, or no CUnloadCargo with a WheatDepo. A throw
        /// therefore leaves the ID, date and supplier already set on xWheatRcv.
        /// </summary>
        public override void PopulateWheatRcv(CWheatRcvDoc xWheatRcv, CWeighing xWeighing)
        {
            base.PopulateWheatRcv(xWheatRcv, xWeighing);
            CInComingCargo cg = xWeighing.Cargo as CInComingCargo;
            if (cg.CargoMgnStatus != ECargoMgntStatus.ACCEPT && cg.CargoMgnStatus != ECargoMgntStatus.TOLERATE)
                throw new Exception("نتيجه آزمايش گندم مناسب نمي باشد!");
            CWheatRcvAnalysis ana = CPersistable.Get<CWheatRcvAnalysis>("{0}.InComingCargo.ID=" + cg.ID);
            if (ana == null)
                throw new Exception("نتيجه آزمايش در سيستم ثبت نشده است!");
            CUnloadCargo uncg = CPersistable.Get<CUnloadCargo>("{0}.InComingCargo.ID=" + cg.ID);
            if (uncg == null || uncg.WheatDepo == null)
                throw new Exception("محل تخليه در سيستم ثبت نشده است!");
            xWheatRcv.WheatDepo = uncg.WheatDepo;
            xWheatRcv.Source = cg.PortSource;
            // WheatDoc must be assigned before the lines below that read xWheatRcv.WheatDoc for
            // the doc kind and the base price.
            xWheatRcv.WheatDoc = cg.WheatDoc;
            xWheatRcv.KiloTransCost = cg.WheatDoc.TransportCost;
            xWheatRcv.Carrier = cg.WheatDoc.Carrier;
            xWheatRcv.WheatRcvDocKind = xWheatRcv.WheatDoc.WheatDocKind;
            xWheatRcv.DocNo = xWheatRcv.GetNewDocNo();
            // Example: BarNameh not empty, CargoWeight 25000 and WeighOfLoad 24800 gives 25000. An
            // empty BarNameh gives 24800.
            xWheatRcv.DocAmount = (!BehOther.Empty(cg.BarNameh)) ? cg.CargoWeight : xWeighing.WeighOfLoad;
            xWheatRcv.EffectiveDrop = ana.OftMofidAsli;
            xWheatRcv.InEffectiveDrop = ana.OftNaMofid; ;
            // ACCEPT cargos, or any cargo with Fee 0, take the wheat document's base price. A
            // TOLERATE cargo with Fee 900 is priced at 900.
            xWheatRcv.BasePrice = (cg.CargoMgnStatus == ECargoMgntStatus.ACCEPT || cg.Fee == 0) ? xWheatRcv.WheatDoc.BasePrice : cg.Fee;
            xWheatRcv.WheatType1 = ana.WheatType1;
            xWheatRcv.WheatType2 = ana.WheatType2;
            xWheatRcv.WheatType3 = ana.WheatType3;
            xWheatRcv.WheatType4 = ana.WheatType4;
            xWheatRcv.WheatType5 = ana.WheatType5;
            xWheatRcv.WheatType6 = ana.WheatType6;
            xWheatRcv.Comments = string.Format("نوبت {0}      بارنامه   {1}     وزن بارنامه   {2}", cg.DocNo,
           cg.BarNameh, cg.CargoWeight);
        }

    }
}
