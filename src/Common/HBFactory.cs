using System;
using System.IO;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;

namespace Solvorio.Common
{
    /// <summary>
    /// The single NHibernate configuration and session factory: hibernate.cfg.xml beside the
    /// assembly plus every mapping embedded in it.
    /// </summary>
    public class HBFactory
    {
        static HBFactory _instance;
        private Configuration configuration;
        private ISessionFactory sessionFactory;

        /// <summary>
        /// When set before the first Instance(), replaces the connection string of hibernate.cfg.xml.
        /// </summary>
        public static string ConnectionString { get; set; }

        protected HBFactory()
        {
            configuration = new Configuration();
            string cfgFile = Path.Combine(Path.GetDirectoryName(typeof(HBFactory).Assembly.Location), "hibernate.cfg.xml");
            configuration.Configure(cfgFile);
            if (!ConnectionString.Empty())
                configuration.SetProperty(NHibernate.Cfg.Environment.ConnectionString, ConnectionString);
            // Mono.Data.Sqlite sets the journal mode on every open (Delete unless the connection
            // string names one), so WAL is asked for in the connection string itself.
            string cs = configuration.GetProperty(NHibernate.Cfg.Environment.ConnectionString);
            if (cs.IndexOf("Journal Mode", StringComparison.OrdinalIgnoreCase) < 0)
                configuration.SetProperty(NHibernate.Cfg.Environment.ConnectionString, cs.TrimEnd(';') + ";Journal Mode=WAL");
            configuration.AddAssembly(typeof(HBFactory).Assembly);
            sessionFactory = configuration.BuildSessionFactory();
        }

        public static HBFactory Instance()
        {
            if (_instance == null) _instance = new HBFactory();
            return _instance;
        }

        public ISession OpenSession()
        {
            return sessionFactory.OpenSession();
        }

        /// <summary>
        /// What DBOpr needs to run plain SQL against the same database.
        /// </summary>
        public ISessionFactory Database
        {
            get { return sessionFactory; }
        }

        /// <summary>
        /// Creates the missing tables and columns of every mapped class.
        /// </summary>
        public void UpdateSchema()
        {
            new SchemaUpdate(configuration).Execute(false, true);
            // A weighing without a cargo keeps CargoID 0, not NULL: the installed rule filters with
            // "not ID in (select w.Cargo.ID from CWeighing w ...)", which a single NULL empties.
            foreach (string when in new[] { "INSERT", "UPDATE OF CargoID" })
                DBOpr.DoNonQuerySQL(Database, "CREATE TRIGGER IF NOT EXISTS WeighingNoCargo" + when.Split(' ')[0] + " AFTER " + when
                    + " ON Weighing WHEN new.CargoID IS NULL BEGIN UPDATE Weighing SET CargoID = 0 WHERE ID = new.ID; END");
        }

        public DateTime GetSQLDateTime()
        {
            using (ISession s = sessionFactory.OpenSession())
            {
                string now = (string)s.CreateSQLQuery("select datetime('now','localtime')").UniqueResult();
                return DateTime.Parse(now, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
