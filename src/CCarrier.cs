/*
 * Stores a carrier tied to one CSubSb account, which must be set and must not belong to another
 * carrier. Save runs Validate and the write in one DBSession and then commits.
 */
using System;
using System.Collections.Generic;
using Solvorio.Common;
using Solvorio.Kernel;

namespace Solvorio.Flour
{
    public class CCarrier : CPersistable
    {
        public CCarrier() { }

        private CSubSb subSb;

        public Solvorio.Kernel.CSubSb SubSb
        {
            get { return this.subSb; }
            set { this.subSb = value; }
        }
        /// <summary>
        /// A missing account shows as a single space rather than null.
        /// </summary>
        public string SubSbName
        {
            get
            {
                if (SubSb != null)
                    return SubSb.Name;
                else
                    return " ";
            }
        }


        private bool isDefault = false;
        public bool IsDefault
        {
            get { return isDefault; }
            set { isDefault = value; }
        }

        public void Validate(DBSession dbs)
        {
            if (SubSb == null)
                throw new Exception("پيمانكار حمل انتخاب نشده");
            // Any other carrier with the same account blocks the save; a saved record that keeps
            // its account finds its own row, which does not count.
            IList<int> xList = dbs.Session.CreateQuery(@"Select c.SubSb.ID From CCarrier c Where c.SubSb.ID=:xSubSbID")
              .SetInt32("xSubSbID", SubSb.ID).List<int>();
            // Example: carrier 7 already saved with account 12 and left unchanged finds only its
            // own row, so own is 1 and 1 > 1 passes. A new carrier for account 12 has own 0, so it
            // fails.
            int own = IsNew ? 0 : Convert.ToInt32(dbs.Session.CreateQuery("select count(c.ID) from CCarrier c where c.ID=:xID and c.SubSb.ID=:xSubSbID")
              .SetInt32("xID", ID).SetInt32("xSubSbID", SubSb.ID).UniqueResult());
            if (xList.Count > own)
                throw new Exception("اين پيمانكار حمل  قبلا وارد شده است");
        }

        public override void Save()
        {
            DBSession dbs = new DBSession();
            try
            {
                Validate(dbs);
                base.Save(dbs);
                dbs.Commit();
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and not rethrown, after a rollback.
                dbs.Rollback();
                Solvorio.CommonWin.BehWinForms.Msg(MsgKind.Error, ex.Message);
            }
        }
        public static CCarrier New()
        {
            CCarrier carrier = new CCarrier();
            carrier.IsDefault = false;
            return carrier;
        }
    }
}
