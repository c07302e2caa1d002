/*
 * Models a flour production report and the wheat-silo records around it, all persisted through
 * CPersistable and DBSession, with HQL queries. NewFlourProduct stamps the date, the creator and
 * the next yearly document number. Save validates the header and then every item, and in one
 * session rebuilds an inventory receipt that has a flour line and a bran line per item. For wheat
 * use, CWheatDepoInfoes.GenerateDepoInfo works out per-silo weighted averages from the last stored
 * snapshot plus wheat received since then. It also fills running totals that GenerateInvDoc later
 * turns into an outgoing wheat document and a by-product receipt, so GenerateDepoInfo must run
 * first on the same object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Solvorio.Common;
using Iesi.Collections.Generic;
using Solvorio.Inventory;
using Solvorio.AccessControl;
using Solvorio.Kernel;
using Solvorio.Good;

namespace Solvorio.Flour
{
  /// <summary>
  /// Header of a production report: it owns the item set and links to one receipt (InvDoc), which
  /// is created on the first save and refilled on each later save.
  /// </summary>
  public class CFlourProduction : CPersistable, ILoggable
    {
        private int docNo;
        private string docDate;
        private string dsc;

        private CInvDoc invDoc;
        private ISet<CFlourProductionItem> items;
        private CBaseUser creatorUser, editorUser;
       

        #region "PROPERTY"

        public ISet<CFlourProductionItem> Items
        {
            get
            {
                // Lazily creates an empty BindingSet, so the getter never returns null; after the
                // setter assigns null, the next read replaces it with a fresh empty set.
                return items ?? (items = new BindingSet<CFlourProductionItem>());
            }
            set
            {
                items = value;
            }
        }

        public int DocNo
        {
            get { return docNo; }
            set { docNo = value; }
        }
        public string DocDate
        {
            get { return docDate; }
            set { docDate = value; }
        }
        public string Dsc
        {
            get { return dsc; }
            set { dsc = value; }
        }

        public CInvDoc InvDoc
        {
            get { return invDoc; }
            set { invDoc = value; }
        }   
        #endregion
        /// <summary>
        /// Default until SetCreatorOrEditor stamps the server time.
        /// </summary>
        private DateTime lastEdit = new DateTime(2000, 1, 1);

        public DateTime LastEdit
        {
            get { return lastEdit; }
            set { lastEdit = value; }
        }

       

        public string LastEditText
        {
           
            // Only year, month and day reach the formatter, so the time of day is dropped from the
            // editor label.
            get { return BehDateTime.CorrectDate(BehDateTime.M2S(lastEdit.Year, lastEdit.Month, lastEdit.Day, null), null); }
         
        }

        public CBaseUser CreatorUser
        {
            get { return creatorUser; }
            set { creatorUser = value; }
        }
        public string CreatorUserName
        {
            // Empty string when no creator is set, otherwise the fixed label followed by the
            // user's name.
            get { return (CreatorUser != null) ? " صادر كننده : " + CreatorUser.Name : ""; }
        }

        public CBaseUser EditorUser
        {
            get { return editorUser; }
            set { editorUser = value; }
        }

        public string EditorUserName
        {
            // The editor label is followed by a hyphen and LastEditText.
            get { return (EditorUser != null) ? "  ويرايش كننده : " + EditorUser.Name +"-"+ LastEditText: ""; }
        }

        /// <summary>
        /// The first call fills CreatorUser and every later call fills EditorUser, so the creator
        /// stays the first user. Each call re-stamps lastEdit with the database server time.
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
        /// Order matters: DocDate is set before GenerateLastDocNo because the numbering year is
        /// taken from DocDate.
        /// </summary>
        public static  CFlourProduction NewFlourProduct()
        {
            CFlourProduction fp = new CFlourProduction();
            fp.DocDate = BehDateTime.M2S(HBFactory.Instance().GetSQLDateTime(),null);
            fp.SetCreatorOrEditor();
            fp.DocNo = fp.GenerateLastDocNo();
            return fp;
        }
        /// <summary>
        /// Numbering restarts each year: it takes the highest DocNo among documents whose DocDate
        /// falls between the first and last day of this DocDate's year, and adds 1. For example, a
        /// year whose highest number is 41 yields 42, and a year with no documents yields 1. The
        /// bounds are bound as strings, and the query runs in its own session, which is closed
        /// before the result is parsed.
        /// </summary>
        public int GenerateLastDocNo()
        {
            DBSession dbs = new DBSession();

            string hql = @"select max(DocNo) from CFlourProduction c
                 where  c.DocDate between :firstDay  And  :lastDay";

            var result = dbs.Session.CreateQuery(hql)
                .SetString("firstDay", BehDateTime.getFirstDayOfYear(DocDate).ToString())
                .SetString("lastDay", BehDateTime.getLastDayOfYear(DocDate).ToString())
                .UniqueResult();
            dbs.Close();
            if (result == null)
                return 1;
            else
                return int.Parse(result.ToString()) + 1;
        }

        /// <summary>
        /// Sets the back-link but does not put the item into Items; the caller must add it.
        /// </summary>
        public CFlourProductionItem NewItem()
        {
            CFlourProductionItem fpItem = new CFlourProductionItem();
            fpItem.FlourProduction = this;
            // Adding an item to a document with no creator yet makes the current user its creator.
            if (CreatorUser == null)
                CreatorUser = AccessMgr.Instance().CurrentUser;
            return fpItem;
        }

        public override void Save()
        {
            // Header checks run before item checks, so a missing date is reported even when items
            // are also invalid.
            Validate();
            // validations on details...
            foreach (CFlourProductionItem t in Items)
                t.Validate();

            // Validation runs before the session opens, so invalid input never starts a
            // transaction. The receipt is generated before the base save, within one commit;
            // a failure rolls back.
            DBSession dbs = new DBSession();
            try
            {
                GenerateInvDoc(dbs);
                base.Save(dbs);
                dbs.Commit();
            }
            catch
            {
                dbs.Rollback();
                // The original exception is rethrown unchanged after the rollback.
                throw;
            }
        }
    
        /// <summary>
        /// Picks the first flour good, then the first stock holding it, and throws if there is
        /// none. It also sets CInventoryMgr.CurrentStock as a side effect that other inventory code
        /// reads. The receipt is created only once, with a kind loaded by a fixed ID. On every call
        /// the date is resynced and the lines are rebuilt: each item yields two lines, so two items
        /// give four lines. UpToQtyConfirm runs in the caller's session.
        /// </summary>
        public void GenerateInvDoc(DBSession dbs)
        {
            IList<CStock> StocksFlour = null;
            StocksFlour = CInventoryMgr.Instance().GetStocks((IInvGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Flour)[0]);

            if (StocksFlour.Count == 0)
            {
                throw new Exception("انباري براي كالاي آرد تعريف نشده ");
            }
          
            CInventoryMgr.Instance().CurrentStock = StocksFlour[0];
            if (InvDoc == null)
            {
                InvDoc = CInvDoc.New(EInvDocType.Receipt, StocksFlour[0], dbs);
                InvDoc.DocDate = DocDate;
                InvDoc.Comments = " رسيدآرد و  سبوس مرتبط با گزارش آرد توليدي شماره " + DocNo;
                InvDoc.InvDocKind = CPersistable.Get<CInvDocKind>(dbs, 313761);
            }
            // Runs for an existing receipt too, so a changed report date carries over to it.
            InvDoc.DocDate = DocDate;
            // Clearing first keeps repeated saves from piling up duplicate lines.
            InvDoc.Items.Clear();
            foreach (CFlourProductionItem item in Items)
            {
                // The flour line uses the item's own good, and InputQty, Qty and Amount all carry
                // FlourQty in the good's unit.
                CInvDocItem invDocItem = InvDoc.NewItem();
                invDocItem.Good = item.Good;
                invDocItem.Unit = invDocItem.Good.Unit;
                invDocItem.InputQty = item.FlourQty;
                invDocItem.Qty = item.FlourQty;
                invDocItem.Amount = item.FlourQty;
                InvDoc.Items.Add(invDocItem);

                CInvDocItem invDocItemBran = InvDoc.NewItem();
                // The bran line always uses the first good of type Bran, whatever flour good the
                // item has.
                invDocItemBran.Good = (IGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Bran)[0];
                invDocItemBran.Unit = invDocItemBran.Good.Unit;
                invDocItemBran.InputQty = item.BranQty;
                invDocItemBran.Qty = item.BranQty;
                invDocItemBran.Amount = item.BranQty;
                InvDoc.Items.Add(invDocItemBran);
            }
            InvDoc.UpToQtyConfirm(dbs);

        }

        public void Validate()
        {
            
            // A date made only of whitespace counts as missing.
            if (DocDate == null || DocDate.Trim().Equals(""))
                throw new UIValidateException("DocDate", "تاريخ  وارد نشده است!");
       
            // A report with no items is rejected; both errors are filed under the "DocDate" key.
            if (Items.Count == 0)
                throw new UIValidateException("DocDate", "ميزان توليد وارد نشده!");
        }


        /// <summary>
        /// Returns -1 on success and 1 on any failure. Any exception, including the one for a
        /// receipt in status Confirm2, is caught and rolled back and is not rethrown. The status
        /// check reads each item's back-link to this report's InvDoc, so with no items no check
        /// runs.
        /// </summary>
        public override int Delete()
        {
            DBSession dbs = new DBSession();
            try
            {
                CFlourProduction fp = GetX(this.ID);
                foreach (CFlourProductionItem t in Items)
                    if (t.FlourProduction.InvDoc.DocStatus == EDocStatus.Confirm2)
                        throw new Exception("رسيد انبار مربوطه تاييد ريالي شده لذا  قابل حذف نيست");
                base.Delete(dbs);
                dbs.Commit();
      
                return -1;
            }
            catch
            {
                dbs.Rollback();
                return 1;
            }
        }

        /// <summary>
        /// Loads a report with its items fetch-joined in a separate session.
        /// DistinctRootEntityResultTransformer folds the row-per-item result back into one root
        /// object. Any error returns null, and the session is closed in finally.
        /// </summary>
        private CFlourProduction GetX(int xID)
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery(@"from CFlourProduction wc
                    left join fetch wc.Items i
                  
                    where   wc.ID=:xID")
                    .SetInt32("xID", xID)
                    .SetResultTransformer(new NHibernate.Transform.DistinctRootEntityResultTransformer())
                    .SetMaxResults(1)
                    .UniqueResult<CFlourProduction>();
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
        #region ILoggable Members

        public string LogDescription
        {
            get { return ""; }
        }

        public string LogDocDate
        {
            // DocDate is already a string; a null DocDate makes this throw.
            get { return DocDate.ToString(); }
        }

        public int LogDocNo
        {
            // The log number is the persistent ID, not the yearly DocNo.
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

  /// <summary>
  /// One line of a production report: a good with its flour and bran quantities and a
  /// back-reference to its report.
  /// </summary>
  public class CFlourProductionItem : CPersistable
  {
      #region "PROPERTY"

      private double flourQty;
      private double branQty;
      private IGood good;
      private CFlourProduction flourProduction;
     
  
      public double FlourQty
      {
          get { return flourQty; }
          set { flourQty = value; }
      }

      public double BranQty
      {
          get { return branQty; }
          set { branQty = value; }
      }

  
     public IGood Good
      {
          get { return good; }
          set { good = value; }
      }
     public string GoodName
     {
         get { return (Good != null) ? Good.Name : ""; }
     }

     public int GoodID
     {
         get { return (Good != null) ? Good.ID : 0; }
         // Looks the good up through the flour good factory with a filter whose {0} placeholder
         // stands for the entity; reading back gives 0 when no good is set.
         set { Good = (IGood)(CFlourMgr.Instance().FlourGoodFactory.GetBiz("{0}.ID=" + value)); }
     }

     public string GoodCodeText
     {
         get { return Good == null ? "" : Good.Code.ToString(); }
         // The text goes through BehOther.Val before the good is looked up by code.
         set { Good = (IGood)CPersistable.Get(CFlourMgr.Instance().FlourGoodFactory.BizType, "{0}.Code=" + BehOther.Val(value)); }
     }

     public string GoodNameComments
     {
         // The "-comments" suffix appears only when the good's comments are not empty per
         // BehOther.Empty.
         get { return Good == null ? "" : Good.Name + (BehOther.Empty(Good.Comments) ? "" : "-" + Good.Comments); }
     }

     public CFlourProduction FlourProduction
     {
      get { return flourProduction; }
      set { flourProduction = value; }
     }


      #endregion


      #region METHODS
     

      /// <summary>
      /// Builds a report in the same steps as CFlourProduction.NewFlourProduct: date first, then
      /// creator, then the number that depends on the date.
      /// </summary>
      public static CFlourProduction NewFlourProduct()
      {
          CFlourProduction fp = new CFlourProduction();
          fp.DocDate = BehDateTime.M2S(HBFactory.Instance().GetSQLDateTime(), null);
          fp.SetCreatorOrEditor();
          fp.DocNo = fp.GenerateLastDocNo();
          return fp;
      }

      /// <summary>
      /// Needs a good and a nonzero FlourQty; a negative flour amount passes, and BranQty is never
      /// checked, so zero bran is accepted.
      /// </summary>
      public void Validate()
      {
          if (Good == null)
              throw new UIValidateException("DocDate", "نوع آرد  وارد نشده است!");
         
          if (FlourQty == 0)
              throw new UIValidateException("DocDate", "مقدار آرد  وارد نشده است!");
      }

      #endregion

   
  }

  /// <summary>
  /// Per-silo snapshot in a wheat consumption report: the quantity left after consumption, two
  /// averaged percentages, and the outgoing wheat document and by-product receipt generated from
  /// them.
  /// </summary>
  public class CWheatDepoInfoes : CPersistable
  {
    
      private CInvDoc invDocWheat, invDocCulch;
      private CWheatDepo wheatDepo;
      private double qtyAfter, oftMofidAvg, oftNaMofidAvg;
      private CWheatConsumed wheatConsumed;

      public CInvDoc InvDocWheat
      {
          get { return invDocWheat; }
          set { invDocWheat = value; }
      }
      public CInvDoc InvDocCulch
      {
          get { return invDocCulch; }
          set { invDocCulch = value; }
      }
      

      public CWheatDepo WheatDepo
      {
          get { return wheatDepo; }
          set { wheatDepo = value; }
      }

      public double QtyAfter
      {
          get { return qtyAfter; }
          set { qtyAfter = value; }
      }
      public double OftMofidAvg
      {
          get { return oftMofidAvg; }
          // Both percentage setters pass the value through BehOther.ToPecentage, so the stored
          // value may differ from the assigned one.
          set { oftMofidAvg = BehOther.ToPecentage( value); }
      }
      public double OftNaMofidAvg
      {
          get { return oftNaMofidAvg; }
          set { oftNaMofidAvg = BehOther.ToPecentage(value); }
      }

      public CWheatConsumed WheatConsumed
      {
          get { return wheatConsumed; }
          set { wheatConsumed = value; }
      }
       /// <summary>
       /// Returns QtyAfter, both averages and the consumption DocDate of this silo's snapshot on
       /// its latest consumption date; if several share that date, the first row of the list is
       /// used. With no history it returns zeros and a fixed starting date, and on any error it
       /// returns null.
       /// </summary>
       public static  object[] LastInfoForDepo(int xWheatDepoID ) 
        {

            DBSession dbs = new DBSession();
            try
            {
               
                IList   m = dbs.Session.CreateQuery(@"select i.QtyAfter , i.OftMofidAvg, i.OftNaMofidAvg , c.DocDate from CWheatDepoInfoes i
                                                inner join i.WheatConsumed c  where i.WheatDepo.ID = :xWheatDepoID 
                                                and c.DocDate= 
                                               (select max(cc.DocDate) from CWheatDepoInfoes ii inner join  ii.WheatConsumed cc where ii.WheatDepo.ID=:xWheatDepoID)")
                      .SetInt32("xWheatDepoID", xWheatDepoID).List();
                return (m.Count!=0)?(object[])m[0]:new object[] { 0.0, 0.0 , 0.0 , "1392/01/01" };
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
        /// Sums the amount and the two drop values over validated receipts for the silo dated
        /// strictly after xDocDate. An aggregate over no matching rows still returns one row whose
        /// sums are null, which is why callers test element 0 for null rather than the row count.
        /// </summary>
        public static object[] RecivedNewWheatRcvDoc(int xWheatDepoID, string xDocDate)
        {
            DBSession dbs = new DBSession();
            try
            {

                IList m = dbs.Session.CreateQuery(@"select  sum( w.DocAmount)  , sum(EffectiveDrop), sum(w.InEffectiveDrop)
                            from CWheatRcvDoc w where w.Validation=1 and  w.WheatDepo.ID = :xWheatDepoID  and  w.GenericDoc.DocDate > :xDocDate") 
                      .SetInt32("xWheatDepoID", xWheatDepoID).SetString("xDocDate", xDocDate).List();
                return (m.Count != 0) ? (object[])m[0] : new object[] { 0.0, 0.0, 0.0 };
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
        /// Works from FinalQtyAfter and Estehsalat as filled by GenerateDepoInfo, and does nothing
        /// when FinalQtyAfter is zero or less.
        /// </summary>
        public void GenerateInvDoc(DBSession dbs)
        {
            IGood Wheat = (IGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Wheat)[0];

            if (FinalQtyAfter>0)
            {   

            IList <CStock > Stocks; CStock stock  ;
            CInvDocItem invVoucherItemWheat;
            CInvDocItem invVoucherItemCulch;

           
            try
            {

                Stocks = CInventoryMgr.Instance().GetStocks((IInvGood)Wheat);

                if (Stocks.Count == 0)
                {
                    throw new Exception("انباري براي كالاي  گندم تعريف نشده! ");
                }
                stock = Stocks[0];
                CInventoryMgr.Instance().CurrentStock = stock;           
         
                // A missing document, or a new one without a stock, is created on the first wheat
                // stock. A new one that already has a stock is recreated on that stock, and a
                // persisted one is kept.
                if (InvDocWheat == null  || InvDocWheat.IsNew && InvDocWheat.Stock == null)
                    InvDocWheat = CInvDoc.New(EInvDocType.OUT, stock, dbs);
                else if (InvDocWheat.IsNew)
                    InvDocWheat = CInvDoc.New(EInvDocType.OUT, InvDocWheat.Stock, dbs);
                
                InvDocWheat.DocDate = WheatConsumed.DocDate;
                InvDocWheat.Items.Clear();
                // A persisted document is dropped back to draft before its single line is rebuilt
                // and it is confirmed again.
                if (!InvDocWheat.IsNew)
                    InvDocWheat.DownToDraft(dbs);
                invVoucherItemWheat = InvDocWheat.NewItem();
                invVoucherItemWheat.Good = Wheat;
                invVoucherItemWheat.UnitID = Wheat.Unit.ID;
                invVoucherItemWheat.InputQty = FinalQtyAfter;
                invVoucherItemWheat.Qty = FinalQtyAfter;
                InvDocWheat.Comments = " حواله گندم مرتبط با گزارش مصرفي شماره " + WheatConsumed.DocNo;
                InvDocWheat.InvDocKindID = CFlourMgr.Instance().GetWheatOUTInvDocKindID();
                invVoucherItemWheat.Amount = FinalQtyAfter;
                InvDocWheat.Items.Add(invVoucherItemWheat);
                
                InvDocWheat.UpToQtyConfirm(dbs);
                // Marked as a system object only after UpToQtyConfirm has succeeded.
                InvDocWheat.IsSystemObj = true;
                // The by-product receipt is created once, on the same stock as the wheat document.
                if (InvDocCulch == null)
                    InvDocCulch = CInvDoc.New(EInvDocType.Receipt, InvDocWheat.Stock, dbs);
                InvDocCulch.DocDate = WheatConsumed.DocDate;
                InvDocCulch.Items.Clear();
                if (!InvDocCulch.IsNew)
                    InvDocCulch.DownToDraft(dbs);
                invVoucherItemCulch = InvDocCulch.NewItem();
                invVoucherItemCulch.Good = (IGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Culch)[0];
                // The by-product line uses the wheat's unit.
                invVoucherItemCulch.UnitID = Wheat.Unit.ID;
                // Estehsalat is rounded to whole units, so 123.6 becomes 124.
                invVoucherItemCulch.InputQty = Math.Round(Estehsalat);
                invVoucherItemCulch.Qty = Math.Round(Estehsalat);
                InvDocCulch.Comments = " رسيد انبار استحصالات  گندم مرتبط با گزارش مصرفي شماره " + WheatConsumed.DocNo;
                InvDocCulch.InvDocKindID = CFlourMgr.Instance().GetFlourINInvDocKindID();
                invVoucherItemCulch.Amount = Math.Round(Estehsalat);
                InvDocCulch.Items.Add(invVoucherItemCulch);
                InvDocCulch.UpToQtyConfirm(dbs);
                InvDocCulch.IsSystemObj = true;
               
                
            }
            catch (Exception ex)
            {
                // The wrapped exception keeps only the inner message, not its type.
                throw new Exception("توليد پيش نويس رسيد انبار استحصالات  با خطا مواجه شد! علت خطا: " + ex.Message);
            }

            }
        }

        /// <summary>
        /// Running totals shared between GenerateDepoInfo and GenerateInvDoc; nothing here resets
        /// them, so each call adds to the totals left by earlier calls.
        /// </summary>
        private double FinalQtyAfter=0, GandomPakNashodeOfteMofid=0,  NewAvgOftNaMofid=0, Estehsalat=0    ;
        /// <summary>
        /// xListOfDepo maps silo IDs to the net quantity taken from each. For each silo, the last
        /// snapshot is combined with receipts since its date as quantity-weighted averages. For
        /// example, 1000 at 2 plus 500 at 5 gives (2000+2500)/1500 = 3. A silo with no new receipts
        /// throws with the silo's name, which stops the whole run.
        /// </summary>
        public void GenerateDepoInfo(DBSession xDbs, Dictionary<int,double> xListOfDepo  )
        {

            IList lastInfoDepo = null;
            IList recivedNewDoc = null;
            double NewAvgOftMofid = 0,  NewOftDor=0;
            double sumQtyAfter;
            foreach (int xIDDepo in xListOfDepo.Keys )
            {
                lastInfoDepo = LastInfoForDepo(xIDDepo);
                // When the history lookup failed, an empty string is passed as the date bound.
                recivedNewDoc = RecivedNewWheatRcvDoc(xIDDepo, (lastInfoDepo!=null) ?lastInfoDepo[3].ToString():"");
                CWheatDepo depo = (CWheatDepo)CPersistable.Get(typeof(CWheatDepo), xIDDepo);
                
                if (recivedNewDoc[0]==null)
                    throw new Exception ( "گندم جديدي وارد سيلوي- "+depo.Name+ "-   نشده لذا گزارش مصرف گندم ايجاد نشد  !");
                if (recivedNewDoc[0] != null)
                {
                    // The first silo fills this object; once this object is in the report's set,
                    // later silos get a fresh snapshot from NewDepoInfo.
                    CWheatDepoInfoes info = wheatConsumed.WheatDepoInfoes.Contains(this) ? wheatConsumed.NewDepoInfo() : this;
                    double lastUsable = (double.Parse((double.Parse(lastInfoDepo[0].ToString()) * double.Parse(lastInfoDepo[1].ToString())).ToString()));
                    double receivedUsable = (double.Parse(recivedNewDoc[0].ToString()) * double.Parse(recivedNewDoc[1].ToString()));

                    double lastQty = double.Parse(lastInfoDepo[0].ToString());
                    double receivedQty = double.Parse(recivedNewDoc[0].ToString());
                    // Weighted average of the first percentage over the old stock and the new
                    // receipts.
                    NewAvgOftMofid = (lastUsable + receivedUsable) / (lastQty + receivedQty); ;

                    //Calculate new  NewAvgOftNaMofid

                    NewAvgOftNaMofid = (double.Parse((double.Parse(lastInfoDepo[0].ToString()) * double.Parse(lastInfoDepo[2].ToString())).ToString()) +
                                        double.Parse((double.Parse(recivedNewDoc[0].ToString()) * double.Parse(recivedNewDoc[2].ToString())).ToString()))
                                      / (double.Parse((double.Parse(lastInfoDepo[0].ToString()) + double.Parse(recivedNewDoc[0].ToString())).ToString()));


                    NewOftDor = (102 - NewAvgOftMofid - NewAvgOftNaMofid);
                    // The net quantity is scaled up to a gross take. With averages 3 and 1,
                    // NewOftDor is 98, so 980 taken gives 980 / 0.98 = 1000.
                    GandomPakNashodeOfteMofid = (xListOfDepo[xIDDepo]) / (NewOftDor / 100);
                    // Calculate  new sumQtyAfter

                    sumQtyAfter = (double.Parse((double.Parse(lastInfoDepo[0].ToString()) + double.Parse(recivedNewDoc[0].ToString())).ToString())) - (GandomPakNashodeOfteMofid);
                    info.QtyAfter =Math.Round ( sumQtyAfter);
                    // FinalQtyAfter adds the rounded gross take per silo, while Estehsalat below
                    // adds unrounded values and is rounded only when the receipt is built.
                    FinalQtyAfter += Math.Round( GandomPakNashodeOfteMofid);
                    // The by-product is the unusable share of the gross wheat taken, over all silos.
                    Estehsalat += GandomPakNashodeOfteMofid * NewAvgOftNaMofid / 100;
                    info.OftMofidAvg = NewAvgOftMofid;
                    info.OftNaMofidAvg = NewAvgOftNaMofid; 
                    // Generate objInfoDepo
                    info.WheatDepo = (CWheatDepo)CPersistable.Get(typeof(CWheatDepo), xIDDepo);
                    WheatConsumed = wheatConsumed;
                    wheatConsumed.WheatDepoInfoes.Add(info);


                }


            }
            
           


        }

  }
    /// <summary>
    /// One production line's share of a silo in a wheat consumption report.
    /// </summary>
    public class CLineWheatDepoPercent : CPersistable
    {
        private string productionLine;
        private CWheatDepo wheatDepo;
        private double percentage;
        private CWheatConsumed wheatConsumed;

     
        public string ProductionLine
        {
            get { return productionLine; }
            set { productionLine = value; }
        }

        public CWheatDepo WheatDepo
        {
            get { return wheatDepo; }
            set { wheatDepo = value; }
        }
        public string WheatDepoName
        {
            get { return (WheatDepo != null) ? WheatDepo.Name : ""; }
        }
        public int WheatDepoID
        {
            get { return (WheatDepo != null) ? WheatDepo.ID : 0; }
            // Setting the ID loads the silo entity for that ID.
            set { WheatDepo = (CWheatDepo)CPersistable.Get(typeof(CWheatDepo), value); }
        }
       public double Percentage
        {
            get { return percentage; }
            set { percentage = value; }
        }

       public CWheatConsumed WheatConsumed
       {
           get { return wheatConsumed; }
           set { wheatConsumed = value; }
       }


       /// <summary>
       /// Requires a silo and a positive percentage, both checked with plain Exception; values
       /// above 100 are clamped to 100 rather than rejected, so Validate can change the object.
       /// </summary>
       public void Validate()
        {
            if (WheatDepo == null)
                throw new Exception("سيلو مشخص نشده!");
            if (Percentage<=0)
                throw new Exception ("ميزان درصد مصرف گندم وارد نشده!");
            if (Percentage >100)
                Percentage=100;
        }
    }
}
