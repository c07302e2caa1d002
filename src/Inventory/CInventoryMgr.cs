using System;
using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.Inventory
{
    /// <summary>
    /// Inventory services: the stock being worked on and the stocks that hold a good.
    /// </summary>
    public class CInventoryMgr
    {
        static CInventoryMgr _instance;

        protected CInventoryMgr()
        {
        }

        public static CInventoryMgr Instance()
        {
            if (_instance == null) _instance = new CInventoryMgr();
            return _instance;
        }

        public CStock CurrentStock { get; set; }

        /// <summary>
        /// The stocks whose goods include xGood (empty for null or an unsaved good).
        /// </summary>
        public IList<CStock> GetStocks(object xGood)
        {
            CPersistable good = xGood as CPersistable;
            if (good == null || good.IsNew) return new List<CStock>();
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery("select distinct s from CStock s join s.Goods g where g.ID = :xGoodID order by s.ID")
                    .SetInt32("xGoodID", good.ID).List<CStock>();
            }
            finally
            {
                dbs.Close();
            }
        }
    }
}
