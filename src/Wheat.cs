  /*
   * Holds wheat quality analyses, bag receipts and truck cargo records, each persisted through
   * DBSession objects that are committed or rolled back. CWheatRcvAnalysis is tied to an incoming
   * cargo and numbered within the current Shamsi year. When saved from the lab, it compares its
   * measurements with the lab limits in force today and writes the resulting acceptance status
   * onto that cargo. CWheatWalsAnalysis is a cargo-free analysis with its own required fields.
   * CBagInvDoc saves a bag receipt by first rebuilding a one-item adjustment inventory document,
   * and CCargo moves a truck through Queue, Entered and Exit and answers by query whether
   * weighings, receipt documents, port permits or analyses exist for it.
   */
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Solvorio.Common;
  using Solvorio.Inventory;
  using Solvorio.Kernel;
  using Solvorio.Sale;
  using Solvorio.SaleCommon;
  using Solvorio.SaleGood;
  using Solvorio.AccessControl;
  using Solvorio.WheatSupplier;
  using Solvorio.Good;
  using Solvorio.Tree;
using Solvorio.Resource;
    
  namespace Solvorio.Flour
  {

      #region  CWheatRcvAnalysis

      /// <summary>
      /// Analyses are looked up by cargo ID through getWheatRcvAnalysis, which falls back to an
      /// unsaved one from New. SaveFromQuantityControl and SaveFromLab each validate and persist it
      /// in a session of their own.
      /// </summary>
      public class CWheatRcvAnalysis : CWheatAnalysis 
      {

          /// <summary>
          /// Cargo this analysis belongs to; SaveFromLab assigns a cargo status only when this is
          /// set.
          /// </summary>
          private CInComingCargo inComingCargo = null;
          /// <summary>
          /// Assigned by New from GenerateLastNo, so the sequence starts again at 1 in each Shamsi
          /// year.
          /// </summary>
          private int docNo;
          private string misc1;
          private string misc2;
        
          /// <summary>
          /// The measurement fields below are written only through setters that pass the value
          /// through BehOther.ToPecentage, and SaveFromLab compares each with the matching
          /// CDefWheatLab limit.
          /// </summary>
          private double danehShekaste;  //درصدومق فندوك هاي شكسته 
          private double danehSenZadeh;//درصدومق فندوك هاي سن زده
          private double danehJavanehZadeh;//درصدومق فندوك هاي جوانه زده
          private double danehHasharehZadeh;  //درصدومق فندوك هاي حشره زده
          private double otherGrains;//درصدومق ساير غلات
          private double danehChangedColor;  //درصدومق فندوك هاي تغيير رنگ يافته
          private double danehKapakZadeh;//درصدومق فندوك هاي كپك زده
          private double danehNamtedZadeh;//درصدومق فندوك هاي نمطه زده
          private double danehSiahakZadeh;//درصدومق فندوك هاي سياهك زده
          private double tokhmAlafSarshekafte;//درصدومق تخمهاي علف هرز سالم
          private double danehGarmaDideh;//درصدومق فندوك هاي گرما ديده
          private double argot;   //درصدومق آرگوت
          /// <summary>
          /// When true, SaveFromLab chooses REJECT before it checks any limit.
          /// </summary>
          private bool  hasFouzarioum;//فوزاريوم وجود دارد
          /// <summary>
          /// When true, SaveFromLab sets PENDING even if every measurement is within its limits.
          /// </summary>
          private bool  hasHasharatZendeh;    
  
  
          #region  Wheat   screen properties
          //properties for wheat recieve screen            


          private EWheatType1 wheatType1;
          /// <summary>
          /// Each of the six type fields is driven either by its WheatTypeN property or by its
          /// paired Is* booleans. A new object starts with all of them at 0, which ValidateForLab
          /// rejects for types 1, 2 and 4.
          /// </summary>
          private EWheatType2 wheatType2;
          private EWheatType3 wheatType3;
          private EWheatType4 wheatType4;
          private EWheatType5 wheatType5;
          private EWheatType6 wheatType6;
        
          
          // properties for inComingCargo fields
          
          public int CargoDocNo     {       
              // The Cargo* properties read through to the linked cargo for display and return 0 or
              // an empty string while no cargo is linked.
              get {return InComingCargo == null ? 0 : InComingCargo.DocNo;  }
          }
         public string CargoBarNameh
         {
             get { return inComingCargo == null ? "" : inComingCargo.BarNameh; }
         }
         
         public double CargoWeight
         {
             get
             {
                 return inComingCargo == null ? 0 : inComingCargo.CargoWeight;
             }
         }
         
         public string CargoDriverName
         {
             get
             {
                 return inComingCargo == null ? "" : inComingCargo.DriverName;
             }
         }
         
         public string CargoTruckNumber
         {
             get
             {
                 return inComingCargo == null ? "" : inComingCargo.TruckNumber;
             }
         }
         
         public string CargoWheatDocNo
         {
             get
             {
                 return inComingCargo == null ? "" : inComingCargo.WheatDocNo;
             }
         }
         
         public string CargoPortSource
         {
             get
             {
                 return inComingCargo == null ? "" : inComingCargo.PortSourceName;
             }
         }

         public string CargoWheatSupplier
         {
             get
             {
                 // Reads the supplier through the cargo's WheatDoc, one level deeper than the
                 // other Cargo* properties.
                 return inComingCargo == null ? "" : inComingCargo.WheatDoc.WheatSupplierName;
             }
         }

          public CInComingCargo InComingCargo
          {
              get{  return inComingCargo;  }
              set {inComingCargo = value;}
          }
          
        


          
          public string EffectiveDocDate
          {
              get
              {
                  // An unsaved analysis has no date of its own yet, so it shows the cargo's
                  // FullDateTime, or an empty string without a cargo; once saved, it shows its own
                  // FullDateTime.
                  return IsNew ? (inComingCargo == null ? "" : inComingCargo.FullDateTime) : FullDateTime;
              }
          }
          
          

          public int DocNo
          {
              get { return docNo; }
              set { docNo = value; }
          }

          ///////////////////////////////////////Wheat one of attribute 
          public bool IsDakheli         {   get{ return wheatType1 == EWheatType1.DAKHELI;}
                // Each Is* group shares one field, so the members act like radio buttons:
                // assigning true overwrites the group's field, and assigning false is ignored and
                // never clears it. For example, IsDakheli = true followed by IsKhareji = true
                // leaves IsDakheli false.
                set{ if (value) wheatType1 = EWheatType1.DAKHELI;}}
          public bool IsKhareji       {  get{ return wheatType1 == EWheatType1.KHAREJI;}
                set{ if (value) wheatType1 = EWheatType1.KHAREJI;} }
          public bool  IsDerom               { get {  return wheatType2 == EWheatType2.DEROUM;}
                set{ if (value) wheatType2 = EWheatType2.DEROUM;}}
          public bool  IsSakht       {  get {  return wheatType2 == EWheatType2.SAKHT;}
                set{ if (value) wheatType2 = EWheatType2.SAKHT;}}
          public bool  IsNarm   {get{  return wheatType2 == EWheatType2.NARM;}
                set{ if (value) wheatType2 = EWheatType2.NARM;}}
          public bool  IsShishee { get { return wheatType3 == EWheatType3.SHISHEIE;}
                set{ if (value) wheatType3 = EWheatType3.SHISHEIE;}}
          public bool  IsArdi  { get { return wheatType3 == EWheatType3.ARDI;}
                set{ if (value) wheatType3 = EWheatType3.ARDI;}}
          public bool  IsGHermez  {get {return wheatType4 == EWheatType4.GHERMEZ;}
                set{ if (value) wheatType4 = EWheatType4.GHERMEZ;}}
          public bool  IsSefid {  get {  return wheatType4 == EWheatType4.SEFID;}
                set{ if (value) wheatType4 = EWheatType4.SEFID;}}
          public bool  IsBahareh {get {  return wheatType5 == EWheatType5.BAHAREH;}
                set{ if (value) wheatType5 = EWheatType5.BAHAREH;}}
          public bool  IsPaeezeh { get {  return wheatType5 == EWheatType5.PAEEZEH;}
                set{ if (value) wheatType5 = EWheatType5.PAEEZEH;}}
          public bool  IsDeimi        {get { return wheatType6 == EWheatType6.DEYM;}
                set{ if (value) wheatType6 = EWheatType6.DEYM;}}
          public bool  IsAbi        { get { return wheatType6 == EWheatType6.ABI;}
                set{ if (value) wheatType6 = EWheatType6.ABI;}}

          public string Misc1
          {
              get { return misc1; }
              set { misc1 = value; }
          }

          public string Misc2
          {
              get { return misc2; }
              set { misc2 = value; }
          }
         //////////////////////////////////////
          
          public double DanehShekaste       {
              get{ return danehShekaste;}
              // The getter returns the value after BehOther.ToPecentage has processed it, not the
              // raw assigned number; the same holds for every measurement setter below.
              set{ danehShekaste =  BehOther.ToPecentage(value);}}
          public double   DanehSenZadeh      {
              get{ return danehSenZadeh;}
              set{ danehSenZadeh =  BehOther.ToPecentage(value);}}
          public double DanehJavanehZadeh     {
              get{ return danehJavanehZadeh;}
              set{ danehJavanehZadeh =  BehOther.ToPecentage(value);}}
          public double DanehHasharehZadeh      {
              get{ return  danehHasharehZadeh;}
              set{  danehHasharehZadeh =  BehOther.ToPecentage(value);}}
          public double OtherGrains        {
              get{ return otherGrains;}
              set{ otherGrains =  BehOther.ToPecentage(value);}}
          public double DanehChangedColor//درصدومق فندوك هاي تغيير رنگ يافته
          {
              get { return danehChangedColor; }
              set { danehChangedColor = BehOther.ToPecentage(value); }
          }
          
          
          public double DanehKapakZadeh//درصدومق فندوك هاي كپك زده
          {
              get { return danehKapakZadeh; }
              set { danehKapakZadeh = BehOther.ToPecentage(value); }
          }
          
          public double DanehNamtedZadeh//درصدومق فندوك هاي نمطه زده
          {
              get { return danehNamtedZadeh; }
              set { danehNamtedZadeh = BehOther.ToPecentage(value); }
          }
          
          public double DanehSiahakZadeh//درصدومق فندوك هاي سياهك زده
          {
              get { return danehSiahakZadeh; }
              set { danehSiahakZadeh = BehOther.ToPecentage(value); }
          }
          
          public double TokhmAlafSarshekafte//درصدومق تخمهاي علف هرز سالم
          {
              get { return tokhmAlafSarshekafte; }
              set { tokhmAlafSarshekafte = BehOther.ToPecentage(value); }
          }
          
          public double DanehGarmaDideh//درصدومق فندوك هاي گرما ديده
          {
              get { return danehGarmaDideh; }
              set { danehGarmaDideh = BehOther.ToPecentage(value); }
          }

          public double Argot//درصدومق آرگوت
          {
              get { return argot; }
              set { argot = BehOther.ToPecentage(value); }
          }
          
          public bool HasFouzarioum//فوزاريوم وجود دارد
          {
              get { return hasFouzarioum; }
              set { hasFouzarioum = value; }
          }

          public bool HasHasharatZendeh //حشرات زنده وجود دارد
          {
              get { return hasHasharatZendeh; }
              set { hasHasharatZendeh = value;}
          }
        
        
        
          #endregion

  
          
          /// <summary>
          /// These give direct enum access to the fields behind the Is* booleans and, unlike them,
          /// can assign any value, including 0.
          /// </summary>
          public EWheatType1 WheatType1
          {
              get { return wheatType1; }
              set { wheatType1 = value; }
          }
          public EWheatType2 WheatType2
          {
              get { return wheatType2; }
              set { wheatType2 = value; }
          }
          public EWheatType3 WheatType3
          {
              get { return wheatType3; }
              set { wheatType3 = value; }
          }
          public EWheatType4 WheatType4
          {
              get { return wheatType4; }
              set { wheatType4 = value; }
          }
          public EWheatType5 WheatType5
          {
              get { return wheatType5; }
              set { wheatType5 = value; }
          }
          public EWheatType6 WheatType6
          {
              get { return wheatType6; }
              set { wheatType6 = value; }
          }

          //for status of wheatrcv analysis  
          public ECargoMgntStatus CargoMgnStatus
          {
              // The status is stored on the linked cargo, not on the analysis; SaveFromLab writes
              // it there.
              get{ return InComingCargo.CargoMgnStatus;}
          }
          public string CargoMgnStatusTitle
          {
              // Idle analyses show a dash instead of the cargo status title.
              get { return IsIdle ? "-" : CFlourMgr.GetFarsiTitle(typeof(ECargoMgntStatus), (int)CargoMgnStatus); }
          }

          /// <summary>
          /// Takes the largest DocNo among analyses dated from the first day of the current Shamsi
          /// year through the first day of the next, with both bounds inclusive, and adds one. For
          /// example, a maximum of 41 gives 42, and an empty window gives 1. The window is built
          /// from ShamsiToday.
          /// </summary>
          public int GenerateLastNo()
          {
              DBSession dbs = new DBSession();
              string xdate = BehDateTime.M2S(this.Date);
              object maxno = dbs.Session.CreateQuery("select max(c.DocNo) from "
                               + " CWheatRcvAnalysis c " +
                               " where " +
                                         "c.DocDate>= :xdate1 " +
                                         " And " +
                                         "c.DocDate<= :xdate2"
                                        ).SetDateTime("xdate1", BehDateTime.S2M(BehDateTime.getFirstDayOfYear(BehDateTime.ShamsiToday()))
                                        ).SetDateTime("xdate2", BehDateTime.S2M(BehDateTime.getFirstDayOfNextYear(BehDateTime.ShamsiToday()))
                                        ).UniqueResult();
              // The aggregate comes back null when no row falls in the window, and that case
              // yields 1.
              dbs.Close();
              if (maxno == null)
                  return 1;
              return int.Parse(maxno.ToString()) + 1;
              
          }

          /// <summary>
          /// Returns the stored analysis for the cargo, or else a new unsaved one from New, which
          /// throws when no cargo has this ID. The new object is not saved here.
          /// </summary>
          public static CWheatRcvAnalysis getWheatRcvAnalysis(int cargoID)
          {
              CWheatRcvAnalysis wheatRcvAnalysis = Get<CWheatRcvAnalysis>("{0}.InComingCargo.ID=" + cargoID);
              if (wheatRcvAnalysis == null)
                  wheatRcvAnalysis = CWheatRcvAnalysis.New(cargoID);
              return wheatRcvAnalysis;
          }

          /// <summary>
          /// Builds an unsaved analysis. The cargo must exist, DocDate comes from the database
          /// server clock, DocNo comes from GenerateLastNo, and Good is the first Wheat good that
          /// CFlourMgr returns.
          /// </summary>
          public static CWheatRcvAnalysis New(int cargoID)
          {
              CWheatRcvAnalysis wheatRcvAnalysis = new CWheatRcvAnalysis();
              wheatRcvAnalysis.InComingCargo = CPersistable.Get<CInComingCargo>("{0}.ID=" + cargoID);
              if (wheatRcvAnalysis.InComingCargo == null) 
                  throw new System.Exception("Cargo ID is invalid");
              wheatRcvAnalysis.DocDate = HBFactory.Instance().GetSQLDateTime();
              wheatRcvAnalysis.docNo = wheatRcvAnalysis.GenerateLastNo();
              wheatRcvAnalysis.Good = (IGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Wheat)[0];
              return wheatRcvAnalysis;
          }

          /// <summary>
          /// Validation and Save share one session; any failure rolls it back before the exception
          /// is rethrown to the caller.
          /// </summary>
          public  void SaveFromQuantityControl()
          {
              DBSession dbs = new DBSession();
              try
              {
                  ValidateForQuantityControl();
                  Save(dbs);
                  dbs.Commit();
              }
              catch (System.Exception ex)
              {
                  dbs.Rollback(); throw ex;
              }
          }

          /// <summary>
          /// Sets the cargo status from the lab limits, then validates and saves in one session.
          /// Without a linked cargo, the status step is skipped and only validation and saving run.
          /// </summary>
          public void SaveFromLab()
          {
              DBSession dbs = new DBSession();
              try
              {

                  // SET WheatCargoCondition
                  if (this.InComingCargo != null)         
                  {
                      // Limits are looked up for today's Shamsi date, not the analysis date. If no
                      // limits are found, the save stops with an exception before anything is
                      // written.
                      CDefWheatLab oCDefWheatLab =  CDefWheatLab.GetEffectiveSetting( BehDateTime.ShamsiToday());

                      if (oCDefWheatLab == null)                       throw new System.Exception("پارامترهاي آزمايشگاه تعريف نشده!");

                      // The decision runs in this order. Fusarium gives REJECT. Otherwise, any
                      // measurement above its maximum, HectoLitre, Gluten or WheatIndex below its
                      // minimum, or live insects gives PENDING. Anything else gives ACCEPT. For
                      // example, with a DanehShekaste limit of 2, a value of 3 gives PENDING,
                      // while exactly 2 passes because the comparison is strict.
                      if (this.hasFouzarioum )                       this.InComingCargo.CargoMgnStatus = ECargoMgntStatus.REJECT;
                      else if //مقايسه با حداقل و حداكثر پذيرش
                      (
                              DanehShekaste > oCDefWheatLab.DanehShekaste
                          || DanehSenZadeh > oCDefWheatLab.DanehSenZadeh
                          || DanehJavanehZadeh > oCDefWheatLab.DanehJavanehZadeh
                          || DanehHasharehZadeh > oCDefWheatLab.DanehHasharehZadeh
                          || OtherGrains > oCDefWheatLab.OtherGrains
                          || DanehChangedColor > oCDefWheatLab.DanehChangedColor
                          || DanehKapakZadeh > oCDefWheatLab.DanehKapakZadeh
                          || DanehNamtedZadeh > oCDefWheatLab.DanehNamtedZadeh
                          || DanehSiahakZadeh > oCDefWheatLab.DanehSiahakZadeh
                          || TokhmAlafSarshekafte > oCDefWheatLab.TokhmAlafSarshekafte
                          || DanehGarmaDideh > oCDefWheatLab.DanehGarmaDideh
                          || OftMofidAsli > oCDefWheatLab.OftMofidAsli
                          || OftNaMofid > oCDefWheatLab.OftNaMofid                              
                          || Argot > oCDefWheatLab.Argot
                          || Humidity > oCDefWheatLab.Humidity
                          || HectoLitre < oCDefWheatLab.HectoLitre                              
                          || Gluten < oCDefWheatLab.Gluten
                          || WheatIndex < oCDefWheatLab.WheatIndex
                          || HasHasharatZendeh
                      ) this.InComingCargo.CargoMgnStatus = ECargoMgntStatus.PENDING;
                      else this.InComingCargo.CargoMgnStatus = ECargoMgntStatus.ACCEPT;
                  }
          
                  // Validation runs after the status is assigned. When it throws, the session is
                  // rolled back, but the cargo object in memory keeps the status just set.
                  ValidateForLab();    
                  
                  
                  Save(dbs);
                  dbs.Commit();
              }
              catch (System.Exception ex)
              {
                  dbs.Rollback(); throw ex;
              }
          }

          public void ValidateForQuantityControl()
          {
              
          }

          /// <summary>
          /// Requires types 1, 2 and 4 to have a nonzero value; types 3, 5 and 6 may stay at 0.
          /// </summary>
          public void ValidateForLab()
          {
              if ((wheatType1 == 0 || wheatType2 == 0)                    || (wheatType4 == 0))                 
                  throw new System.Exception(
                       "لطفاً "
                       + " انواع گندم داخلي/خارجي و نرم/سخت/دوروم و قرمز/سفيد"
                       + " مشخص شود");
          }

      }

      #endregion

      #region CWheatWalsAnalysis

      /// <summary>
      /// Identified by production line and analysis stage instead of a cargo. New gives it a
      /// server-clock DocDate and the first Wheat good, but no DocNo.
      /// </summary>
      public class CWheatWalsAnalysis : CWheatAnalysis
      {
          private string productionLine; // خط توليد

          public string ProductionLine
          {
              get {return productionLine;}
              set {productionLine = value;}
          }
      
          private EWheatAnalysisStage wheatAnalysisStage;
          public EWheatAnalysisStage WheatAnalysisStage
          {
              get { return wheatAnalysisStage; }
              set { wheatAnalysisStage = value; }
          }

          public string WheatAnalysisStageTitle
          {
              get { return CFlourMgr.GetFarsiWheatAnalysisStage((int)WheatAnalysisStage); ;}
          }

          public static CWheatWalsAnalysis New()
          {
              CWheatWalsAnalysis wheatWalsAnalysis = new CWheatWalsAnalysis();
              wheatWalsAnalysis.DocDate = HBFactory.Instance().GetSQLDateTime();
              wheatWalsAnalysis.Good = (IGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Wheat)[0];
              return wheatWalsAnalysis;
          }

          /// <summary>
          /// The checks run in order and the first failure throws, so one message is shown per
          /// attempt. Zero counts as not entered, so a Humidity, Gluten or WheatIndex of exactly 0
          /// is refused.
          /// </summary>
          public override void Validate()
          {
              if (BehOther.Empty(ProductionLine))        throw new System.Exception("لطفا خط توليد را انتخاب كنيد");
              if (WheatAnalysisStage == 0)               throw new System.Exception("لطفا محل آزمايش را انتخاب كنيد");
              if (Humidity == 0)                         throw new System.Exception("لطفا ميزان رطوبت را وارد كنيد");
              if (Gluten == 0)                           throw new System.Exception("لطفا ميزان گلوتن را وارد كنيد");
              if (WheatIndex == 0)                       throw new System.Exception("لطفا ميزان ايندكس را وارد كنيد");
          }
      }
  
      #endregion


     #region CBagInvDoc
      
     /// <summary>
     /// A bag receipt that owns a CInvDoc: saving rebuilds that inventory document from BagGood and
     /// GunyCount, and Delete removes both records.
     /// </summary>
     public class   CBagInvDoc : CPersistable, ILoggable 
     {

         /// <summary>
         /// Shamsi date string, copied into the inventory document's DocDate and returned as the
         /// log date.
         /// </summary>
         private string date;   // تاريخ به شمسي رسيد كيسه
         private IGood bagGood;  // كالاي كيسه
         private int gunyCount; //تعداد كالاي كيسه
         private string comments;  //توضيحات
         /// <summary>
         /// Inventory document regenerated on every save, and deleted along with the receipt.
         /// </summary>
         private CInvDoc invDoc;  //حواله  انبار

         public string Date
           {
               get { return date; }
               set { date = value; }
           }
          public IGood BagGood
           {
               get { return bagGood; }
               set { bagGood = value; }
           }
          public int GunyCount
           {
               get { return gunyCount; }
               set { gunyCount = value; }
           }
          public string Comments
           {
               get { return comments; }
               set { comments = value; }
           }
          public CInvDoc InvDoc
          {
              get { return invDoc; }
              set { invDoc = value; }
          }
          
          public string BagGoodName
          {
              get { return BagGood == null ? null : BagGood.Name; }
          }
         

         /// <summary>
         /// No rollback is needed here, because Save(DBSession) already rolls the session back
         /// before it rethrows.
         /// </summary>
         public override  void Save()
         {
             DBSession dbs = new DBSession();
             Save(dbs);
             dbs.Commit();
         }

         /// <summary>
         /// Logging is suspended around generating the inventory document and the base save, and
         /// the finally block resumes it whether or not they fail. On failure, this rolls back the
         /// session it was given, even one a caller passed in, and rethrows with the receipt prefix
         /// added to the message.
         /// </summary>
         public override void Save(DBSession xDbs)
         {
             try
             {
                 Log.SuspendLogging();
                 GenerateInvDoc(xDbs);
                 base.Save(xDbs); Log.ResumeLogging();
             }
             catch (System.Exception ex)
             {
                 xDbs.Rollback(); throw new System.Exception("خطای ثبت رسيد كيسه : " + ex.Message);
             }
             finally { Log.ResumeLogging(); }
         } 


         /// <summary>
         /// When it finishes without error, the inventory document holds exactly one item that
         /// matches the current bag good and count.
         /// </summary>
         private void GenerateInvDoc(DBSession dbs)
          {     
              try
              {
                  // Only the first stock defined for the bag good is used, and a good with no
                  // stock stops the save. The chosen stock is also written to the CurrentStock of
                  // the CInventoryMgr singleton.
                  IList<CStock> stockList=CInventoryMgr.Instance().GetStocks((IInvGood)BagGood);
                  if (stockList.Count == 0)
             	  	throw new System.Exception("انباري براي كالاي " + BagGood.Name + " تعريف نشده! ");
                  
                  CStock stock =  stockList[0]; 
                  
                  CInventoryMgr.Instance().CurrentStock = stock;

                  // A missing document, or an unsaved one with no stock, is replaced by a new
                  // adjustment document on that first stock. An unsaved one that has a stock is
                  // recreated on its own stock. A saved document is kept and reused.
                  if (InvDoc == null || (InvDoc.IsNew && InvDoc.Stock == null))
                    InvDoc = CInvDoc.New(EInvDocType.IND_ADJUSTMENT, stock, dbs); 
                  else 
                  {
                       if (InvDoc.IsNew) InvDoc = CInvDoc.New(EInvDocType.IND_ADJUSTMENT, InvDoc.Stock, dbs);                        
                  }

                  InvDoc.InvDocKindID = CFlourMgr.Instance().GetBagInInvDocKindID();
                  InvDoc.Comments = "رسيد كيسه " + this.BagGood.Name;
                  InvDoc.DocDate = Date;
                  // Old items are dropped and a saved document is moved back to draft before the
                  // single new item is added.
                  InvDoc.Items.Clear();
                  // if it is amend then down to draft
                  if (!InvDoc.IsNew) InvDoc.DownToDraft(dbs);
                  
                  CInvDocItem it = InvDoc.NewItem();
                  it.Dsc = "رسيد كيسه :" + BagGood.Name;
                  it.Good = BagGood;
                  it.UnitID = it.Good.Unit.ID;
                  // GunyCount becomes the quantity in the good's own unit; for example, 250 bags
                  // gives an InputQty of 250.0.
                  it.InputQty = double.Parse(GunyCount.ToString());
                  InvDoc.Items.Add(it);
                  // Once the item is in place, the document is moved forward again with
                  // UpToQtyConfirm.
                  InvDoc.UpToQtyConfirm(dbs);
              }
              catch(System.Exception ex) 
              {
                  // Errors get a draft-generation prefix here, and Save(DBSession) wraps them once
                  // more, so the final message carries both prefixes ahead of the original reason.
                  throw new System.Exception("توليد پيش نويس حواله انبار با خطا مواجه شد! علت خطا: " + ex.Message);  
              }
          }

         /// <summary>
         /// Reloads the receipt by ID and, in one session, deletes it together with its inventory
         /// document, returning 0. A receipt without an inventory document is left in place, and
         /// the method returns -1.
         /// </summary>
         public override int Delete()
         {
             DBSession dbs = new DBSession();
             CBagInvDoc sob = GetX(ID);
             if (sob.InvDoc != null)
             {
                 try
                 {
                     // A saved inventory document is moved back to draft before it is deleted.
                     if (!sob.InvDoc.IsNew)
                    	sob.InvDoc.DownToDraft(dbs);
                     CInvDoc invDoc = sob.InvDoc;
                     // The link is cleared and saved first, so the receipt no longer refers to the
                     // inventory document when that document is removed.
                     sob.InvDoc = null;
                     dbs.Save(sob);
                     dbs.Session.Delete(invDoc);
                     sob.Delete(dbs);
                     dbs.Commit();
                 }
                 catch (System.Exception ex) 
                 { dbs.Rollback(); throw new System.Exception("حذف رسيد انبار مرتبط با خطا مواجه شد!: " + ex.Message); }
                 return 0 ; //success
             }
             dbs.Close();
             return -1; //fail
         }

         /// <summary>
         /// Loads the receipt in a short-lived session. Reading Items.Count and GenLdItems.Count
         /// before Close touches those collections while the session is still open.
         /// </summary>
         public static CBagInvDoc GetX(int xID)
         {
             DBSession dbs = new DBSession();
             CBagInvDoc xOb = (CBagInvDoc)dbs.Session.Get(typeof(CBagInvDoc), xID);
             if (xOb != null)
             {
                 int count1 = xOb.InvDoc == null ? 0 : xOb.InvDoc.Items.Count;
                 if(xOb.InvDoc != null && xOb.InvDoc.GenericDoc != null)
                 {
                 		 	 int count2 = xOb.InvDoc.GenericDoc.GenLdItems.Count;
                 }
             }
             dbs.Close();
             return xOb;
         }

         #region ILoggable Members

         /// <summary>
         /// Explicit interface members, reachable only through an ILoggable reference; the log
         /// entry has an empty description and document number 0.
         /// </summary>
         string ILoggable.LogDescription
         {
             get { return ""; }
         }

         string ILoggable.LogDocDate
         {
             get { return Date; }
         }

         int ILoggable.LogDocNo
         {
             get { return 0; }
         }

         string ILoggable.LogDocTitle
         {
             get { return "رسيد مقداري كيسه"; }
         }

         string ILoggable.LogSystem
         {
             get { return "FLOUR"; }
         }

         #endregion
     }
      
      #endregion   
      

      #region CCargo

      public class CCargo : CPersistable , ILoggable
     {
          private CTruckType truckType;
          private string truckNumber;
          private string driverName;
          private DateTime docDate;
          private string comments;
          /// <summary>
          /// New cargos start in Queue; only NextStatus and BackStatus move the status along its
          /// sequence.
          /// </summary>
          private ECargoStatus cargoStatus = ECargoStatus.Queue;  //STATUS
          #region for truck info
          #region Properties

          
          public CTruckType TruckType
          {
              get { return truckType;}
              set { truckType = value; }
          }
          public int TruckTypeID
          {
              get { return TruckType == null ? 0 : TruckType.ID;}
              // Assigning an ID loads the matching truck type through CPersistable.Get and
              // replaces the current one.
              set { TruckType = CPersistable.Get<CTruckType>(value);}
          }
          public string TruckTypeName
          {
              get { return TruckType == null ? "-" : TruckType.Name; }
          }
          public string TruckNumber
          {
              get { return truckNumber; }
              set { truckNumber = value; }
          }
          public string DriverName
          {
              get { return driverName; }
              set { driverName = value; }
          }
          
          public DateTime DocDate
          {
              get { return docDate; }
              set { docDate = value; }
          }

          public  string ValidationTitle
          {
              get
              {
                  return IsIdle == false ? "معتبر" : (IsIdle == true ? "باطل" : "");
              }
          }
          public string Date
          {
              get { return BehDateTime.CorrectDate(BehDateTime.M2S(this.DocDate.Year, DocDate.Month, DocDate.Day), null); }
          }
          public string Time1
          {
              get { return BehDateTime.Time(docDate); }
          }
          public  string FullDateTime
          {
              get { return BehDateTime.M2SDateTime(docDate); }
              // A string that S2MDateTime cannot convert is ignored, and DocDate keeps its
              // previous value with no error reported.
              set{
                     try
                      {
                            docDate = BehDateTime.S2MDateTime(value); 
                      }
                      catch(Exception )
                      {/* do Nothing */}
                      
                 }
          }
          #endregion
          //آخرين وضعيت وسيله

          #region Properties
          public string Comments
          {
              get { return comments; }
              set { comments = value; }
          }

          public ECargoStatus CargoStatus
          {
              get { return cargoStatus; }
              set { cargoStatus = value; }
          }
          public string CargoStatusTitle
          {
              // Idle cargos show the idle title instead of their status.
              get { return IsIdle ? "باطل" : CFlourMgr.GetFarsiTitle(typeof(ECargoStatus), (int)CargoStatus); }
          }
          #endregion


          /// <summary>
          /// Advances Queue to Entered and Entered to Exit; idle cargos and cargos already at Exit
          /// throw.
          /// </summary>
          public virtual void NextStatus()
          {
              if (IsIdle) throw new Exception("خودرو مربوطه باطل شده است!");
              if (CargoStatus == ECargoStatus.Exit) throw new Exception("خودرو مربوطه خارج شده است!");
              if (CargoStatus == ECargoStatus.Queue) CargoStatus = ECargoStatus.Entered;
              else if (CargoStatus == ECargoStatus.Entered) CargoStatus = ECargoStatus.Exit;
          }

          /// <summary>
          /// Steps Exit back to Entered, and Entered back to Queue only while no valid weighing
          /// exists. A cargo in Queue, or one that is Entered with a valid weighing, stays as it
          /// is. Idle cargos throw.
          /// </summary>
          public void BackStatus()
          {
              if (IsIdle) throw new Exception("خودرو مربوطه باطل شده است!");
              if (CargoStatus == ECargoStatus.Exit) CargoStatus = ECargoStatus.Entered;
              else 
              {
                  if (CargoStatus == ECargoStatus.Entered && !HasValidWeighing()) CargoStatus = ECargoStatus.Queue;
              }
          }

          /// <summary>
          /// Loads this cargo's weighing in a session of its own and returns null when there is
          /// none or a CException occurs. WeighNo, Weigh1 and Weigh2 each call this, so reading all
          /// three runs three queries.
          /// </summary>
          public CWeighing GetWeigh()
          {
              try
              {
                  DBSession dbs = new DBSession();
                  object ob = dbs.Session.CreateQuery("from CWeighing w where w.Cargo.ID=" + ID).UniqueResult();
                  dbs.Close();
                  if (ob == null) return null;
                  return (CWeighing)ob;
              }
              catch (CException )
              {
                  return null;
              }
          }
          public int WeighNo
          {
              get
              {

                  CWeighing w = GetWeigh();
                  return w != null ? w.DocNo : 0;
              }
          }

          public double Weigh1
          {
              get
              {
                  CWeighing w = GetWeigh();
                  return w != null ? w.Weigh1 : 0;
              }
          }

          public double Weigh2
          {
              get
              {
                  CWeighing w = GetWeigh();
                  return w != null ? w.Weigh2 : 0;
              }
          }

          /// <summary>
          /// Returns the title of the current status; overrides may return something else.
          /// </summary>
          public virtual string NextCargoStatusTitle
          {
              get { return CFlourMgr.GetFarsiTitle(typeof(ECargoStatus), (int)CargoStatus); }
          }
          #endregion for truck info


         #region creator and editor user info  

         CBaseUser creatorUser;

         public CBaseUser CreatorUser
         {
             get
             {
                 return creatorUser;
             }
             set
             {
                 creatorUser = value;
             }
         }
         public string CreatorUserName
         {
             get
             {
                 if (CreatorUser != null)
                     return " صادر كننده : " + CreatorUser.Name;
                 return "";
             }

         }
         CBaseUser editorUser;

         public CBaseUser EditorUser
         {
             get
             {
                 return editorUser;
             }
             set
             {
                 editorUser = value;
             }
         }

         public string EditorUserName
         {
             get
             {
                 if (EditorUser != null)
                     return "  ويرايش كننده : " + EditorUser.Name + "-" + LastEditText; ;
                 return "";
             }
         }

         /// <summary>
         /// Starts at a fixed default until SetCreatorOrEditor runs, so LastEditText shows that
         /// default's conversion for records that were never stamped.
         /// </summary>
         DateTime lastEdit = new DateTime(2000,1,1);
         public DateTime LastEdit
         {
             get { return lastEdit; }
             set { lastEdit = value; }
         }
         
         public string LastEditText
         {
             get { return BehDateTime.CorrectDate(BehDateTime.M2S(LastEdit.Year, LastEdit.Month, LastEdit.Day), null); }
         }
         /// <summary>
         /// The first call records the current user as creator; each later call records the editor
         /// instead and overwrites the previous one. Every call stamps lastEdit from the database
         /// server clock.
         /// </summary>
         public void SetCreatorOrEditor()
         {
             if(creatorUser == null)
                 this.creatorUser = AccessMgr.Instance().CurrentUser;
             else
                 this.editorUser = AccessMgr.Instance().CurrentUser;
             this.lastEdit = HBFactory.Instance().GetSQLDateTime();
         }


         #endregion 


         #region generic
          /// <summary>
          /// Runs Save(DBSession) in a session of its own and rolls back on any failure, including
          /// a validation failure.
          /// </summary>
          public override void Save()
          {
              DBSession dbs = new DBSession();
              try
              {
                  Save(dbs);
                  dbs.Commit();
              }
              catch (Exception ex)
              {
                  dbs.Rollback();
                  throw ex;
              }
          }
          
          /// <summary>
          /// Validate is virtual, so a subclass's own rules run before the base save.
          /// </summary>
          public override void Save(DBSession dbs)
          {
              Validate();
              base.Save(dbs);

          }
          
          /// <summary>
          /// Saves through the session directly, skipping Validate, then commits; a failure rolls
          /// back and rethrows.
          /// </summary>
          public  void SaveSafe()
          {
              DBSession dbs = new DBSession();
              try
              {
                  dbs.Save(this);
                  dbs.Commit();
              }
              catch (Exception ex)
              {
                  dbs.Rollback();
                  throw ex;
              }
          }
          #endregion
          

          #region Validation

          /// <summary>
          /// The truck number is checked before the driver name, and each UIValidateException
          /// carries the property name along with its message.
          /// </summary>
          public void Validate1()
          {
              if(BehOther.Empty(TruckNumber)) throw new UIValidateException("TruckNumber", "لطفا  شماره خودرو را وارد کنيد");                                
              if(BehOther.Empty(DriverName)) throw new UIValidateException("DriverName", "لطفا  نام راننده را وارد کنيد");                  
          }

          public virtual void Validate()
          {
              Validate1();
          }
         #endregion

          #region for screen

            /// <summary>
            /// Returns every cargo, newest DocDate first, and closes the session in the finally
            /// block. Any exception returns null rather than an empty list, so callers must check
            /// for null.
            /// </summary>
            public static IList<CCargo> GetList()
          {
              DBSession dbs = new DBSession();
              try
              {
                  return dbs.Session.CreateQuery(
                  " from CCargo order by DocDate desc"
                                         ).List<CCargo>();
              }
              catch
              {
                  return null;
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
             get { return DocDate.ToString(); }
         }

         public int LogDocNo
         {
             // Incoming cargos log their DocNo; any other cargo uses its record ID.
             get { return this is CInComingCargo ? ((CInComingCargo)this).DocNo : this.ID ; }
         }

         public string LogDocTitle
         {
             get { return "نگهباني"; }
         }

         public string LogSystem
         {
             get { return "FLOUR"; }
         }

         #endregion

         #region For wheatrcvdoc ractive screen 

         /// <summary>
         /// Uses the caller's session and leaves it open. Returns true when this cargo has an
         /// analysis and its cargo status is anything other than ACCEPT. An accepted cargo, no
         /// analysis, or a CException gives false.
         /// </summary>
         public bool HasValidWheatAnalysis(DBSession xdbs)
         {
             try
             {  
                 CWheatRcvAnalysis tmp = (CWheatRcvAnalysis)xdbs.Session.CreateQuery(
                  "from CWheatRcvAnalysis a where a.InComingCargo.CargoMgnStatus <> :xCargoMgnStatus" +
                                                     " and a.InComingCargo.ID= :xID").SetInt32("xCargoMgnStatus", (int)ECargoMgntStatus.ACCEPT)
                                                    .SetInt32("xID", ID).SetMaxResults(1)
                                                    .UniqueResult();
                 if (tmp != null)
                     return true;
                 return false;
             }
             catch (CException )
             {
                 return false;
             }
         }


         /// <summary>
         /// Opens a session of its own around the overload that takes a session, and always closes
         /// it.
         /// </summary>
         public bool HasValidWeighing()
         {
             DBSession dbs = new DBSession();
             try
             {
                 return HasValidWeighing(dbs);
             }
             finally
             {
                 dbs.Close();
             }
         }


         /// <summary>
         /// True when at least one weighing for this cargo has Validation set to Yes.
         /// SetMaxResults(1) limits UniqueResult to a single row when several match; a CException
         /// gives false.
         /// </summary>
         public bool HasValidWeighing(DBSession xdbs)
         {
             try
             {

                 CWeighing tmp = (CWeighing)xdbs.Session.CreateQuery(
                 "from CWeighing w where w.Cargo.ID=" + this.ID + " and  w.Validation=:xValid")
                 .SetInt32("xValid", (int)E_YesNo.Yes)
                 .SetMaxResults(1)
                 .UniqueResult();
                 if (tmp != null)
                     return true;
                 return false;
             }
             catch (CException )
             {
                 return false;
             }

         }

         /// <summary>
         /// True when a wheat receipt document with Validation set to Yes is linked to this cargo
         /// through its weighing.
         /// </summary>
         public bool HasValidWheatRcvDoc()
         {
             try
             {
                 DBSession dbs = new DBSession();

                 CWheatRcvDoc tmp = (CWheatRcvDoc)dbs.Session.CreateQuery(
                 "from CWheatRcvDoc w where w.Weigh is not null and  w.Weigh.Cargo.ID=" + this.ID + " and  w.Validation=:xValid")
                 .SetInt32("xValid", (int)E_YesNo.Yes)
                 .SetMaxResults(1)
                 .UniqueResult();
                 dbs.Close();
                 if (tmp != null)
                     return true;
                 return false;
             }
             catch (CException )
             {
                 return false;
             }

         }

         /// <summary>
         /// True when a port permit with Validation set to Yes is linked to this cargo through its
         /// weighing and has a positive weight sum or a positive gunny sum.
         /// </summary>
         public bool HasValidPortDoc()
         {
             try
             {
                 DBSession dbs = new DBSession();
                 CPortPermit tmp = (CPortPermit)dbs.Session.CreateQuery(
        "from CPortPermit pp where pp.Weighing is not null " +
        "and ((pp.ItemsSumWeighPortDoc>0) OR (pp.ItemsSumGunnyPortDoc>0)) and pp.Weighing.Cargo.ID=" + this.ID + " and  pp.Validation=:xValid")
                 .SetInt32("xValid", (int)E_YesNo.Yes)
                 .SetMaxResults(1)
                 .UniqueResult();
                 dbs.Close();
                 if (tmp != null)
                     return true;
                 return false;
             }
             catch (CException )
             {
                 return false;
             }
         }

         #endregion For wheatrcvdoc ractive screen 
      }

      #endregion

  
  
  }
