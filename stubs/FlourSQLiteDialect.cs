// SQL Server stand-in: the SQLite dialect, with SQL Server's isnull(a, b) given as coalesce so
// that the module's queries run on SQLite, and double columns declared DOUBLE, which
// Mono.Data.Sqlite reads back as System.Double (REAL it reads back as System.Single).
using System.Data;
using NHibernate.Dialect;
using NHibernate.Dialect.Function;

namespace Solvorio.Stubs
{
    public class FlourSQLiteDialect : SQLiteDialect
    {
        public FlourSQLiteDialect()
        {
            RegisterFunction("isnull", new StandardSQLFunction("coalesce"));
        }

        protected override void RegisterColumnTypes()
        {
            base.RegisterColumnTypes();
            RegisterColumnType(DbType.Double, "DOUBLE");
        }
    }
}
