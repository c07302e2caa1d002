/*
 * Records the unloading of an incoming cargo into a wheat depot, with the users who created and
 * last edited it and when. New builds an unsaved record for a cargo ID, stamped with HBFactory's
 * SQL date-time. Save validates that a depot is set, then saves and commits in its own session,
 * rolling back and rethrowing on failure. The string properties format stored dates and user names
 * for display, and FindUnloadCargo fetches the record for a cargo.
 */
using System;
using System.Linq;
using Solvorio.Common;
using Solvorio.Resource;
using Solvorio.AccessControl;
using NHibernate;

namespace Solvorio.Flour
{
    public class CUnloadCargo : CPersistable
    {
        /// <summary>
        /// The first call sets the creator and every later call sets the editor; LastEdit is
        /// restamped on each call.
        /// </summary>
        public void SetCreatorOrEditor()
        {
            if (CreatorUser == null)
                CreatorUser = AccessMgr.Instance().CurrentUser;
            else
                EditorUser = AccessMgr.Instance().CurrentUser;
            LastEdit = HBFactory.Instance().GetSQLDateTime();
        }

        /// <summary>
        /// Built from the year, month and day of docDate through BehDateTime.M2S and CorrectDate;
        /// the time of day is dropped.
        /// </summary>
        public string Date
        {
            get { return BehDateTime.CorrectDate(BehDateTime.M2S(docDate.Year, docDate.Month, docDate.Day)); }
        }

        public string Time
        {
            get { return BehDateTime.Time(docDate); }
        }

        public string FullDateTime
        {
            get { return BehDateTime.M2SDateTime(docDate); }
            // A string that S2MDateTime cannot parse is ignored, and docDate keeps its previous
            // value.
            set { try { docDate = BehDateTime.S2MDateTime(value); } catch (Exception) { } }
        }

        System.DateTime docDate;
        public System.DateTime DocDate
        {
            get { return docDate; }
            set { docDate = value; }
        }

        string dsc;
        public string Dsc
        {
            get { return dsc; }
            set { dsc = value; }
        }

        /// <summary>
        /// Holds 2000-01-01 until a value is assigned.
        /// </summary>
        DateTime lastEdit = new DateTime(2000, 1, 1);
        public DateTime LastEdit
        {
            get { return lastEdit; }
            set { lastEdit = value; }
        }

        public string LastEditText
        {
            get { return BehDateTime.CorrectDate(BehDateTime.M2S(LastEdit.Year, LastEdit.Month, LastEdit.Day)); }
        }

        private CBaseUser creatorUser;
        public CBaseUser CreatorUser
        {
            get { return creatorUser; }
            set { creatorUser = value; }
        }

        /// <summary>
        /// Empty when no creator is set; otherwise a label followed by the creator's name.
        /// </summary>
        public System.String CreatorUserName
        {
            get
            {
                if (CreatorUser != null)
                    return (" صادر كننده : " + CreatorUser.Name);
                else
                    return "";
            }
        }

        private CBaseUser editorUser;
        public CBaseUser EditorUser
        {
            get { return editorUser; }
            set { editorUser = value; }
        }

        /// <summary>
        /// Empty when no editor is set; otherwise the editor's name followed by LastEditText.
        /// </summary>
        public System.String EditorUserName
        {
            get

            {
                if (EditorUser != null)
                    return ("  ويرايش كننده : " + EditorUser.Name + "-" + LastEditText);
                else
                    return "";
            }
        }

        CInComingCargo inComingCargo;
        public CInComingCargo InComingCargo
        {
            get { return inComingCargo; }
            set { inComingCargo = value; }
        }

        /// <summary>
        /// Queried afresh on each read by the cargo's ID, so InComingCargo must be set.
        /// </summary>
        public CWheatRcvAnalysis WheatRcvAnalysis
        {
            get { return CPersistable.Get<CWheatRcvAnalysis>("{0}.InComingCargo.ID=" + this.InComingCargo.ID); }
        }

        CWheatDepo wheatDepo;
        public CWheatDepo WheatDepo
        {
            get { return wheatDepo; }
            set { wheatDepo = value; }
        }

        /// <summary>
        /// 0 when no depot is chosen.
        /// </summary>
        public int WheatDepoID { get { return WheatDepo != null ? WheatDepo.ID : 0; } }
        public static CUnloadCargo New(int cargoID)
        {
            CUnloadCargo unloadcargo = new CUnloadCargo();
            CInComingCargo inComingCargo = Get<CInComingCargo>(cargoID);
            unloadcargo.InComingCargo = inComingCargo;
            unloadcargo.DocDate = HBFactory.Instance().GetSQLDateTime();
            return unloadcargo;
        }

        public override void Save()
        {
            DBSession dbs = new DBSession();
            try
            {
                Validate();
                Save(dbs);
                dbs.Commit();
            }
            catch (Exception)
            {
                dbs.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Returns null when no record matches, and also when the query throws, as UniqueResult
        /// does for more than one match. The session is closed in finally.
        /// </summary>
        public static CUnloadCargo FindUnloadCargo(int xid)
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery("from CUnloadCargo where InComingCargo.ID= " + xid).UniqueResult<CUnloadCargo>();
            }
            catch (Exception)
            {
                return (null);
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// Only the depot is required; a missing cargo or date does not fail validation.
        /// </summary>
        public void Validate()
        {
            if (this.wheatDepo == null)
            {
                 throw new Exception("لطفاً محل تخليه را مشخص كنيد");
            }
        }
    }
}
