/*
 * Stores, per good, a minimum and maximum limit for each flour and bran measurement, together with
 * the date from which those limits apply. A good may have several rows with different effective
 * dates. GetList loads every row ordered by that date, and GetEffectiveSetting picks the row in
 * force for one good on a given date. Both queries open their own DBSession, close it in finally,
 * and return null instead of throwing when the query fails. Nothing here checks that a minimum is
 * below its maximum.
 */
using System;
using System.Collections.Generic;
using Solvorio.Common;
using Solvorio.AccessControl;
using Solvorio.Good;

namespace Solvorio.Flour
{
    public class CDefFlourLab : CPersistable
    {
        private IGood good;
        /// <summary>
        /// Kept as a string and compared as a string in the queries, so both the ordering and the
        /// &lt;= test are lexical. Dates must share one zero-padded format for this to match
        /// calendar order: a padded month 02 sorts before 10, but an unpadded 2 sorts after 10.
        /// </summary>
        private string effectiveDate;
        /// <summary>
        /// Each measurement has a Min and a Max field; all of them stay 0 until set, and the
        /// setters store values unchanged.
        /// </summary>
        private double glutenMin;
        private double glutenMax;
        private double flourIndexMin;
        private double flourIndexMax;
        private double aciditehMin;
        private double aciditehMax;
        private double phMin;
        private double phMax;
        private double proteinMin;
        private double proteinMax;
        private double humidityMin;
        private double humidityMax;
        private double khakestarNamahlolMin;
        private double khakestarNamahlolMax;
        private double khakestarMin;
        private double khakestarMax;
        private double danehbandiMore106Min;
        private double danehbandiMore106Max;
        private double danehbandiLess106Min;
        private double danehbandiLess106Max;
        private double danehbandi125Min;
        private double danehbandi125Max;
        private double danehbandi180Min;
        private double danehbandi180Max;
        private double danehbandi475Min;
        private double danehbandi475Max;

        #region Properties
        
        public IGood Good
        {
            get { return this.good; }
            set { this.good = value; }
        }

        public string EffectiveDate
        {
            get { return effectiveDate; }
            set { this.effectiveDate = value; }
        }

        public double GlutenMin
        {
            get { return this.glutenMin; }
            set { this.glutenMin = value; }
        }

        public double GlutenMax
        {
            get { return this.glutenMax; }
            set { this.glutenMax = value; }
        }
        public double FlourIndexMin
        {
            get { return this.flourIndexMin; }
            set { this.flourIndexMin = value; }
        }

        public double FlourIndexMax
        {
            get { return this.flourIndexMax; }
            set { this.flourIndexMax = value; }
        }

        public double AciditehMin
        {
            get { return this.aciditehMin; }
            set { this.aciditehMin = value; }
        }

        public double AciditehMax
        {
            get { return this.aciditehMax; }
            set { this.aciditehMax = value; }
        }

        public double PHMin
        {
            get { return this.phMin; }
            set { this.phMin = value; }
        }

        public double PHMax
        {
            get { return this.phMax; }
            set { this.phMax = value; }
        }

        public double ProteinMin
        {
            get { return this.proteinMin; }
            set { this.proteinMin = value; }
        }

        public double ProteinMax
        {
            get { return this.proteinMax; }
            set { this.proteinMax = value; }
        }

        public double HumidityMin
        {
            get { return this.humidityMin; }
            set { this.humidityMin = value; }
        }

        public double HumidityMax
        {
            get { return this.humidityMax; }
            set { this.humidityMax = value; }
        }

        public double KhakestarNamahlolMin
        {
            get { return this.khakestarNamahlolMin; }
            set { this.khakestarNamahlolMin = value; }
        }

        public double KhakestarNamahlolMax
        {
            get { return this.khakestarNamahlolMax; }
            set { this.khakestarNamahlolMax = value; }
        }

        public double KhakestarMin
        {
            get { return this.khakestarMin; }
            set { this.khakestarMin = value; }
        }

        public double KhakestarMax
        {
            get { return this.khakestarMax; }
            set { this.khakestarMax = value; }
        }

        public double DanehbandiMore106Min
        {
            get { return this.danehbandiMore106Min; }
            set { this.danehbandiMore106Min = value; }
        }

        public double DanehbandiMore106Max
        {
            get { return this.danehbandiMore106Max; }
            set { this.danehbandiMore106Max = value; }
        }

        public double DanehbandiLess106Min
        {
            get { return this.danehbandiLess106Min; }
            set { this.danehbandiLess106Min = value; }
        }

        public double DanehbandiLess106Max
        {
            get { return this.danehbandiLess106Max; }
            set { this.danehbandiLess106Max = value; }
        }

        public double Danehbandi125Min
        {
            get { return this.danehbandi125Min; }
            set { this.danehbandi125Min = value; }
        }

        public double Danehbandi125Max
        {
            get { return this.danehbandi125Max; }
            set { this.danehbandi125Max = value; }
        }

        public double Danehbandi180Min
        {
            get { return this.danehbandi180Min; }
            set { this.danehbandi180Min = value; }
        }

        public double Danehbandi180Max
        {
            get { return this.danehbandi180Max; }
            set { this.danehbandi180Max = value; }
        }

        public double Danehbandi475Min
        {
            get { return this.danehbandi475Min; }
            set { this.danehbandi475Min = value; }
        }

        public double Danehbandi475Max
        {
            get { return this.danehbandi475Max; }
            set { this.danehbandi475Max = value; }
        }

         #endregion

        #region " Load Save Delete"

        /// <summary>
        /// Returns the rows for all goods; a query failure yields null rather than an empty list,
        /// so callers must check for null.
        /// </summary>
        public static IList<CDefFlourLab> GetList()
        {
            DBSession dbs = new DBSession();
            try
            {
                // The return expression is evaluated before the finally block closes the session.
                return dbs.GetList<CDefFlourLab>("from CDefFlourLab order by EffectiveDate");
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// Takes the rows for xGood whose EffectiveDate is not after date, sorts them newest first
        /// and keeps one. With rows effective at A &lt; B &lt; C and a date between B and C, B is
        /// returned. Returns null when no row qualifies or the query fails.
        /// </summary>
        public static CDefFlourLab GetEffectiveSetting(string date,IGood xGood)
        {
            DBSession dbs = new DBSession();
            try
            {
                // The good ID is joined into the query text, while the date is bound as a
                // parameter. A null xGood throws inside the try, so that case also returns null.
                return dbs.Session.CreateQuery("FROM CDefFlourLab d WHERE d.Good.ID="+xGood.ID+" and d.EffectiveDate <= :date" +
                    " ORDER BY EffectiveDate DESC").SetString("date", date).SetMaxResults(1).UniqueResult<CDefFlourLab>();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Runs on every path, including after the catch returns null.
                dbs.Close();
            }
        }

        #endregion
    }
}
