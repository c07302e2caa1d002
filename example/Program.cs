/*
 * Runs the weighbridge example from start to end. It points the database at a file and brings the
 * schemas up to date, then saves a user and makes it the current user. It then saves a truck's
 * first weighing, reloads it in a new session to add the second weight, and reloads it again to
 * print what was stored.
 */
using System;
using System.IO;
using Solvorio.AccessControl;
using Solvorio.Common;
using Solvorio.Flour;
using Solvorio.Sale;

namespace Solvorio.Flour.Example
{
    /// <summary>
    /// The start: points the database at a local file, updates the schema, signs in a user, then
    /// weighs a truck in and out at the weighbridge and reads the weighing back.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The optional first argument names the database file; without it, example.db in the
        /// working directory is used.
        /// </summary>
        public static void Main(string[] xArgs)
        {
            // GetFullPath makes the path absolute, so the path printed at the end is the file that
            // was actually opened.
            string file = Path.GetFullPath(xArgs.Length > 0 ? xArgs[0] : "example.db");
            // This must run before the first HBFactory.Instance(), because the factory reads
            // ConnectionString only in its constructor.
            HBFactory.ConnectionString = "Data Source=" + file;
            HBFactory.Instance().UpdateSchema();
            CSaleMgr.Instance().UpdateSchema();
            // PreUpdateSchema is called before UpdateSchema of the same manager, after the
            // framework and sale schemas.
            CFlourMgr.Instance().PreUpdateSchema();
            CFlourMgr.Instance().UpdateSchema();

            CAppUser user = new CAppUser { Name = "اپراتور باسكول" };
            user.Save();
            // The user is saved first so it has a database ID; IsPermitted looks the user's roles
            // up by CurrentUser.ID.
            AccessMgr.Instance().CurrentUser = user;

            CWeighing weighing = CWeighing.New();
            weighing.IsMain = false;
            weighing.TruckNumber = "12ع345-67";
            weighing.DriverName = "راننده";
            weighing.Weigh1 = 12000;
            weighing.Price1 = 50000;
            // The time comes from the database's clock, not from DateTime.Now.
            weighing.DateTime1 = HBFactory.Instance().GetSQLDateTime();
            weighing.Save();
            Console.WriteLine("Weighed in: No " + weighing.DocNo + ", " + weighing.Weigh1 + " kg on " + weighing.Date1);

            // Each Save commits and closes its own session, so the second weight is added to a
            // freshly loaded copy.
            CWeighing second = CPersistable.Get<CWeighing>(weighing.ID);
            second.Weigh2 = 38000;
            second.Price2 = 50000;
            second.DateTime2 = HBFactory.Instance().GetSQLDateTime();
            second.Save();

            // A third load from a new session makes the printed values those that were stored.
            CWeighing back = CPersistable.Get<CWeighing>(weighing.ID);
            Console.WriteLine("Read back: No " + back.DocNo + ", truck " + back.TruckNumber + ", in " + back.Weigh1 + " kg, out "
                + back.Weigh2 + " kg, load " + back.WeighOfLoad + " kg, IsPort " + back.IsPort + ", database " + file);
        }
    }
}
