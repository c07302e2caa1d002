using System;
using System.Collections.Generic;
using System.Linq;
using Solvorio.Common;

namespace Solvorio.Kernel
{
    /// <summary>
    /// The shared header row of a financial document: number, date, status, comments and ledger rows.
    /// </summary>
    public class CGenericDoc : CPersistable
    {
        private ICollection<CGenLdItem> genLdItems = new HashSet<CGenLdItem>();

        public CGenericDoc()
        {
            DocStatus = EDocStatus.Draft;
        }

        public int DocNo { get; set; }
        public string DocDate { get; set; }
        public EDocStatus DocStatus { get; set; }
        public string Comments { get; set; }

        public ICollection<CGenLdItem> GenLdItems
        {
            get { return genLdItems; }
            protected set { genLdItems = value; }
        }

        /// <summary>
        /// Merges the rows that share account, sub-ledger, place and side (debit or credit) into
        /// the first of them, summing the amounts; the kept rows are renumbered from 1.
        /// </summary>
        public void BrfGenLdItems()
        {
            List<CGenLdItem> rows = genLdItems.OrderBy(r => r.RowNo).ToList();
            List<CGenLdItem> kept = new List<CGenLdItem>();
            foreach (CGenLdItem row in rows)
            {
                CGenLdItem same = kept.FirstOrDefault(k => k.IsDebit == row.IsDebit
                    && SameObject(k.Account, row.Account) && SameObject(k.SubSb, row.SubSb) && SameObject(k.Place, row.Place));
                if (same == null)
                {
                    kept.Add(row);
                    continue;
                }
                same.Debit += row.Debit;
                same.Credit += row.Credit;
                genLdItems.Remove(row);
            }
            int rowNo = 0;
            foreach (CGenLdItem row in kept) row.RowNo = ++rowNo;
        }

        static bool SameObject(CPersistable xFirst, CPersistable xSecond)
        {
            if (ReferenceEquals(xFirst, xSecond)) return true;
            if (xFirst == null || xSecond == null) return false;
            return !xFirst.IsNew && xFirst.ID == xSecond.ID && xFirst.GetType() == xSecond.GetType();
        }
    }
}
