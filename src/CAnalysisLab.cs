/*
 * Holds the fields every lab analysis record shares: document date, description, the good tested,
 * and the users who created and last edited the record. It exposes them both as raw values and as
 * display strings built through BehDateTime. SetCreatorOrEditor stamps the current user from
 * AccessMgr and the database time. Save runs the overridable Validate hook before the CPersistable
 * save, so an override that throws stops persistence. The ILoggable members feed a log entry that
 * uses this record's ID as the document number and fixed strings for system and title.
 */
using System;
using Solvorio.Common;
using Solvorio.AccessControl;
using Solvorio.Good;

namespace Solvorio.Flour
{
    public abstract class CAnalysisLab : CPersistable , ILoggable
    {
        /// <summary>
        /// Holds DateTime.MinValue until a factory method, DocDate or FullDateTime sets it.
        /// </summary>
        private DateTime docDate = new DateTime();
        private string dsc;
        /// <summary>
        /// Starts at 2000-01-01 rather than MinValue; SetCreatorOrEditor overwrites it with the
        /// database time.
        /// </summary>
        private DateTime lastEdit = new DateTime(2000,1,1);
        private CBaseUser creatorUser;
        private CBaseUser editorUser;

        private IGood good;

        #region " Util methods"

        /// <summary>
        /// The first call on a record with no creator fills CreatorUser; every later call fills
        /// EditorUser instead, so the creator is never replaced. LastEdit is refreshed on both
        /// paths from the database clock, not the local one.
        /// </summary>
        public void SetCreatorOrEditor()
        {
            if(this.CreatorUser == null)
                this.CreatorUser = AccessMgr.Instance().CurrentUser;
            else
                this.EditorUser = AccessMgr.Instance().CurrentUser;
            this.LastEdit = HBFactory.Instance().GetSQLDateTime();
        }
        #endregion

        #region Properties

        public string Date
        {
            // Builds the text from year, month and day only, so the time part of DocDate is
            // dropped here and supplied separately by Time.
            get { return BehDateTime.CorrectDate(BehDateTime.M2S(DocDate.Year, DocDate.Month, DocDate.Day)); }
        }



        public string Time
        {
            get { return BehDateTime.Time(DocDate); }
        }

        public string FullDateTime
        {
            get { return BehDateTime.M2SDateTime(docDate); }
            // If S2MDateTime throws on a malformed string, the exception is swallowed and docDate
            // keeps its previous value, so the caller sees no error.
            set
            {
                try
                {
                    docDate = BehDateTime.S2MDateTime(value);
                }
                catch (Exception)
                {}
            }
        }

        public DateTime DocDate
        {
            get { return docDate; } 
            set { docDate = value; } 
        }

        public string Dsc
        {
            get { return dsc; }
            set { dsc = value; }
        }
        public DateTime LastEdit
        {
            get { return this.lastEdit; }
            set { this.lastEdit = value; }
        }

        public string LastEditText
        {
            get { return BehDateTime.CorrectDate(BehDateTime.M2S(LastEdit.Year, LastEdit.Month, LastEdit.Day)); }
        }

        public CBaseUser CreatorUser
        {
            get { return creatorUser; }
            set { creatorUser = value; }
        }

        public string CreatorUserName
        {
            // Returns an empty string when no creator is set, so display bindings never receive
            // null.
            get { return(this.CreatorUser != null)? " صادر كننده : " + CreatorUser.Name: ""; }
        }

        public CBaseUser EditorUser
        {
            get { return editorUser; }
            set { editorUser = value; }
        }
        
        public string EditorUserName
        {
            // LastEdit is also refreshed when SetCreatorOrEditor sets the creator, so the date
            // after the dash is the time of its latest call, whichever user field that call
            // filled.
            get { return(this.EditorUser != null)? "  ويرايش كننده : " + EditorUser.Name+"-"+ LastEditText : "";}
        }

        public IGood Good
        {
            get { return good; }
            set { good = value; } 
        }

        public string GoodName
        {
            get { return (this.Good != null)? this.Good.Name : ""; }
        }

        #endregion

        #region " Persistent methodes "

        /// <summary>
        /// Does nothing at this level; Save calls it first, so an override that throws prevents
        /// base.Save from running.
        /// </summary>
        public virtual void Validate()
        {

        }

        public override void Save(DBSession xDbs)
        {
            this.Validate();
            base.Save(xDbs);
        }

        #endregion

        #region ILoggable Members

        public string LogDescription
        {
            get { return ""; }
        }

        public string LogDocDate
        {
            get
            {
                // DateTime.ToString uses the current culture, so the logged text follows the
                // machine's regional settings.
                return DocDate.ToString();
            }
        }

        public int LogDocNo
        {
            get { return ID; }
        }

        public string LogDocTitle
        {
            get { return "آزمايشگاه"; }
        }

        public string LogSystem
        {
            get { return "FLOUR"; }
        }

        #endregion
    }
}
