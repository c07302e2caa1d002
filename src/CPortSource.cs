/*
 * Defines a persisted port source, identified by a numeric code and a name. Its save refuses an
 * empty name, a zero code, or a code held by another record. The uniqueness check looks up the
 * code through its own short-lived session before the base save runs.
 */
using System;

using NHibernate;
using Iesi.Collections;

using Solvorio.Common;
using Solvorio.Kernel;
using Solvorio.CommonWin;

namespace Solvorio.Flour
{
    #region CPortSource
    public class CPortSource : CPersistable
    {
        #region Constructors

        public CPortSource() { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns null when no source has the code. It throws through UniqueResult if several do,
        /// and the session is always closed.
        /// </summary>
        public static CPortSource GetSourceCode(int xCode)
        {
            DBSession dbs = new DBSession();
            try
            {
                return (CPortSource)dbs.Session.CreateQuery("From CPortSource d Where d.Code=:xCode")
                    .SetInt32("xCode", xCode).UniqueResult();
            }
            finally
            {
                dbs.Close();
            }
        }

        #endregion Methods

        #region Properties

        public int Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Requires a name and a nonzero code that no other source holds, whether new or edited.
        /// </summary>
        public override void Save()
        {
            if (BehOther.Empty(Name))
                throw new Exception("لطفا  نام مبدا را وارد کنيد");

            if (Code == 0)
                throw new Exception("كد  وارد نشده است");

            // Comparing IDs lets an edited record keep its own code while still blocking a new
            // record that reuses it.
            CPortSource same = GetSourceCode(Code);
            if (same != null && same.ID != ID)
                throw new Exception("كد تكراري است");


            base.Save();
        }

        #endregion Properties

        #region Fields

        int code;
        string name;
        #endregion Fields
    }
    #endregion CPortSource
}
