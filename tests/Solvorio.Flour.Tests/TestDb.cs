using System;
using System.IO;
using Solvorio.AccessControl;
using Solvorio.Common;
using Solvorio.Flour;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solvorio.Flour.Tests
{
    /// <summary>
    /// One fresh SQLite file per test run, with the schema updated as two starts of the program do
    /// and a signed-in user.
    /// </summary>
    public static class TestDb
    {
        static bool ready;

        public static void Init()
        {
            if (ready) return;
            string file = Path.Combine(Path.GetTempPath(), "flour-tests-" + Guid.NewGuid().ToString("N") + ".db");
            HBFactory.ConnectionString = "Data Source=" + file;
            HBFactory.Instance().UpdateSchema();
            for (int start = 0; start < 2; start++)
            {
                CFlourMgr.Instance().PreUpdateSchema();
                CFlourMgr.Instance().UpdateSchema();
            }
            CAppUser user = new CAppUser { Name = "آزمون" };
            user.Save();
            AccessMgr.Instance().CurrentUser = user;
            ready = true;
        }
    }
}
