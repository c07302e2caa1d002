/*
 * Records one wheat consumption report: a number that restarts each year, a date, total
 * consumption for two production lines, per-silo percentage lines tagged "A" or "B", and depot
 * info entries. NewWheatConsumed dates, numbers and stamps a fresh report. Save validates the
 * report and its lines, then creates, fills and saves a new depot info entry with its inventory
 * document, and saves the report, all in one session. Delete removes a report only when no
 * later-dated report exists and none of its inventory documents is finalized.
 */
using System;
using System.Collections.Generic;

using Solvorio.Common;
using Solvorio.Kernel;
using Solvorio.AccessControl;
using Iesi.Collections.Generic;


namespace Solvorio.Flour
{
    public class  CWheatConsumed:CPersistable, ILoggable
    {
        #region Members
        private int docNo;
        private String docDate;
        private ISet<CLineWheatDepoPercent> lineWheatDepoPercents;
        private ISet<CWheatDepoInfoes> wheatDepoInfoes;
        private String dsc;
        private DateTime lastEdit = new System.DateTime(2000, 1, 1);
        private double wheatConsumedAmount1;
        private double wheatConsumedAmount2;
        private CBaseUser creatorUser ;
        private CBaseUser editorUser ;

        #endregion

        #region Properties
        public int DocNo
        {
            get { return this.docNo; }
            set { this.docNo = value; }

        }
        public string DocDate
        {
            get { return this.docDate; }
            set { this.docDate = value; }

        }

        public double WheatConsumedAmountForLine1
        {
            get { return this.wheatConsumedAmount1; }
            set { this.wheatConsumedAmount1 = value; }

        }

        public double WheatConsumedAmountForLine2
        {
            get { return this.wheatConsumedAmount2; }
            set { this.wheatConsumedAmount2 = value; }

        }
        /// <summary>
        /// Created lazily as an empty BindingSet, so reading it never gives null.
        /// </summary>
        public ISet<CLineWheatDepoPercent> LineWheatDepoPercents
        {
            get { return lineWheatDepoPercents != null ?
                    lineWheatDepoPercents :
                    lineWheatDepoPercents = new BindingSet<CLineWheatDepoPercent>(); }
            set { lineWheatDepoPercents = value; }
        }

        /// <summary>
        /// Cached per instance until Validate filters again. Items added to LineWheatDepoPercents
        /// after a read are not shown here before that.
        /// </summary>
        private BindingSet<CLineWheatDepoPercent> _Line1WheatDepoPercents = null;
        public ISet<CLineWheatDepoPercent> Line1WheatDepoPercents
        {
            get
            {
                if (_Line1WheatDepoPercents == null)
                {
                    _Line1WheatDepoPercents = new BindingSet<CLineWheatDepoPercent>();
                    foreach (CLineWheatDepoPercent ln  in LineWheatDepoPercents)
                    {
                        if(ln.ProductionLine.Equals("A"))
                            _Line1WheatDepoPercents.Add(ln);
                    }
                }
                return _Line1WheatDepoPercents;

            }
        }
        private BindingSet<CLineWheatDepoPercent> _Line2WheatDepoPercents = null;
        public ISet<CLineWheatDepoPercent> Line2WheatDepoPercents
        {
            get
            {
                if (_Line2WheatDepoPercents == null)
                {
                    _Line2WheatDepoPercents = new BindingSet<CLineWheatDepoPercent>();
                    foreach (CLineWheatDepoPercent ln in LineWheatDepoPercents)
                    {
                        if (ln.ProductionLine.Equals("B"))
                            _Line2WheatDepoPercents.Add(ln);
                    }
                }
                return _Line2WheatDepoPercents;

            }
        }

        public ISet<CWheatDepoInfoes> WheatDepoInfoes
        {
            get { return wheatDepoInfoes != null ?
                    wheatDepoInfoes :
                    wheatDepoInfoes = new BindingSet<CWheatDepoInfoes>(); }
            set { wheatDepoInfoes = value; }
        }

        public string Dsc
        {
            get { return dsc; }
            set { dsc = value; }
        }

        public DateTime LastEdit
        {
            get { return lastEdit; }
            set { lastEdit = value; }
        }
        /// <summary>
        /// Only the date part of lastEdit is shown, converted through BehDateTime.M2S and
        /// CorrectDate.
        /// </summary>
        public String LastEditText
        { get { return BehDateTime.CorrectDate(BehDateTime.M2S(lastEdit.Year, lastEdit.Month, lastEdit.Day)); } }


        public CBaseUser CreatorUser
        {
            get { return creatorUser; }
            set { creatorUser = value; }
        }
        public string CreatorUserName
        {
            get{
                if (CreatorUser != null)
                    return " صادر كننده : " + CreatorUser.Name;
                    else return "";
                    }
        }

        public CBaseUser EditorUser
        {
            get { return editorUser; }
            set { editorUser = value; }
        }
        public string EditorUserName
        {
            get
            {
                if (EditorUser != null)
                    return "  ويرايش كننده : " + EditorUser.Name + "-" + LastEditText;
                else return "";
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The first call records the creator and later calls record the editor. In both cases
        /// lastEdit takes the time from GetSQLDateTime.
        /// </summary>
        public void SetCreatorOrEditor()
        {
            if (CreatorUser == null)
                CreatorUser = AccessMgr.Instance().CurrentUser;
            else
                EditorUser = AccessMgr.Instance().CurrentUser;

            lastEdit = HBFactory.Instance().GetSQLDateTime();
        }
        
        /// <summary>
        /// The line points back to this report but is not added to LineWheatDepoPercents. It must
        /// be added there for Validate and Save to see it.
        /// </summary>
        public CLineWheatDepoPercent NewLine(string xLine)
        {
            CLineWheatDepoPercent ln = new CLineWheatDepoPercent();
            ln.WheatConsumed = this;
            ln.ProductionLine = xLine;
            // Creating a line on a report with no creator yet makes the current user its creator.
            if (this.CreatorUser == null)
                this.CreatorUser = AccessMgr.Instance().CurrentUser;
            return ln;
        }
        /// <summary>
        /// Linked back to this report without being added to WheatDepoInfoes.
        /// </summary>
        public CWheatDepoInfoes NewDepoInfo()
        {
            CWheatDepoInfoes depoInfo = new CWheatDepoInfoes(); ;
            depoInfo.WheatConsumed = this;
            return depoInfo;
        }

        public static CWheatConsumed NewWheatConsumed()
        {
            CWheatConsumed wheatConsumed = new CWheatConsumed();
            // DocDate must be set before numbering, because GenerateLastDocNo takes the year
            // bounds from DocDate.
            wheatConsumed.DocDate = BehDateTime.M2S(HBFactory.Instance().GetSQLDateTime());
            wheatConsumed.DocNo = wheatConsumed.GenerateLastDocNo();
            wheatConsumed.SetCreatorOrEditor();
            return wheatConsumed;
        }
        /// <summary>
        /// Takes the highest DocNo between the first and last day of DocDate's year and adds one,
        /// or returns 1 when the year has none. Example: a maximum of 41 gives 42.
        /// </summary>
        public int GenerateLastDocNo()
        {
            DBSession dbs = new DBSession();
            Object obj = dbs.Session.CreateQuery(@"select max(DocNo) from CWheatConsumed c
                 where  c.DocDate between :xFirstDay  And  :xLastDay")
                  .SetParameter("xFirstDay", BehDateTime.getFirstDayOfYear(DocDate))
                  .SetParameter("xLastDay", BehDateTime.getLastDayOfYear(DocDate)).UniqueResult();
            dbs.Close();
            if (obj == null)
                return 1;

            return int.Parse(obj.ToString()) + 1;

        }

         /// <summary>
         /// Returns the lines for the given production line from every report, not only this one.
         /// </summary>
         public IList<CLineWheatDepoPercent> GetWheatConsumedForLine(string xLine)
         {
             DBSession dbs = new DBSession();
             IList<CLineWheatDepoPercent> result = dbs.Session.CreateQuery("from CLineWheatDepoPercent c where c.ProductionLine = :xLine ")
                                    .SetString("xLine", xLine).List<CLineWheatDepoPercent>();
             dbs.Close();
             return result;

         }
        /// <summary>
        /// Runs the full save in a new session, committing on success and rolling back before
        /// rethrowing on failure.
        /// </summary>
        public void Save(Dictionary< int, double> xListOfDepo)
        {
            DBSession dbs = new DBSession();
            try
            {
                Save(dbs, xListOfDepo);
                dbs.Commit();
            }
            catch (Exception ex)
            {
                dbs.Rollback();
                throw ex;
            }
        }
        /// <summary>
        /// Callers that pass xDbs own its commit or rollback, which covers every write made through
        /// it here. A line's validation error is rethrown as UIValidateException with an empty
        /// field name and the line's message.
        /// </summary>
        public void Save(DBSession xDbs, Dictionary<int, double> xListOfDepo)
        {
            Validate();
            foreach (CLineWheatDepoPercent depo in LineWheatDepoPercents)
                try
                {
                    depo.Validate();
                }
                catch (Exception ex)
                {
                    throw new UIValidateException("", ex.Message);
                }
            
             // Every save adds a depot-info entry for each silo of xListOfDepo.
             CWheatDepoInfoes depoInfo = NewDepoInfo();
             depoInfo.GenerateDepoInfo(xDbs, xListOfDepo);
             depoInfo.GenerateInvDoc(xDbs);
             depoInfo.Save(xDbs);
             base.Save(xDbs);
        }

         public void Validate()
         {
             if (DocDate == null || DocDate.Trim().Equals(""))
                 throw new UIValidateException("DocDate", "تاريخ  وارد نشده است!");

             if (lineWheatDepoPercents == null || lineWheatDepoPercents.Count == 0)
                 throw new UIValidateException("", "ميزان مصرف هر سيلو تعيين نشده است!");
             // A line with silo percentages must also have a positive total consumption for that
             // line. The per-line sets are filtered afresh, so lines added after a read count.
             _Line1WheatDepoPercents = _Line2WheatDepoPercents = null;
             if (Line1WheatDepoPercents.Count > 0 && WheatConsumedAmountForLine1 <= 0)
                 throw new Exception("ميزان مصرف كل گندم به كيلوگرم براي خط توليد 1 وارد نشده!");
             if (Line2WheatDepoPercents.Count > 0 && WheatConsumedAmountForLine2 <= 0)
                 throw new Exception("ميزان مصرف كل گندم به كيلوگرم براي خط توليد 2 وارد نشده!");
         }

        // Strict rule : only last "Last WheatConsumed" can be deleted
        // Cannot delete anything before or anything after!
         
         public override int Delete()
         {
             DBSession dbs = new DBSession();
             try
             {
                 // Reloads the report by ID with both collections, so the finalized check sees the
                 // stored depot infos. Any failure, including these checks, rolls back and returns
                 // 1 without passing on the message; success returns -1.
                 CWheatConsumed wheatConsumed = GetX(ID);
                 foreach (CWheatDepoInfoes wheatConsumedInfo in wheatConsumed.WheatDepoInfoes)
                 {
                     if (wheatConsumedInfo.InvDocWheat != null)
                     {
                         if (wheatConsumedInfo.InvDocWheat.DocStatus == EDocStatus.FINALIZED)
                             throw new Exception("حواله گندم مربوط تاييد ريالي شده لذا اين گزارش گندم مصرفي قابل حذف نيست");

                     }
                 }

                 if (!IsLastWheatConsumed())
                     throw new Exception("قفط خرين گزارش گندم مصرفي قابل حذف است");
 
                 base.Delete(dbs);
                 dbs.Commit();
                 return -1;
             }
             catch (Exception ex)
             {
                 dbs.Rollback();
                 return 1;
             }
         }
         /// <summary>
         /// True when no report has a DocDate later than this one's, so another report on the same
         /// date does not block deletion. A CException from the query gives false.
         /// </summary>
         public bool IsLastWheatConsumed()
         {
             DBSession dbs = new DBSession();
             try
             {
                 
                  object result = dbs.Session.CreateQuery(@"select wc.ID 
                            from CWheatConsumed wc where wc.DocDate>:xDocDate ")
                                           .SetString("xDocDate", DocDate).SetMaxResults(1).UniqueResult();
                         
                 if (result != null)
                     return false;

                 return true;
             }
             catch (CException cex)
             {
                 return false;
             }
             finally { dbs.Close(); }
            

            
         }

        /// <summary>
        /// Both collections are joined into the same query so they are loaded before the session
        /// closes. DistinctRootEntity folds the rows the joins repeat back into one report.
        /// </summary>
        private CWheatConsumed GetX(int xID)
        {

            DBSession dbs = new DBSession();
            try
            {

                return dbs.Session.CreateQuery(@"from CWheatConsumed wc
                    left join fetch wc.WheatDepoInfoes info
                    left join fetch wc.LineWheatDepoPercents
                    where   wc.ID=:xID")
                                            .SetInt32("xID", xID).SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity)
                                            .SetMaxResults(1).UniqueResult<CWheatConsumed>();
            }
            finally { dbs.Close(); }
        }
        
        
        
        
        
        
        #endregion


        #region ILoggable Members

        public string LogDescription
        {
            get { return ""; }
        }

        public string LogDocDate
        {
            get { return this.DocDate.ToString(); }
        }

        /// <summary>
        /// The log number is the database ID, not DocNo.
        /// </summary>
        public int LogDocNo
        {
            get { return this.ID; }
        }

        public string LogDocTitle
        {
            get { return "توليد حواله انبار گندم"; }
        }

        public string LogSystem
        {
            get { return "FLOUR"; }
        }

        #endregion
    }
}
