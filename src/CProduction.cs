/*
 * Represents a production record tied to an inventory document, with static HQL queries that each
 * open their own DBSession. Productions are split into two groups by inventory document kind,
 * whose IDs come from the CFlourMgr singleton: one group for port documents and one for bag-out
 * documents. The date helpers return the day after the date of the highest-ID record, and
 * GetLastDocNo yields the next document number.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Solvorio.Common;
using Solvorio.Inventory;

namespace Solvorio.Flour
{
	public class CProduction : CPersistable
	{
		private int docNo;
		private string docDate;
		private CInvDoc invDoc;
		private string dsc;
		public int DocNo
		{
			get{return docNo;}
			set{docNo=value;}
		}

		public string DocDate
		{
			get{return docDate;}
			set{docDate=value;}
		}
		public CInvDoc InvDoc
		{
			get{return invDoc;}
			set{invDoc=value;}
		}

		public string Dsc
		{
			get{return dsc;}
			set{dsc=value;}
		}

		/// <summary>
		/// Gives an empty string when no inventory document is attached, otherwise the name of that
		/// document's kind.
		/// </summary>
		public string InDocKindName
		{
			get{return InvDoc!=null?InvDoc.InvDocKind.Name:"";}
		}
       /// <summary>
       /// Picks the port-document production with the highest ID, not the latest date, and reads
       /// its DocDate. It returns the following day through BehDateTime.GetNextDay. With no such
       /// production, an empty string is passed to GetNextDay instead.
       /// </summary>
       public static string GetLastProductionDate()
        {
            DBSession xdbs = new DBSession();
            try
            {
                object obj = "0";
                object lastid = xdbs.Session.CreateQuery("select max(ID) from CProduction p where p.InvDoc.InvDocKind = :xInvDocKind").SetInt32("xInvDocKind", CFlourMgr.Instance().GetPortDocInvDocKindID()).UniqueResult();

                if (lastid == null)
                    obj = "";
                else
                    obj = xdbs.Session.CreateQuery("select DocDate from CProduction where ID = :xID").SetInt32("xID", Convert.ToInt32(lastid)).UniqueResult();

                return (BehDateTime.GetNextDay(obj.ToString()));
            }
            finally
            {
                xdbs.Close();
            }
        }
        /// <summary>
        /// Same two-step lookup as GetLastProductionDate, but filtered on the bag-out inventory
        /// document kind.
        /// </summary>
        public static string GetLastBagInvDocDate()
        {
            DBSession xdbs = new DBSession();
            try
            {
                object obj = "0";
                object lastid = xdbs.Session.CreateQuery("select max(ID) from CProduction p where p.InvDoc.InvDocKind = :xInvDocKind").SetInt32("xInvDocKind", CFlourMgr.Instance().GetBagOutInvDocKindID()).UniqueResult();

                if (lastid == null)
                    obj = "";
                else
                    obj = xdbs.Session.CreateQuery("select DocDate from CProduction where ID = :xID").SetInt32("xID", Convert.ToInt32(lastid)).UniqueResult();

                return (BehDateTime.GetNextDay(obj.ToString()));
            }
            finally
            {
                xdbs.Close();
            }
        }
        /// <summary>
        /// Returns every port-document production ordered by DocDate. The list is fetched before
        /// the finally block closes the session.
        /// </summary>
        public static IList GetListWheatProduction()
        {
            DBSession xdbs = new DBSession();
            try
            {
                return xdbs.Session.CreateQuery("from CProduction p where p.InvDoc.InvDocKind = :xInvDocKind order by p.DocDate").SetInt32("xInvDocKind", CFlourMgr.Instance().GetPortDocInvDocKindID()).List();
            }
            finally
            {
                xdbs.Close();
            }
        }

        /// <summary>
        /// Bag-out counterpart of GetListWheatProduction.
        /// </summary>
        public static IList GetListBagProduction()
        {
            DBSession xdbs = new DBSession();
            try
            {
                return xdbs.Session.CreateQuery("from CProduction p where p.InvDoc.InvDocKind = :xInvDocKind order by p.DocDate").SetInt32("xInvDocKind", CFlourMgr.Instance().GetBagOutInvDocKindID()).List();
            }
            finally
            {
                xdbs.Close();
            }
        }

        /// <summary>
        /// Deletes the production and then, in the same session and transaction, the inventory
        /// items and inventory document matched by the production's ID. It commits only after all
        /// three steps succeed.
        /// </summary>
        public static void deleteProduction(CProduction xProduct)
        {
            // The ID is read before Delete runs, so both later queries use the production's value.
            int prodId = xProduct.ID;
            DBSession xdbs = new DBSession();
            try
            {
                xProduct.Delete(xdbs);
                int n = xdbs.Session.CreateQuery("delete CInvDocItem where InvDocID = :xProduct").SetInt32("xProduct", prodId).ExecuteUpdate();
                int m = xdbs.Session.CreateQuery("delete CInvDoc where ID = :xProduct").SetInt32("xProduct", prodId).ExecuteUpdate();
                xdbs.Commit();
            }
            catch (Exception)
            {
                // A failure rolls back every step and the exception goes on to the caller.
                xdbs.Rollback();
                throw;
            }
        }
        /// <summary>
        /// Returns 1 when there are no productions. Otherwise it takes the DocNo of the highest-ID
        /// production, pulls the first run of digits from its text and adds one, so DocNo 41 gives
        /// 42.
        /// </summary>
        public static int GetLastDocNo(DBSession xdbs)
        {

            DBSession xdbs2 = new DBSession();
            try
            {
                object obj = "0";
                object lastid = xdbs2.Session.CreateQuery("select max(ID) from CProduction ").UniqueResult();
                Match m2;
                if (lastid == null)
                    return 1;
                obj = xdbs2.Session.CreateQuery("select DocNo from CProduction where ID = :xID").SetInt32("xID", Convert.ToInt32(lastid)).UniqueResult();
                m2 = Regex.Match(obj.ToString(), "[0-9]+");
                // If no digits are found, numbering restarts at 1.
                if (m2.Success)
                    return int.Parse(m2.Value) + 1;
                else return 1;

            }
            finally
            {
                xdbs2.Close();
            }

        }
	}
}
