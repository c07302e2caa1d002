/*
 * Base class of stored objects: a database ID, IsNew derived from it, and save, delete and look-up
 * helpers. Helpers without a DBSession argument open their own session; writes commit or roll
 * back, and reads close the session. The overloads that take a DBSession let a caller put several
 * steps in one transaction. A static cache of query results is shared by every type and emptied by
 * any save or delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NHibernate;

namespace Solvorio.Common
{
    /// <summary>
    /// Base of every stored business object: an ID given by the database, an idle (void) flag, and
    /// the save, delete and look-up forms the documents share.
    /// </summary>
    public class CPersistable : IBizObject, IPersistable
    {
        /// <summary>
        /// Keyed by type name and condition text; it is shared by all threads and all types.
        /// </summary>
        private static readonly Dictionary<string, IList> cachedLists = new Dictionary<string, IList>();

        /// <summary>
        /// The ID stays 0 until the object is stored. IsNew and both Get(…, int) forms treat 0 as
        /// "no object".
        /// </summary>
        public int ID { get; protected set; }

        public bool IsNew
        {
            get { return ID == 0; }
        }

        public bool IsIdle { get; set; }

        public virtual string LogDescription
        {
            get { return ToString(); }
        }

        public virtual void Save()
        {
            DBSession dbs = new DBSession();
            try
            {
                Save(dbs);
                dbs.Commit();
            }
            catch
            {
                dbs.Rollback();
                // The bare throw rethrows the original exception with its stack, after the
                // rollback has closed the session.
                throw;
            }
        }

        public virtual void Save(DBSession xDbs)
        {
            xDbs.Save(this);
            // The whole cache is cleared, for every type, before the caller commits. If the
            // transaction later rolls back, the only effect is that lists are read again.
            lock (cachedLists) cachedLists.Clear();
        }

        public virtual int Delete()
        {
            DBSession dbs = new DBSession();
            try
            {
                int result = Delete(dbs);
                dbs.Commit();
                return result;
            }
            catch
            {
                dbs.Rollback();
                throw;
            }
        }

        public virtual int Delete(DBSession xDbs)
        {
            xDbs.Session.Delete(this);
            lock (cachedLists) cachedLists.Clear();
            // Always returns 1; this is not a count reported by the database.
            return 1;
        }

        public static T Get<T>(int xID)
        {
            return (T)Get(typeof(T), xID);
        }

        public static T Get<T>(DBSession xDbs, int xID)
        {
            // The object stays attached to the caller's session until that session is closed.
            return (T)xDbs.Get(typeof(T), xID);
        }

        public static T Get<T>(string xCondition)
        {
            return (T)Get(typeof(T), xCondition);
        }

        public static object Get(Type xType, int xID)
        {
            // An ID of 0 returns null without opening a session.
            if (xID == 0) return null;
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Get(xType, xID);
            }
            finally
            {
                // The result is returned after its session has closed, so later changes need a new
                // session to be saved.
                dbs.Close();
            }
        }

        public static object Get(Type xType, string xCondition)
        {
            DBSession dbs = new DBSession();
            try
            {
                // Only the first match is returned, or null when nothing matches.
                return dbs.GetFirstResult(MakeQuery(xType, xCondition));
            }
            finally
            {
                dbs.Close();
            }
        }

        public static IList<T> GetList<T>(string xCondition)
        {
            DBSession dbs = new DBSession();
            try
            {
                return GetList<T>(dbs, xCondition);
            }
            finally
            {
                dbs.Close();
            }
        }

        public static IList<T> GetList<T>(DBSession xDbs, string xCondition)
        {
            return xDbs.Session.CreateQuery(MakeQuery(typeof(T), xCondition)).List<T>();
        }

        /// <summary>
        /// Base lists read once and kept until any object is saved or deleted.
        /// </summary>
        public static IList<T> GetCachedList<T>(string xCondition)
        {
            // The condition text is used as written, so "x.A=1" and "x.A = 1" are cached as
            // separate entries.
            string key = typeof(T).FullName + "|" + xCondition;
            // The database query runs inside the lock, so other threads wait for it to finish.
            lock (cachedLists)
            {
                IList list;
                if (!cachedLists.TryGetValue(key, out list))
                {
                    list = (IList)GetList<T>(xCondition);
                    cachedLists[key] = list;
                }
                // Every caller gets the same list instance; changing it changes the cached copy
                // too.
                return (IList<T>)list;
            }
        }

        /// <summary>
        /// Builds "from Type x where condition", where {0} in the condition stands for the alias x;
        /// a condition that starts with "order by" is appended without where.
        /// </summary>
        static string MakeQuery(Type xType, string xCondition)
        {
            string hql = "from " + xType.FullName + " x";
            if (xCondition.Empty()) return hql;
            // For example, "{0}.IsIdle = 0" becomes "x.IsIdle = 0". A literal brace in a condition
            // must be doubled, or string.Format throws FormatException.
            string condition = string.Format(xCondition, "x").Trim();
            if (condition.StartsWith("order by", StringComparison.OrdinalIgnoreCase))
                return hql + " " + condition;
            return hql + " where " + condition;
        }
    }
}
