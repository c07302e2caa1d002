/*
 * Extends CCargo for outgoing trucks. New queues a record with the server date and the current
 * user, and NextStatus moves it from Queue to Entered, then to Exit once the second weighing
 * exists and HasValidPortDoc holds. Voiding is blocked by a valid weighing and runs in the
 * caller's session, or in one that the parameterless overload commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Solvorio.Common;
using Solvorio.AccessControl;

namespace Solvorio.Flour
{
    public class COutGoingCargo : CCargo
    {
        public static COutGoingCargo New()
        {
            COutGoingCargo res = new COutGoingCargo();
            res.DocDate = HBFactory.Instance().GetSQLDateTime();
            res.CargoStatus = ECargoStatus.Queue;
            res.CreatorUser = AccessMgr.Instance().CurrentUser;
            return res;
        }
        public void SetIdleOutGoingCargo(DBSession dbs)
        {

            if (HasValidWeighing(dbs))
                throw new Exception("اين كاميون داري توزين معتبر مي باشد لذا قابل ابطال نيست!");
            IsIdle = true;
            Save(dbs);

        }
        /// <summary>
        /// No management status is consulted here: Queue always moves to Entered. Entered exits
        /// only when Weigh2 is above 0 and a valid port document exists, throws when Weigh2 is
        /// positive without one, and stays unchanged while Weigh2 is 0 or less. A Reject status is
        /// kept as it is.
        /// </summary>
        public override void NextStatus()
        {
            if (IsIdle)
                throw new Exception("خودرو مربوطه باطل شده است!");
            if (CargoStatus == ECargoStatus.Exit)
                throw new Exception("خودرو مربوطه خارج شده است!");

            if (CargoStatus == ECargoStatus.Queue)
                    CargoStatus = ECargoStatus.Entered;
            else if (CargoStatus == ECargoStatus.Entered)
            {
                if ((Weigh2 > 0) && (HasValidPortDoc()))
                    CargoStatus = ECargoStatus.Exit;
                else if ((Weigh2 > 0) && (!HasValidPortDoc()))
                    throw new Exception("براي اين خودرو پروانه خروج صادر نشده  لذا نميتواند خارج شود!");
            }
            
        }
        /// <summary>
        /// Returns the outgoing cargo with the highest ID for that truck number, or null; the
        /// instance itself is not read.
        /// </summary>
        public COutGoingCargo GetTruckInfo(string xTruckNumber)
        {
            DBSession dbs = new DBSession();

            var res = dbs.Session.CreateQuery(
            @"from COutGoingCargo c where  
                    c.ID in (select max(ID) from COutGoingCargo ic where ic.TruckNumber=:xTruckNumber)")
            .SetString("xTruckNumber", xTruckNumber).UniqueResult();
            dbs.Close();

            return (COutGoingCargo)res;
        }
        public void SetIdleOutGoingCargo()
        {
            DBSession dbs = new DBSession();
            try
            {
                SetIdleOutGoingCargo(dbs);
                dbs.Commit();
            }
            catch (Exception e)
            {
                dbs.Rollback();
                throw e;
            }
        }
    }
}
