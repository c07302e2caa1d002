/*
 * Extends CCargo for miscellaneous trucks with queued creation, voiding and a lookup of a truck's
 * latest record. It keeps CCargo's status handling and sets no creator user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Solvorio.Common;

namespace Solvorio.Flour
{
    public class CMiscCargo : CCargo
    {
        public static CMiscCargo New()
        {
            CMiscCargo res = new CMiscCargo();
            res.DocDate = HBFactory.Instance().GetSQLDateTime();
            res.CargoStatus = ECargoStatus.Queue;
            return res;
        }
        /// <summary>
        /// Voiding is refused once a valid weighing exists; unlike incoming cargo, there is no
        /// analysis check. The save uses the caller's session.
        /// </summary>
        public void SetIdleOutGoingCargo(DBSession dbs)
        {

            if (HasValidWeighing(dbs))
                throw new Exception("اين كاميون داري توزين معتبر مي باشد لذا قابل ابطال نيست!");
            IsIdle = true;
            Save(dbs);

        }
        /// <summary>
        /// Returns the misc cargo with the highest ID for that truck number, or null if there is
        /// none; the instance itself is not read.
        /// </summary>
        public CMiscCargo GetTruckInfo(string xTruckNumber)
        {
            DBSession dbs = new DBSession();

            var res = dbs.Session.CreateQuery(
            @"from CMiscCargo c where  
                    c.ID in (select max(ID) from CMiscCargo ic where ic.TruckNumber=:xTruckNumber)")
            .SetString("xTruckNumber", xTruckNumber).UniqueResult();
            dbs.Close();

            return (CMiscCargo)res;
        }
        /// <summary>
        /// Commits when voiding succeeds; on failure, rolls back and rethrows.
        /// </summary>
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
