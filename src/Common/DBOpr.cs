using System;
using System.Data;
using NHibernate;

namespace Solvorio.Common
{
    /// <summary>
    /// Runs one plain SQL statement on its own connection; a failing statement is logged, not
    /// thrown, so a schema update goes on.
    /// </summary>
    public static class DBOpr
    {
        public static void DoNonQuerySQL(ISessionFactory xDatabase, string xSql)
        {
            try
            {
                using (ISession s = xDatabase.OpenSession())
                {
                    IDbCommand cmd = s.Connection.CreateCommand();
                    cmd.CommandText = xSql;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Write("DBOpr: " + ex.Message);
            }
        }
    }
}
