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
            int goodID = GoodID(xGood);
            if (goodID == 0) return new List<CStock>();
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery("select distinct s from CStock s join s.Goods g where g.ID = :xGoodID order by s.ID")
                    .SetInt32("xGoodID", goodID).List<CStock>();
            }
            finally
            {
                dbs.Close();
            }
        }

        static int GoodID(object xGood)
        {
            if (xGood == null) return 0;
            CPersistable persistable = xGood as CPersistable;
            if (persistable != null) return persistable.ID;
            System.Reflection.PropertyInfo id = xGood.GetType().GetProperty("ID");
            return id == null ? 0 : Convert.ToInt32(id.GetValue(xGood, null));
        }
    }
}
