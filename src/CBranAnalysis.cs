/*
 * Records a bran lab analysis, adding a production line to the product analysis fields. It offers
 * two save paths: one for analyses tied to a port permit item and one for routine lab checks. Each
 * path opens its own DBSession, checks its own rule set, saves and commits, and rolls back and
 * rethrows on any failure. GetBranAnalysis returns the stored analysis for a permit item, or
 * builds a new one whose good is copied from that item.
 */
using System;
using NHibernate;
using Solvorio.Common;
using Solvorio.AccessControl;
using Solvorio.Good;
using Solvorio.Customer;

namespace Solvorio.Flour
{
    public class CBranAnalysis: CProductAnalysis
    {
        private string productionLine;

        public string ProductionLine
        {
            get { return this.productionLine; }
            set { this.productionLine = value; }
        }

        /// <summary>
        /// Validation runs inside the try, so a rule failure also rolls back the fresh session
        /// before the exception reaches the caller.
        /// </summary>
        public void SaveForPorDocLab()
        {
            DBSession dbs = new DBSession();
            try
            {
                ValidateForPortDocLab();
                this.Save(dbs);
                dbs.Commit();

            }
            catch (Exception ex)
            {
                dbs.Rollback();
                throw ex;
            }
        }

        public void SaveForRoutinLab()
        {
            DBSession dbs = new DBSession();
            try
            {
                ValidateForRoutinLab();
                this.Save(dbs);
                dbs.Commit();
            }
            catch (Exception ex)
            {
                dbs.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Checks a good, a non-empty production line and non-zero humidity in that order and
        /// throws on the first missing one, so only one problem is reported per call; base.Validate
        /// then runs the inherited hook.
        /// </summary>
        public void ValidateForRoutinLab()
        {
            if (this.Good == null)
            {
                throw new Exception("لطفاً جنس را مشخص كنيد");
            }
            if (BehOther.Empty(ProductionLine))
            {
                throw new Exception("لطفا خط توليد را انتخاب كنيد");
            }
            // Humidity of exactly 0 counts as not entered; any other value, negative included,
            // passes.
            if (this.Humidity == 0)
            {
                throw new Exception("لطفاً رطوبت آردرا مشخص كنيد");
            }
            base.Validate();
        }

        /// <summary>
        /// Same checks as ValidateForRoutinLab without the good test; for these records
        /// GetBranAnalysis copies the good from the permit item.
        /// </summary>
        public void ValidateForPortDocLab()
        {
            if (BehOther.Empty(ProductionLine))
            {
                throw new Exception("لطفا خط توليد را انتخاب كنيد");
            }
            if (this.Humidity == 0)
            {
                throw new Exception("لطفاً رطوبت آردرا مشخص كنيد");
            }
            base.Validate();
        }

        /// <summary>
        /// Looks up by permit item ID; when none exists it returns a new unsaved record, so the
        /// caller must still call a save method. An unknown ID makes New throw.
        /// </summary>
        public static CBranAnalysis GetBranAnalysis(int portPermitItemID)
        {
            CBranAnalysis ba = CPersistable.Get<CBranAnalysis>("{0}.PortPermitItem.ID=" + portPermitItemID);
            if (ba == null)
            {
                ba = CBranAnalysis.New(portPermitItemID);
                ba.Good = ba.PortPermitItem.Good;
            }
            return ba;
        }

       public static CBranAnalysis New()
        {
            CBranAnalysis btNew = new CBranAnalysis();
            btNew.DocDate = HBFactory.Instance().GetSQLDateTime();
            btNew.CreatorUser = AccessMgr.Instance().CurrentUser;
            return btNew;
        }

        /// <summary>
        /// Throws when no CPortPermitItem has the given ID, so a record from this factory always
        /// has a permit item.
        /// </summary>
        public static CBranAnalysis New(Int32 portPermitItemID)
        {
            CBranAnalysis btNew = new CBranAnalysis();
            btNew.PortPermitItem = CPersistable.Get<CPortPermitItem>("{0}.ID=" + portPermitItemID);
            if (btNew.PortPermitItem == null)
                throw new Exception("PortPermit ID is invalid");
            btNew.DocDate = HBFactory.Instance().GetSQLDateTime();
            btNew.CreatorUser = AccessMgr.Instance().CurrentUser;
            return btNew;
        }
    }
}
