// SQL Server stand-in: the SQLite dialect, with SQL Server's isnull(a, b) given as coalesce so
// that the module's queries run on SQLite.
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
    }
}
