using System;
using System.IO;
using System.Reflection;
using Solvorio.AccessControl;
using Solvorio.Common;
using Solvorio.Flour;
using Solvorio.Sale;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solvorio.Flour.Tests
{
    /// <summary>
    /// One fresh SQLite file per test class, with the schema updated as two starts of the program
    /// do and a signed-in user, so one class's rows never reach another's queries.
    /// </summary>
    public static class TestDb
    {
        static Type owner;

        public static void Init(Type xOwner)
        {
            if (owner == xOwner) return;
            // A new database needs new singletons: the session factory and the module manager.
            typeof(HBFactory).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(CFlourMgr).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Log.Messages.Clear();
            string file = Path.Combine(Path.GetTempPath(), "flour-tests-" + Guid.NewGuid().ToString("N") + ".db");
            HBFactory.ConnectionString = "Data Source=" + file;
            HBFactory.Instance().UpdateSchema();
            for (int start = 0; start < 2; start++)
            {
                CSaleMgr.Instance().UpdateSchema();
                CFlourMgr.Instance().PreUpdateSchema();
                CFlourMgr.Instance().UpdateSchema();
            }
            CAppUser user = new CAppUser { Name = "آزمون" };
            user.Save();
            AccessMgr.Instance().CurrentUser = user;
            owner = xOwner;
        }

        public static T Store<T>(T xObj)
        {
            DBSession dbs = new DBSession();
            dbs.Save(xObj);
            dbs.Commit();
            return xObj;
        }

        /// <summary>
        /// How many database sessions a job opens and leaves open.
        /// </summary>
        public static long LeftOpen(Action xJob)
        {
            NHibernate.Stat.IStatistics st = HBFactory.Instance().Database.Statistics;
            st.IsStatisticsEnabled = true;
            long before = st.SessionOpenCount - st.SessionCloseCount;
            xJob();
            return st.SessionOpenCount - st.SessionCloseCount - before;
        }
    }
}
