/*
 * Holds one NHibernate session and its transaction for one unit of work. The constructor opens
 * both. Commit or Rollback ends the transaction and closes the session, and Close alone rolls back
 * anything still active. An instance cannot be reused once it is closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NHibernate;

namespace Solvorio.Common
{
    /// <summary>
    /// One NHibernate session with its transaction: Commit and Rollback end both; Close without
    /// Commit drops what was not committed.
    /// </summary>
    public class DBSession
    {
        private ISession session;
        private ITransaction transaction;

        public DBSession()
        {
            // The session comes from the HBFactory singleton, so HBFactory.ConnectionString must
            // already be set when the first DBSession is made.
            session = HBFactory.Instance().OpenSession();
            // ReadCommitted starts a deferred SQLite transaction, so side sessions can still read
            // while this one is open.
            transaction = session.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
        }

        public ISession Session
        {
            get { return session; }
        }

        public void Commit()
        {
            // The IsActive guard keeps a transaction that has already ended from being committed a
            // second time.
            if (transaction != null && transaction.IsActive) transaction.Commit();
            Close();
        }

        public void Rollback()
        {
            if (transaction != null && transaction.IsActive) transaction.Rollback();
            Close();
        }

        public void Close()
        {
            // A second Close, such as one after Commit, does nothing.
            if (session == null || !session.IsOpen) return;
            if (transaction != null && transaction.IsActive) transaction.Rollback();
            session.Close();
        }

        public void Save(object xObj)
        {
            // SaveOrUpdate inserts an unsaved object and updates one that is already stored.
            session.SaveOrUpdate(xObj);
        }

        public object Get(Type xType, int xID)
        {
            if (xID == 0) return null;
            if (xType.IsInterface)
            {
                // ISession.Get needs a mapped class, so an interface is looked up with a
                // polymorphic HQL query instead.
                IList list = session.CreateQuery("from " + xType.FullName + " x where x.ID = :xID").SetInt32("xID", xID).List();
                return list.Count == 0 ? null : list[0];
            }
            return session.Get(xType, xID);
        }

        public IList GetList(string xHql)
        {
            return session.CreateQuery(xHql).List();
        }

        public IList<T> GetList<T>(string xHql)
        {
            return session.CreateQuery(xHql).List<T>();
        }

        public object GetFirstResult(string xHql)
        {
            // Without an order by, the "first" row is whichever one the database returns first.
            IList list = session.CreateQuery(xHql).SetMaxResults(1).List();
            return list.Count == 0 ? null : list[0];
        }
    }
}
