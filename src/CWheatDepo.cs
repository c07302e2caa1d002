/*
 * Unloading depot with a numeric code and a name. Save requires both and rejects a code already
 * held by another depot before calling the base save.
 */
using System;
using Solvorio.Common;
using NHibernate;

namespace Solvorio.Flour
{
    public class CWheatDepo : CPersistable
    {
        public int Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Loads by ID in a short-lived session closed in finally; the result is cast to
        /// CWheatDepo.
        /// </summary>
        public static CWheatDepo GetX(Type xType, int xID)
        {
            DBSession dbs = new Solvorio.Common.DBSession();
            try
            {
                return (CWheatDepo)dbs.Get(xType, xID);
            }
            finally
            {
                dbs.Close();
            }
        }
        public override void Save()
        {
            if (BehOther.Empty(Name)) throw new Exception("لطفا  محل تخليه را وارد کنيد");
            if (Code == 0) throw new Exception("كد  وارد نشده است"); ;
            // The code may be held by no other depot, whether this one is new or edited.
            CWheatDepo same = GetSourceCode(Code);
            // Comparing IDs lets a depot be saved again with its own code, while any other depot
            // holding that code blocks the save.
            if (same != null && same.ID != ID) throw new Exception("كد تكراري است"); ;

            base.Save();
        }
       
        /// <summary>
        /// Returns the depot with this code, or null if there is none.
        /// </summary>
        public static CWheatDepo GetSourceCode(int xCode)
        {
            DBSession dbs = new DBSession();
            try
            {
                return (CWheatDepo)dbs.Session.CreateQuery("From CWheatDepo d Where d.Code=" + System.Convert.ToString(xCode)).UniqueResult();
            }
            finally
            {
                dbs.Close();
            }
        }


    }
}
