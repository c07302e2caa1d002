using System;
using System.Collections.Generic;
using Solvorio.Common;

namespace Solvorio.Kernel
{
    /// <summary>
    /// Kernel settings and services: registered document kinds, the current fiscal year, the
    /// default place and the daily ledger books.
    /// </summary>
    public class CKernelMgr
    {
        static CKernelMgr _instance;
        private readonly Dictionary<string, CDocInfo> docInfos = new Dictionary<string, CDocInfo>();

        protected CKernelMgr()
        {
        }

        public static CKernelMgr Instance()
        {
            if (_instance == null) _instance = new CKernelMgr();
            return _instance;
        }

        public void RegisterDocInfo(CDocInfo xDocInfo)
        {
            docInfos[xDocInfo.Name] = xDocInfo;
        }

        public CDocInfo GetDocInfo(string xName)
        {
            CDocInfo info;
            return docInfos.TryGetValue(xName, out info) ? info : null;
        }

        public CYear CurrentYear
        {
            get
            {
                string today = BehDateTime.ShamsiToday();
                return new CYear(BehDateTime.getFirstDayOfYear(today), BehDateTime.getLastDayOfYear(today));
            }
        }

        public bool UsePlace { get; set; }

        public CPlace DefaultPlace { get; set; }

        /// <summary>
        /// The ledger book of xDate as the caller's session holds it (or saved it earlier). A
        /// missing book is returned new and unsaved: the rows that use it save it with them
        /// (cascade), inside the caller's transaction.
        /// </summary>
        public CGenLd GetGenLd(DBSession xDbs, string xDate)
        {
            CGenLd genLd = xDbs.Session.CreateQuery("from CGenLd g where g.Date = :xDate")
                .SetString("xDate", xDate).SetMaxResults(1).UniqueResult<CGenLd>();
            if (genLd != null) return genLd;
            CGenLd newGenLd = new CGenLd();
            newGenLd.Date = xDate;
            return newGenLd;
        }
    }
}
