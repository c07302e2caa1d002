/*
 * Holds a set of wheat lab reference values, one row per effective date and not tied to any good,
 * and finds the row in force on a given date. Most setters pass their input through
 * BehOther.ToPecentage, so the stored value is whatever that helper returns; Gluten is the only
 * property stored as given. GetList and GetEffectiveSetting each open and close their own
 * DBSession and return null instead of throwing when the query fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NHibernate;
using Solvorio.Common;
using Solvorio.AccessControl;
using Solvorio.Good;
using Solvorio.Customer;
using Solvorio.WheatSupplier;

namespace Solvorio.Flour
{
    public class CDefWheatLab : CPersistable
    {
        /// <summary>
        /// Unlike CDefFlourLab, each measurement is one value rather than a Min/Max pair.
        /// </summary>
        private double danehShekaste;
        private double danehSenZadeh;
        private double danehJavanehZadeh;
        private double danehHasharehZadeh;
        private double otherGrains;
        private double danehChangedColor;
        private double danehKapakZadeh;
        private double danehNamtedZadeh;
        private double danehSiahakZadeh;
        private double tokhmAlafSarshekafte;
        private double danehGarmaDideh;
        private double argot;
        private double humidity;
        private double hectoLitre;
        private double gluten;
        private double wheatIndex;
        private double oftMofidAsli;
        private double oftNaMofid;

        /// <summary>
        /// A string compared lexically in the queries below, so every row needs the same
        /// zero-padded format for the ordering to follow the calendar.
        /// </summary>
        private string effectiveDate;

        public string EffectiveDate
        {
            get { return effectiveDate; }
            set { effectiveDate = value; }
        }

        public double DanehShekaste
        {
            get { return danehShekaste; }
            set { this.danehShekaste = BehOther.ToPecentage(value); }
        }

        public double DanehSenZadeh
        {
            get { return danehSenZadeh; }
            set { this.danehSenZadeh = BehOther.ToPecentage(value); }
        }

        public double DanehJavanehZadeh
        {
            get { return danehJavanehZadeh; }
            set { this.danehJavanehZadeh = BehOther.ToPecentage(value); }
        }

        public double DanehHasharehZadeh
        {
            get { return danehHasharehZadeh; }
            set { this.danehHasharehZadeh = BehOther.ToPecentage(value); }
        }

        public double OtherGrains
        {
            get { return otherGrains; }
            set { this.otherGrains = BehOther.ToPecentage(value); }
        }

        public double DanehChangedColor
        {
            get { return danehChangedColor; }
            set { this.danehChangedColor = BehOther.ToPecentage(value); }
        }

        public double DanehKapakZadeh
        {
            get { return danehKapakZadeh; }
            set { this.danehKapakZadeh = BehOther.ToPecentage(value); }
        }

        public double DanehNamtedZadeh
        {
            get { return danehNamtedZadeh; }
            set { this.danehNamtedZadeh = BehOther.ToPecentage(value); }
        }

        public double DanehSiahakZadeh
        {
            get { return danehSiahakZadeh; }
            set { this.danehSiahakZadeh = BehOther.ToPecentage(value); }
        }

        public double TokhmAlafSarshekafte
        {
            get { return tokhmAlafSarshekafte; }
            set { this.tokhmAlafSarshekafte = BehOther.ToPecentage(value); }
        }

        public double DanehGarmaDideh
        {
            get { return danehGarmaDideh; }
            set { this.danehGarmaDideh = BehOther.ToPecentage(value); }
        }

        public double Argot
        {
            get { return argot; }
            set { this.argot = BehOther.ToPecentage(value); }
        }

        public double Humidity
        {
            get { return humidity; }
            set { this.humidity = BehOther.ToPecentage(value); }
        }

        public double HectoLitre
        {
            get { return hectoLitre; }
            set { this.hectoLitre = BehOther.ToPecentage(value); }
        }

        /// <summary>
        /// Stored unchanged, with no ToPecentage step, so any input, negative included, is kept as
        /// given.
        /// </summary>
        public double Gluten
        {
            get { return gluten; }
            set { this.gluten = value; }
        }

        public double WheatIndex
        {
            get { return wheatIndex; }
            set { this.wheatIndex = BehOther.ToPecentage(value); }
        }

        public double OftMofidAsli
        {
            get { return oftMofidAsli; }
            set { this.oftMofidAsli = BehOther.ToPecentage(value); }
        }

        public double OftNaMofid
        {
            get { return oftNaMofid; }
            set { this.oftNaMofid = BehOther.ToPecentage(value); }
        }

        /// <summary>
        /// Loads every row ordered by EffectiveDate as a string; a failed query returns null, not
        /// an empty list.
        /// </summary>
        public static IList<CDefWheatLab> GetList()
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.GetList <CDefWheatLab>("from CDefWheatLab order by EffectiveDate");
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
        /// Returns the row with the greatest EffectiveDate that is not after date, or null when
        /// none starts on or before it or the query fails. When several rows share that date, the
        /// ORDER BY does not decide which one comes back.
        /// </summary>
        public static CDefWheatLab GetEffectiveSetting(string date)
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery("FROM CDefWheatLab WHERE EffectiveDate <= :date ORDER BY EffectiveDate DESC")
                .SetString("date", date)
                .SetMaxResults(1).UniqueResult<CDefWheatLab>();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Closes the session whether the query returned a row, returned nothing or threw.
                dbs.Close();
            }
        }
    }
}
