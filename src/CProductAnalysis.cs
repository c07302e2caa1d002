/*
 * Adds the measurements shared by flour and bran analyses to the common lab fields: humidity,
 * Khakestar, KhakestarNamahlol and the Danehbandi values. It also holds an optional link to a port
 * permit item. The PortDoc properties read through that link and return an empty string, or null
 * for the good, when no permit item is set. Unlike CWheatAnalysis, these setters store values as
 * given.
 */
using Solvorio.Common;
using Solvorio.AccessControl;
using Solvorio.Good;

namespace Solvorio.Flour
{
    public class CProductAnalysis : CAnalysisLab
    {
        /// <summary>
        /// Null for records made by the parameterless New factories of the subclasses; the
        /// ID-taking factories set it and throw if the lookup finds nothing.
        /// </summary>
        private CPortPermitItem portPermitItem;
        /// <summary>
        /// A value of 0 doubles as not entered: the subclass validators reject humidity of exactly
        /// 0.
        /// </summary>
        private double humidity;
        private double khakestarNamahlol;
        private double khakestar;
        private double danehbandiMore106;
        private double danehbandiLess106;
        private double danehbandi125;
        private double danehbandi180;
        private double danehbandi475;

        #region Properties


        public CPortPermitItem PortPermitItem
        {
            get { return portPermitItem; }
            set { portPermitItem = value; }
        }

        public double Humidity
        {
            get { return this.humidity; }
            set { this.humidity = value; }
        }

        public double KhakestarNamahlol
        {
            get { return this.khakestarNamahlol; }
            set { this.khakestarNamahlol = value; }
        }

        public double Khakestar
        {
            get { return this.khakestar; }
            set { this.khakestar = value; }
        }

        public double DanehbandiMore106
        {
            get { return this.danehbandiMore106; }
            set { this.danehbandiMore106 = value; }
        }

        public double DanehbandiLess106
        {
            get { return this.danehbandiLess106; }
            set { this.danehbandiLess106 = value; }
        }

        public double Danehbandi125
        {
            get { return this.danehbandi125; }
            set { this.danehbandi125 = value; }
        }

        public double Danehbandi180
        {
            get { return this.danehbandi180; }
            set { this.danehbandi180 = value; }
        }

        public double Danehbandi475
        {
            get { return this.danehbandi475; }
            set { this.danehbandi475 = value; }
        }

        /// <summary>
        /// Returns an empty string instead of null when there is no permit item, so the record can
        /// still be displayed.
        /// </summary>
        public string PortDocDocNo
        {
            get { return (this.PortPermitItem != null) ? this.PortPermitItem.PortDocNumber : ""; }
        }

        public string PortDocDocDate
        {
            get { return (this.PortPermitItem != null) ? this.PortPermitItem.PortDocDocDate : ""; }
        }

        public string PortDocGoodName
        {
            get { return (this.PortPermitItem != null) ? this.PortPermitItem.GoodName : "";  }
        }

        /// <summary>
        /// Reads the good from the permit item, which can differ from the inherited Good property
        /// once that one is changed.
        /// </summary>
        public IGood PortDocGood
        {
            get { return (this.PortPermitItem != null) ? this.PortPermitItem.Good : null; }
        }
        #endregion
    }
}
