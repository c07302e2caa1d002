// SQL Server stand-in: the original ran on SQL Server, which cannot run here. This NHibernate
// driver reaches a SQLite file through Mono's own ADO.NET provider, Mono.Data.Sqlite.
using NHibernate.Driver;

namespace Solvorio.Stubs
{
    public class MonoSqliteDriver : ReflectionBasedDriver
    {
        public MonoSqliteDriver()
            : base("Mono.Data.Sqlite", "Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756",
                   "Mono.Data.Sqlite.SqliteConnection", "Mono.Data.Sqlite.SqliteCommand")
        {
        }

        public override bool UseNamedPrefixInSql { get { return true; } }
        public override bool UseNamedPrefixInParameter { get { return true; } }
        public override string NamedPrefix { get { return "@"; } }
        public override bool SupportsMultipleOpenReaders { get { return false; } }
        public override bool SupportsMultipleQueries { get { return true; } }
    }
}
