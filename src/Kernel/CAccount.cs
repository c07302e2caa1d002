using System;
using NHibernate;
using Solvorio.Common;

namespace Solvorio.Kernel
{
    /// <summary>
    /// A ledger account; LogDocNo is its number, which tells two accounts apart.
    /// </summary>
    public class CAccount : CPersistable
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int LogDocNo { get; set; }

        /// <summary>
        /// Debit minus credit of this account's ledger rows dated up to xDate (all dates when
        /// empty), limited to one sub-ledger when xSubSb is given.
        /// </summary>
        public double GetRemain(DBSession xDbs, CSubSb xSubSb, object xArg, string xDate)
        {
            string hql = "select sum(i.Debit - i.Credit) from CGenLdItem i where i.Account.ID = :xAccountID";
            if (xSubSb != null) hql += " and i.SubSb.ID = :xSubSbID";
            if (!xDate.Empty()) hql += " and i.ItemDate <= :xDate";
            IQuery query = xDbs.Session.CreateQuery(hql).SetInt32("xAccountID", ID);
            if (xSubSb != null) query.SetInt32("xSubSbID", xSubSb.ID);
            if (!xDate.Empty()) query.SetString("xDate", xDate);
            object remain = query.UniqueResult();
            return remain == null ? 0 : Convert.ToDouble(remain);
        }
    }
}
