/*
 * Records a flour lab analysis, adding gluten, FlourIndex, acidity, pH, protein and a Ghanisazi
 * value to the product analysis fields. Four boolean views split Ghanisazi into ranges of 30. As
 * in CBranAnalysis there are two save paths, one for permit-item analyses and one for routine
 * checks. Each validates, saves and commits on its own DBSession and rolls back on failure.
 * GetFlourAnalysis loads the analysis for a permit item, or creates an unsaved one whose good is
 * copied from the item.
 */
using System;
using NHibernate;
using Solvorio.Common;
using Solvorio.AccessControl;
using Solvorio.Good;
using Solvorio.Customer;

namespace Solvorio.Flour
{
    public class CFlourAnalysis : CProductAnalysis
    {
        private double gluten;
        private double flourIndex;
        private double aciditeh;
        private double ph;
        private double protein;
        private double ghanisazi;

        #region Properties
       
        public double Gluten
        {
            get { return this.gluten; }
            set { this.gluten = value; }
        }

        public double FlourIndex
        {
            get { return this.flourIndex; }
            set { this.flourIndex = value; }
        }

        public double Aciditeh
        {
            get { return this.aciditeh; }
            set { this.aciditeh = value; }
        }


          public double Ph
        {
            get { return this.ph; }
            set { this.ph = value; }
        }

        public double Protein
        {
            get { return this.protein; }
            set { this.protein = value; }
        }

        public double Ghanisazi
        {
            get { return this.ghanisazi; }
            set { this.ghanisazi = value; }
        }

        /// <summary>
        /// The four flags split Ghanisazi into below 30, 30 up to 60, 60 up to 90, and 90 or more.
        /// For example, 45 makes only Ghanisazi30 true, and negatives fall under Ghanisazi0. For
        /// any number except NaN exactly one flag is true; NaN makes all four false.
        /// </summary>
        public bool Ghanisazi0
        {
            get { return this.ghanisazi < 30; }
            // Setting a flag to true snaps Ghanisazi to that range's lower bound (0, 30, 60 or
            // 90); setting it to false changes nothing, so clearing a flag never moves the value.
            set { if (value) Ghanisazi = 0; }
        }
        public bool Ghanisazi30
        {
            get { return (this.ghanisazi >= 30 && this.ghanisazi < 60); }
            set { if (value) Ghanisazi = 30; }
        }
        public bool Ghanisazi60
        {
            get { return (this.ghanisazi >= 60 && this.ghanisazi < 90); }
            set { if (value) Ghanisazi = 60; }
        }
        public bool Ghanisazi90
        {
            get { return  this.ghanisazi >= 90; }
            set { if (value) Ghanisazi = 90; }
        }
        #endregion

        /// <summary>
        /// Same validate, save and commit sequence as SaveForRoutinLab but with the lighter
        /// port-document rules; a validation failure also rolls back the new session.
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
        /// Requires a good and non-zero humidity, checked in that order; unlike the bran version
        /// there is no production line check.
        /// </summary>
        public void ValidateForRoutinLab()
        {
            if (this.Good == null)
            {
                throw new Exception("لطفاً جنس را مشخص كنيد");
            }
            if (this.Humidity == 0)
            {
                throw new Exception("لطفاً رطوبت آردرا مشخص كنيد");
            }
            base.Validate();
        }

        /// <summary>
        /// Only humidity is required; a value of exactly 0 is treated as not entered.
        /// </summary>
        public void ValidateForPortDocLab()
        {
            if (this.Humidity == 0)
            {
                throw new Exception("لطفاً رطوبت آردرا مشخص كنيد");
            }
            base.Validate();
        }

        /// <summary>
        /// Returns the stored record or a new unsaved one; the new record takes its good from the
        /// permit item, so ValidateForRoutinLab's good check passes whenever the item has a good.
        /// </summary>
        public static CFlourAnalysis GetFlourAnalysis(int portPermitItemID)
        {
            CFlourAnalysis fa = CPersistable.Get<CFlourAnalysis>("{0}.PortPermitItem.ID=" + portPermitItemID);
            if (fa == null)
            {
                fa = CFlourAnalysis.New(portPermitItemID);
                fa.Good = fa.PortPermitItem.Good;
            }
            return fa;
        }

 
        /// <summary>
        /// Throws when the ID matches no permit item, so a record from this factory always has a
        /// permit item.
        /// </summary>
        public static CFlourAnalysis New(Int32 portPermitItemID)
        {
            CFlourAnalysis fa = new CFlourAnalysis();
            fa.PortPermitItem = CPersistable.Get<CPortPermitItem>("{0}.ID=" + portPermitItemID);
            if (fa.PortPermitItem == null)
                throw new Exception("PortPermit ID is invalid");
            fa.DocDate = HBFactory.Instance().GetSQLDateTime();
            fa.CreatorUser = AccessMgr.Instance().CurrentUser;
            return fa;
        }

        /// <summary>
        /// Creates a record with no permit item, so its PortDoc properties return empty values;
        /// DocDate comes from the database clock.
        /// </summary>
        public static CFlourAnalysis New()
        {
            CFlourAnalysis fAnlys= new CFlourAnalysis();
            fAnlys.DocDate = HBFactory.Instance().GetSQLDateTime();
            fAnlys.CreatorUser = AccessMgr.Instance().CurrentUser;
            return fAnlys;
        }
    }
}
