/*
 * Abstract base for wheat analyses. It adds humidity, HectoLitre, gluten, WheatIndex and the
 * OftMofid and OftNaMofid values to the shared lab fields. Every setter except Gluten passes its
 * value through BehOther.ToPecentage; Gluten only clamps negative values to zero.
 */
using Solvorio.Common;

namespace Solvorio.Flour
{
    public abstract class CWheatAnalysis : CAnalysisLab
    {
        private double humidity;
        private double hectoLitre;
        private double gluten;
        private double wheatIndex;
        private double oftMofid1;
        private double oftMofid2;
        private double oftMofidAsli;
        private double oftNaMofid;

        #region Properties

        public double OftMofid1
        {
            get { return oftMofid1; }
            // Stores whatever ToPecentage returns, so reading the property back need not give the
            // value that was assigned.
            set { oftMofid1 = BehOther.ToPecentage(value); }
        }

        public double OftMofid2
        {
            get { return oftMofid2; }
            set { oftMofid2 = BehOther.ToPecentage(value); }
        }
        public double Humidity
        {
            get { return this.humidity; }
            // Zero is still a possible stored result here, and the validators in this namespace
            // treat humidity of exactly 0 as not entered.
            set { this.humidity = BehOther.ToPecentage(value); }
        }

        public double HectoLitre
        {
            get { return this.hectoLitre; }
            set { this.hectoLitre = BehOther.ToPecentage(value); }
        }

        public double Gluten
        {
            get { return this.gluten; }
            // Negative input becomes 0: -2 stores 0 and 12.5 stores 12.5. There is no upper bound.
            set { this.gluten = value < 0 ? 0 : value; }
        }

        public double WheatIndex
        {
            get { return this.wheatIndex; }
            set { this.wheatIndex = BehOther.ToPecentage(value); }
        }

        public double OftMofidAsli
        {
            get { return this.oftMofidAsli; }
            set { this.oftMofidAsli = BehOther.ToPecentage(value); }
        }

        public double OftNaMofid
        {
            get { return this.oftNaMofid; }
            set { this.oftNaMofid = BehOther.ToPecentage(value); }
        }
        #endregion
    }
}
