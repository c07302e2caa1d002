/*
 * Reads and writes named settings, each call in its own session. Find returns the first row with
 * the given name.
 */
using System;
using System.Collections.Generic;

namespace Solvorio.Common
{
    /// <summary>
    /// System settings stored as name/value rows; a setting never set reads as "" (and as 0 by
    /// GetIntParam).
    /// </summary>
    public static class Param
    {
        public static string GetParam(string xName)
        {
            DBSession dbs = new DBSession();
            try
            {
                CParam p = Find(dbs, xName);
                // A missing row and a row with a null value both read as "".
                return p == null || p.Value == null ? "" : p.Value;
            }
            finally
            {
                dbs.Close();
            }
        }

        public static int GetIntParam(string xName)
        {
            string value = GetParam(xName);
            // A stored value that is not an integer makes int.Parse throw FormatException.
            return value.Empty() ? 0 : int.Parse(value);
        }

        public static void SetParam(string xName, string xValue)
        {
            DBSession dbs = new DBSession();
            try
            {
                // When the name is missing a new row is created. When several rows share the name,
                // only the first is changed.
                CParam p = Find(dbs, xName) ?? new CParam { Name = xName };
                p.Value = xValue;
                dbs.Save(p);
                dbs.Commit();
            }
            catch
            {
                dbs.Rollback();
                throw;
            }
        }

        static CParam Find(DBSession xDbs, string xName)
        {
            IList<CParam> list = xDbs.Session.CreateQuery("from CParam p where p.Name = :xName").SetString("xName", xName).List<CParam>();
            return list.Count == 0 ? null : list[0];
        }
    }
}
