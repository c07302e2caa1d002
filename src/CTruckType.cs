/*
 * Holds a truck type's name, standard weight and weighing price, persisted through CPersistable;
 * CWeighing looks types up by ID and reads their Name and StandardWeight.
 */
using System;
using Solvorio.Common;

namespace Solvorio.Flour
{
    public class CTruckType : CPersistable
    {
        private String name;
        private int standardWeight;
        private double weighingPrice;

        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        public int StandardWeight
        {
            get { return standardWeight; }
            set { standardWeight = value; }
        }
        public double WeighingPrice
        {
            get { return weighingPrice; }
            set { weighingPrice = value; }
        }

        /// <summary>
        /// Returns the message for the first failed check, or null when all pass; a whitespace-only
        /// name fails, and a zero weight or price fails while negative values pass.
        /// </summary>
        public String Validate()
        {
            if ((Name == null) || Name.Trim().Equals(""))
                return "نام را وارد نماييد";
            if (standardWeight == 0)
                return "وزن استاندادر را وارد نماييد";
            if (weighingPrice == 0)
                return "قيمت توزين را وارد نماييد";
            return null;
        }  
    }
}
