/*
 * Holds a wheat entry document built on CFinDoc: its permitted amount, entered amount and weighed
 * load, supplier, price, transport, port source, depot and six classification values, with derived
 * remaining and variance amounts. Save(dbs) validates the document, including a per-kind, per-year
 * uniqueness check on ManualDocNo, then marks it ACTIVE and hands it to the base save; Save() runs
 * that in its own session and commits. Static helpers look documents up by number or ID, or list
 * those with a remaining amount, each through a short-lived session. New() seeds a fresh document
 * and calls GenerateLastNo for the next number of the current kind. The Propagate methods reload
 * each linked CWheatRcvDoc in its own session and copy supplier, price, transport, carrier or port
 * source onto it before saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Solvorio.Common;
using Solvorio.Kernel;
using Solvorio.AccessControl;
using Solvorio.Sale;
using Solvorio.Good;
using Solvorio.WheatSupplier;
using Iesi.Collections.Generic;

namespace Solvorio.Flour
{
	/// <summary>
	/// اين کلاس بيانگر اسناد حواله های ورود گندم به انبار يا سيلوی گندم است
	/// </summary>
	public class CWheatDoc : CFinDoc, ILoggable
	{
		private string manualDocNo;
		private IGood flourGoodBase;//نوع جنس
		private double docAmount; //جمع کل مقادير مجاز ورود به افراد
		private double enteredAmount;//جمع کل مقادير وارد شده به سيلو
		private ISet<CWheatRcvDoc> wheatRcvDocs;//ليست حواله های ورودي برای حواله خالص
		private CBaseUser creatorUser;//کاربر صادر کننده
		private CBaseUser editorUser;//کاربر ويرايش کننده
		private IWheatSupplier wheatSupplier; //تامين کننده ای که خريداری شده است
        private CPortSource portSource;//محل تخليه يا فعاليت بندری(دک) منبع
		private double basePrice; //قيمت خريد
		private double transportCost;//هزينه حمل برای داخلی و ايرانی
		private CCarrier carrier;
		private string comments;
		private CWheatDepo wheatDepo; //انبار گندم
		private EWheatDocKind wheatDocKind;


        /// <summary>
        /// Each classification field starts at its enum's zero value, because new on an enum type
        /// yields zero; the Is... setters below only ever move a field to a named member.
        /// </summary>
        private EWheatType1 wheatType1 = new EWheatType1();
        private EWheatType2 wheatType2 = new EWheatType2();
        private EWheatType3 wheatType3 = new EWheatType3();
        private EWheatType4 wheatType4 = new EWheatType4();
        private EWheatType5 wheatType5 = new EWheatType5();
        private EWheatType6 wheatType6 = new EWheatType6();




        /// <summary>
        /// Starts at 0 and is subtracted from enteredAmount in VarianceAmount.
        /// </summary>
        private double weighOfLoad = 0;//وزن بار ثبت شده در حواله های ورودي

		private DateTime lastEdit = new DateTime();//آخرين زمان ويرايش

		private int printCount = 0;     //تعداد دفعات چاپ سند

		public CWheatDoc(){}

		public string Comments
		{
			get{ return comments; }
			set{ comments=value; }
		}

        public CWheatDepo WheatDepo
        {
            get { return wheatDepo; }
            set { wheatDepo = value; }
        }

        /// <summary>
        /// Exposes the depot as an ID for binding. Reading gives 0 when no depot is set, and
        /// assigning an ID replaces WheatDepo with the object CPersistable.Get loads for that ID.
        /// </summary>
        public int wheatDepoID
        {
            get
            {
                if(WheatDepo == null)
                    return 0;
                return WheatDepo.ID;
            }
            set
            {
                WheatDepo = (CWheatDepo)CPersistable.Get(typeof(CWheatDepo), value);
            }
        }

        public string WheatDepoName
        {
            get
            {
                // Returns "-" as a display placeholder when no depot is set.
                return WheatDepo == null ? "-":
                    WheatDepo.Name ;
            }
        }

        public EWheatDocKind WheatDocKind
        {
            get { return wheatDocKind; }
            set { wheatDocKind = value; }
        }

        public string WheatDocKindText
        {
            get 
            {
                // Any kind other than One yields the second label, so an added enum member would
                // also show that text.
                return this.WheatDocKind == EWheatDocKind.One ? "يك" : "دو"; 
            }
        }

        public EWheatType1 WheatType1
        {
            get { return wheatType1; }
            set { wheatType1 = value; }
        }

        /// <summary>
        /// Radio-style flag: assigning true stores DAKHELI, while assigning false leaves wheatType1
        /// unchanged, so clearing one flag never selects another. IsKhareji works the same way on
        /// the same field.
        /// </summary>
        public bool IsDakheli
        {
            get { return wheatType1 == EWheatType1.DAKHELI; }
            set
            {
                if (value)
                {
                    wheatType1 = EWheatType1.DAKHELI;
                }
            }
        }

        public bool IsKhareji
        {
            get { return wheatType1 == EWheatType1.KHAREJI; }
            set 
            {
                if (value)
                {
                    wheatType1 = EWheatType1.KHAREJI;
                }
            }
        }

        public EWheatType2 WheatType2
        {
            get { return wheatType2; }
            set { wheatType2 = value; }
        }

        /// <summary>
        /// IsDerom, IsSakht and IsNarm share wheatType2, so at most one reads true at a time, and
        /// only a true assignment changes the field.
        /// </summary>
        public bool IsDerom
        {
            get { return wheatType2 == EWheatType2.DEROUM; }
            set
            {
                if (value)
                {
                    wheatType2 = EWheatType2.DEROUM;
                }
            }
        }

        public bool IsSakht
        {
            get { return wheatType2 == EWheatType2.SAKHT; }
            set
            {
                if (value)
                {
                    wheatType2 = EWheatType2.SAKHT;
                }
            }
        }

        public bool IsNarm
        {
            get { return wheatType2 == EWheatType2.NARM; }
            set
            {
                if (value)
                {
                    wheatType2 = EWheatType2.NARM;
                }
            }
        }

        public EWheatType3 WheatType3
        {
            get { return wheatType3; }
            set { wheatType3 = value; }
        }

        /// <summary>
        /// IsShishee and IsArdi share wheatType3 and follow the same true-only setter rule.
        /// </summary>
        public bool IsShishee
        {
            get { return wheatType3 == EWheatType3.SHISHEIE; }
            set
            {
                if (value)
                {
                    wheatType3 = EWheatType3.SHISHEIE;
                }
            }
        }

        public bool IsArdi
        {
            get { return wheatType3 == EWheatType3.ARDI; }
            set
            {
                if (value)
                {
                    wheatType3 = EWheatType3.ARDI;
                }
            }
        }

        public EWheatType4 WheatType4
        {
            get { return wheatType4; }
            set { wheatType4 = value; }
        }

        /// <summary>
        /// IsGHermez and IsSefid share wheatType4. IsBahareh and IsPaeezeh share wheatType5, and
        /// IsDeimi and IsAbi share wheatType6, all with the same rule.
        /// </summary>
        public bool IsGHermez
        {
            get { return wheatType4 == EWheatType4.GHERMEZ; }
            set
            {
                if (value)
                {
                    wheatType4 = EWheatType4.GHERMEZ;
                }
            }
        }

        public bool IsSefid
        {
            get { return wheatType4 == EWheatType4.SEFID; }
            set
            {
                if (value)
                {
                    wheatType4 = EWheatType4.SEFID;
                }
            }
        }

        public EWheatType5 WheatType5
        {
            get { return wheatType5; }
            set { wheatType5 = value; }
        }

        public bool IsBahareh
        {
            get { return wheatType5 == EWheatType5.BAHAREH; }
            set
            {
                if (value)
                {
                    wheatType5 = EWheatType5.BAHAREH;
                }
            }
        }

        public bool IsPaeezeh
        {
            get { return wheatType5 == EWheatType5.PAEEZEH; }
            set
            {
                if (value)
                {
                    wheatType5 = EWheatType5.PAEEZEH;
                }
            }
        }

        public EWheatType6 WheatType6
        {
            get { return wheatType6; }
            set { wheatType6 = value; }
        }

        public bool IsDeimi
        {
            get { return wheatType6 == EWheatType6.DEYM; }
            set
            {
                if (value)
                {
                    wheatType6 = EWheatType6.DEYM;
                }
            }
        }

        public bool IsAbi
        {
            get { return wheatType6 == EWheatType6.ABI; }
            set
            {
                if (value)
                {
                    wheatType6 = EWheatType6.ABI;
                }
            }
        }

        public string ManualDocNo
        {
			get{ return manualDocNo; }
			set{ manualDocNo=value; }
		}

		public IGood FlourGoodBase
        {
			get{ return flourGoodBase; }
			set{ flourGoodBase =value; }
		}

		public double DocAmount //جمع کل مجوزهاي ورودي
        {
			get{ return docAmount; }
			set{ docAmount = value; }
		}

		public double EnteredAmount //جمع کل مقادير ثبت شده حواله هاي ورودي با مجوز وزني مربوطه
		{
			get{ return enteredAmount; }
			set{ enteredAmount = value; }
		}

		public double RemainAmount //مانده حواله ورود
		{
			// Example: DocAmount 100000 and EnteredAmount 120000 give -20000, which Save rejects.
			// GetWheatDocsWithRemain lists only documents where this value is positive.
			get{ return DocAmount - EnteredAmount; } 
		}

		public double WeighOfLoad   //جمع بارهاي ثبت شده در ترازنامه ها
		{
			get{ return weighOfLoad; }
			set{ weighOfLoad = value; }
		}

		public double VarianceAmount  //مغايرت
		{
			// Positive when entered amounts exceed the weighed loads; for example, EnteredAmount
			// 50000 and WeighOfLoad 48500 give 1500.
			get{ return EnteredAmount-WeighOfLoad;}
		}

		public ISet<CWheatRcvDoc> WheatRcvDocs
        {
			// Creates an empty HashSet on first read so callers can add to it without a null
			// check; a set assigned through the setter replaces it.
			get{ return wheatRcvDocs ?? (wheatRcvDocs = new HashSet<CWheatRcvDoc>()); }
			set{ wheatRcvDocs=value; }
		}

		public string FlourGoodBaseName
        {
			// Returns null when no good is set, unlike the other name properties, which return "-"
			// or a space.
			get{ return FlourGoodBase == null ? null : FlourGoodBase.Name; }
		}

		#region AuditInfo
		public CBaseUser CreatorUser
        {
			get{ return creatorUser; }
			set{ creatorUser=value; }
		}

		public string CreatorUserName
        {
			// Returns an empty string when no creator is set, so the result can be joined into
			// display text directly.
			get{ return CreatorUser == null ? "" : " صادر كننده : " + CreatorUser.Name; }
		}


		public CBaseUser EditorUser
        {
			get{ return editorUser; }
			set{ editorUser =value; }
		}

		public string EditorUserName
        {
			// Appends LastEditText after a dash, so the edit date appears only when an editor is
			// recorded.
			get{ return EditorUser == null ? "" : "  ويرايش كننده : " + EditorUser.Name+"-"+LastEditText; }
		}


		public DateTime LastEdit
        {
			get{ return lastEdit; }
			set{ lastEdit=value; }
		}

		/// <summary>
		/// Builds the display date from LastEdit's year, month and day via BehDateTime.M2S and
		/// passes the result through CorrectDate; the time of day is dropped.
		/// </summary>
		public string LastEditText{ get{ return BehDateTime.CorrectDate(BehDateTime.M2S(LastEdit.Year, LastEdit.Month, LastEdit.Day));}}
		#endregion

		public CPortSource PortSource
        {
            get { return portSource; }
            set { portSource = value; }
        }

		/// <summary>
		/// Same ID binding as wheatDepoID: reading gives 0 for no port source, and assigning loads
		/// the object through CPersistable.Get.
		/// </summary>
		public int PortSourceID
        {
            get
            {
                if(PortSource == null)
                    return 0;
                return PortSource.ID;
            }
            set
            {
                PortSource = (CPortSource)CPersistable.Get(typeof(CPortSource), value);
            }
        }

		public string PortSourceName
        {
            get
            {
                return PortSource == null ? "-":
                    PortSource.Name ;
            }
		}

		public int PrintCount
        {
			get{ return printCount; }
			set{ printCount = value; }
		}

        public IWheatSupplier WheatSupplier
		{
			get{ return wheatSupplier; }
			set{ wheatSupplier=value; }
		}

		public int WheatSupplierID
        {
            // The lookup in the setter goes through the interface type IWheatSupplier; 0 means no
            // supplier.
            get { return this.WheatSupplier != null ? this.WheatSupplier.ID : 0; }
            set { this.WheatSupplier = (IWheatSupplier)CPersistable.Get(typeof(IWheatSupplier), value); }
		}

		public string WheatSupplierName
        {
            // Returns a single space, not an empty string, when no supplier is set.
            get { return this.WheatSupplier != null ? this.WheatSupplier.Name : " "; }
		}

		/// <summary>
		/// The first call on a document records the current user as creator. Any later call records
		/// the editor and leaves the creator intact. In both cases LastEdit is taken from the
		/// database clock through HBFactory.
		/// </summary>
		public void SetCreatorOrEditor()
        {
			if (CreatorUser==null)
                CreatorUser = AccessMgr.Instance().CurrentUser;
			else
                EditorUser  = AccessMgr.Instance().CurrentUser;

			LastEdit=HBFactory.Instance().GetSQLDateTime();
		}

		public double BasePrice{ get{ return basePrice; } set{ basePrice = value; } }

		public double TransportCost
		{
			get{ return transportCost; }
			set{ transportCost = value; }
		}

		public CCarrier Carrier{ get{ return carrier; } set{ carrier=value; } }

		/// <summary>
		/// Read-only; to change it, assign Carrier directly.
		/// </summary>
		public int CarrierID{ get{ return Carrier != null ? Carrier.ID : 0; } }

		/// <summary>
		/// The display name comes from the carrier's SubSbName, not from a Name property.
		/// </summary>
		public string CarrierName{ get{ return Carrier != null ? Carrier.SubSbName : ""; } }
	
		#region IBizObject Members

		/// <summary>
		/// Validation runs in a fixed order and stops at the first failure with a
		/// UIValidateException naming the field: number, date, uniqueness, good, amount, remaining
		/// amount, supplier, then carrier and transport cost. A failure of the base save rolls back
		/// dbs and is rethrown as a plain Exception that keeps only the inner message.
		/// </summary>
		public override void Save(DBSession dbs)
		{
			if(BehOther.Empty(ManualDocNo))
				throw new UIValidateException("ManualDocNo", "لطفا شماره حواله را وارد کنيد");

			if(BehOther.Empty(DocDate))
				throw new UIValidateException("DocDate", "لطفا تاريخ حواله را وارد کنيد");

            // Uniqueness applies within the same WheatDocKind and the same first four characters
            // of DocDate, and this document's own ID is excluded so that re-saving an existing
            // document does not match itself. Example: number 17 of kind One clashes with another
            // kind-One 17 in that year, but the same number under the other kind passes.
            object o = dbs.Session.CreateQuery(
                "select d.ID From CWheatDoc d Where    d.WheatDocKind=" +
                  Convert.ToString((int)this.WheatDocKind) + " and substring(d.GenericDoc.DocDate, 1, 4)=:xYear and d.ManualDocNo=:xDocNo and d.ID <> :xID")
                .SetString("xDocNo", ManualDocNo)
                .SetString("xYear", DocDate.Substring(0, 4))
                .SetInt32("xID", this.ID)
                .SetMaxResults(1).UniqueResult();

			if(o!=null)
				throw new UIValidateException("ManualContractNo", "شماره حواله تكراري است!");

            // Applies to new documents only. GetWheatDocByDocNo matches the number across all
            // kinds and years in a separate session, so a new document cannot reuse any stored
            // number even where the scoped query above allows it.
            if (this.IsNew && GetWheatDocByDocNo(this.ManualDocNo) != null)
                   throw new UIValidateException("ManualDocNo", "حواله شماره " + this.ManualDocNo + " قبلا ثبت شده است");

			if(FlourGoodBase == null)
				throw new UIValidateException("FlourGooddBaseID","لطفا نوع جنس را انتخاب کنيد");

            // Only zero is rejected here. Together with the next check, DocAmount must be at least
            // EnteredAmount.
            if (DocAmount == 0)
                throw new UIValidateException("DocAmount", "لطفا مقدار حواله را وارد کنيد");

            if (RemainAmount < 0)
                throw new UIValidateException("RemainAmount", "مانده حواله منفي است!");

			if(WheatSupplier == null)
				throw new UIValidateException("Customer","لطفا نام مشتري را وارد کنيد");

			// validate carrier
			if(CFlourMgr.Instance().GetFlourAccountCarrierDebt != null)
            {
                // Applies only when CFlourMgr's GetFlourAccountCarrierDebt is non-null. These two
                // checks tie TransportCost and Carrier together: a nonzero cost needs a carrier,
                // and a carrier needs a nonzero cost.
                if (TransportCost != 0 && Carrier == null)
                    throw new UIValidateException("Carrier", "لطفا پيمانكار حمل را وارد کنيد");

                if (Carrier != null && TransportCost == 0)
                    throw new UIValidateException("TransportCost", "لطفا هزينه حمل را وارد کنيد");
			}

            // Set just before base.Save, so the stored status is ACTIVE every time the document is
            // saved, including re-saves of an existing one.
            DocStatus = EDocStatus.ACTIVE;

			try
			{
				base.Save(dbs);
			}
			catch(Exception ex)
			{
				// Rolls back the caller's session before wrapping the error; the new Exception
				// carries the message text but not the original exception type.
				dbs.Rollback();
				throw new Exception("خطای ثبت  حواله گندم : " + ex.Message);
			}
		}

        /// <summary>
        /// Uses its own session and commits only when validation and the base save both succeed;
        /// a failure rolls back.
        /// </summary>
        public override void Save()
        {
            DBSession dbs = new DBSession();
            try
            {
                this.Save(dbs);
                dbs.Commit();
            }
            catch
            {
                dbs.Rollback();
                throw;
            }
        }

        public static CWheatDoc GetWheatDocByDocNo(string xDocNo)
        {
            DBSession dbs = new DBSession();
            try
            {
                // Returns one document with this ManualDocNo, of any kind or year, or null when
                // none exists; the session is closed before the caller receives the result.
                return (CWheatDoc)dbs.Session.CreateQuery("From CWheatDoc d Where d.ManualDocNo=:docNo ")
                    .SetString("docNo", xDocNo).SetMaxResults(1).UniqueResult();
            }
            finally
            {
                dbs.Close();
            }
        }


        public static IList GetWheatDocsWithRemain()
        {
            DBSession dbs = new DBSession();
            try
            {
                // Returns CWheatDocBrief projections rather than entities, for documents whose
                // EnteredAmount is below DocAmount, ordered newest date first and then by number
                // descending. The left joins keep documents that lack a port source, carrier,
                // carrier SubSb, supplier or supplier person; the matching name columns then come
                // back null.
                return
                    dbs.Session.CreateQuery(@"select new CWheatDocBrief(wd.ID,wd.ManualDocNo, wd.GenericDoc.DocDate,wd.DocAmount, wd.EnteredAmount ,wd.FlourGoodBase.Name,
                    p.Name ,ps.Name , sub.Name ,wd.BasePrice , wd.WheatDocKind, 
                    wd.WheatType1 ,  wd.WheatType2 ,  wd.WheatType3 ,  wd.WheatType4 ,  wd.WheatType5 ,  wd.WheatType6 ) 
                from CWheatDoc wd left join wd.PortSource ps left join wd.Carrier ca left join  ca.SubSb sub left join wd.WheatSupplier c left join c.Person p 
                where  wd.EnteredAmount <  wd.DocAmount  
                Order By  wd.GenericDoc.DocDate Desc ,wd.ManualDocNo Desc")                           
                        .List();   
            }
            finally
            {
                dbs.Close();
            }         
        }     

        public static CWheatDoc GetX(int xID)
		{
			DBSession dbs = new DBSession();
			// Returns null when no row has this ID.
			CWheatDoc wheatDoc = (CWheatDoc)dbs.Session.Get(typeof(CWheatDoc), xID);
			if(wheatDoc != null)
            {
				// Reading the two Count values while the session is open forces WheatRcvDocs and
				// GenLdItems to load before dbs.Close, so callers can read them afterwards.
				int n = wheatDoc.WheatRcvDocs.Count;
				n = wheatDoc.GenLdItems.Count;
			}

			dbs.Close();
			return wheatDoc;
		}

		private static CWheatDoc GetX(int xID, DBSession xDbs)
		{
            // Loads the document through the caller's session and forces the receipt set to load;
            // that session stays open and belongs to the caller.
            CWheatDoc wheatDoc = (CWheatDoc)xDbs.Get(typeof(CWheatDoc), xID);
			int n = wheatDoc.wheatRcvDocs.Count;
			return wheatDoc;
		}

		public bool HasValidWheatRcvDoc()
		{
			DBSession dbs = new DBSession();
			// Counts receipts linked to this document whose Validation is Valid. The count arrives
			// as the single list element and is parsed from its text.
			IList l = dbs.Session.CreateQuery("select count(w.ID) from CWheatRcvDoc w where w.WheatDoc.ID=:xwd and w.Validation="+
				(int)EValidation.Valid+" ")
				.SetInt32("xwd",this.ID).List();
			dbs.Close();
			
			if(int.Parse(l[0].ToString()) > 0)
				return true;
			else
				return false;
		}

		public bool HasInValidWheatRcvDoc()
		{
			DBSession dbs = new DBSession();
			// The same count for InValid receipts, read as a long through UniqueResult; a null
			// result is treated as false.
			object result = dbs.Session.CreateQuery(
				"select count(w.ID) from CWheatRcvDoc w where w.WheatDoc.ID=:xwd and w.Validation="
                +(int)EValidation.InValid).SetInt32("xwd", this.ID).UniqueResult();
			dbs.Close();
            return result != null && ((long)result > 0);
		}
	    
        public void DeleteWithWRcvDocs()
		{
			DBSession dbs = new DBSession();
			try
			{
				// Deletes only this document's InValid receipts and then the document, in one
				// session that commits after both deletes; a failure in either delete rolls both
				// back.
				dbs.Session.Delete("from CWheatRcvDoc where WheatDoc.ID=" + this.ID.ToString() + " and Validation=" + ((int)EValidation.InValid).ToString());
				dbs.Session.Delete("from CWheatDoc where ID=" + this.ID.ToString());
				dbs.Commit();
			}
			catch(Exception ex)
			{
				dbs.Rollback();
				throw new Exception("خطای حذف  حواله گندم : " + ex.Message);
			}
		}

		public static CWheatDoc New()
		{
			CWheatDoc newWheatDoc = new CWheatDoc();
			// Builds an unsaved document with ACTIVE status, the current user as creator and the
			// first good of type Wheat.
			newWheatDoc.DocStatus = EDocStatus.ACTIVE;
            // The kind must be set before GenerateLastNo is called, because that method numbers
            // documents per kind.
            newWheatDoc.WheatDocKind = EWheatDocKind.One;
            newWheatDoc.manualDocNo = newWheatDoc.GenerateLastNo().ToString();
            newWheatDoc.CreatorUser = AccessMgr.Instance().CurrentUser;
			// Takes element [0] of the Wheat goods list, so at least one good of type Wheat must
			// exist for New to succeed.
			newWheatDoc.FlourGoodBase = (IGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Wheat)[0];
			return newWheatDoc;
		}

		public int GenerateLastNo()
        {
			DBSession dbs = new DBSession();
			try
			{
                // Converts the database server date with BehDateTime.M2S and keeps its first four
                // characters as the year for the date range below.
                int nowYear = int.Parse(BehDateTime.M2S(HBFactory.Instance().GetSQLDateTime().Year, HBFactory.Instance().GetSQLDateTime().Month, HBFactory.Instance().GetSQLDateTime().Day).Substring(0, 4));
                // Uses the highest number this year for the current kind. Year bounds run from
                // year/01/01 to year/12/30. Numbers compare as numbers (numeric column), and the result must
                // parse as an integer. For example, a maximum of "41" gives 42, and no rows gives
                // 1.
                object o = dbs.Session.CreateQuery(
                    "select max(wd.ManualDocNo) from CWheatDoc wd  where  wd.WheatDocKind=" +
                     Convert.ToString((int)this.WheatDocKind) + " and wd.GenericDoc.DocDate between :xdate1  And  :xdate2")
                    .SetString("xdate1", nowYear.ToString() + "/01/01")
                    .SetString("xdate2", nowYear.ToString() + "/12/30").UniqueResult();
                if(o == null) return 1;

                return int.Parse(o.ToString()) + 1;
            }
            finally
            {
                dbs.Close();
            }
		}

		#endregion

		#region ILoggable Members

		/// <summary>
		/// The log description is always empty.
		/// </summary>
		string ILoggable.LogDescription{ get{return "";} }
		string ILoggable.LogDocDate{ get {return DocDate;} }

		int ILoggable.LogDocNo
		{
			get
            {
                // Takes the first run of digits in manualDocNo as the log number: "A-0123/5" gives
                // 123, and a number with no digits gives 0.
                Match m = Regex.Match(this.manualDocNo.ToString(), @"[0-9]+");
                if (m.Success)
                    return int.Parse(long.Parse(m.Value).ToString());
                else
                    return 0;
			}
		}

		string ILoggable.LogDocTitle
		{
			get{return "حواله ورود";}
		}

		string ILoggable.LogSystem
		{
			// Fixed subsystem tag for log entries.
			get{ return "FLOUR"; }
		}

		#endregion

        #region Propagate Changes

        /// <summary>
        /// Loads this document's receipts in date order through a short-lived session, then reloads
        /// each one in a fresh session. It copies the supplier, base price, transport cost (as
        /// KiloTransCost), carrier and port source (as Source) onto the receipt, then saves and
        /// commits it. Each receipt commits on its own, so an exception stops the loop with the
        /// earlier receipts already updated.
        /// </summary>
        public void PropagateCustomerOrPriceChange()
        {
            DBSession dbsn = new DBSession();
            System.Collections.Generic.IList<CWheatRcvDoc> wheatRcvDocs = null;
            try
            {
                wheatRcvDocs = dbsn.Session.CreateQuery("from CWheatRcvDoc w where WheatDoc.ID=" + this.ID.ToString() + " order by w.GenericDoc.DocDate asc")
                    .List<CWheatRcvDoc>();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dbsn.Close();
            }
            // dbsn is already closed here. Each receipt is fetched again by ID in its own session
            // so it can be saved and committed independently.
            foreach (CWheatRcvDoc xwrd in wheatRcvDocs)
            {
                DBSession dbs = new DBSession();
                try
                {                    
                    CWheatRcvDoc wheatRcvDoc = CPersistable.Get<CWheatRcvDoc>(dbs, xwrd.ID);

                    wheatRcvDoc.WheatSupplier = this.WheatSupplier;
                    wheatRcvDoc.BasePrice = this.BasePrice;
                    wheatRcvDoc.KiloTransCost = this.TransportCost;
                    wheatRcvDoc.Carrier = this.Carrier;
                    wheatRcvDoc.Source = this.PortSource;

                    wheatRcvDoc.Save(dbs);
                    dbs.Commit();
                }
                catch (Exception ex)
                {
                    dbs.Rollback();
                    throw new Exception(ex.Message);
                }
            }
        } 
        
        /// <summary>
        /// Same flow as PropagateCustomerOrPriceChange, but it copies only supplier, price,
        /// transport cost and carrier; each receipt's Source is left unchanged.
        /// </summary>
        public void PropagateCarrierChange()
        {
            DBSession dbsn = new DBSession();
            System.Collections.Generic.IList<CWheatRcvDoc> wheatRcvDocs = null;
            try
            {
                wheatRcvDocs = dbsn.Session.CreateQuery("from CWheatRcvDoc w where WheatDoc.ID=" + this.ID.ToString() + " order by w.GenericDoc.DocDate asc")
                    .List<CWheatRcvDoc>();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dbsn.Close();
            }

            foreach (CWheatRcvDoc xwrd in wheatRcvDocs)
            {
                DBSession dbs = new DBSession();
                try
                {

                    CWheatRcvDoc wheatRcvDoc = CPersistable.Get<CWheatRcvDoc>(dbs, xwrd.ID);

                    wheatRcvDoc.WheatSupplier = this.WheatSupplier;
                    wheatRcvDoc.BasePrice = this.BasePrice;
                    wheatRcvDoc.KiloTransCost = this.TransportCost;
                    wheatRcvDoc.Carrier = this.Carrier;

                    wheatRcvDoc.Save(dbs);
                    dbs.Commit();
                }
                catch (Exception ex)
                {
                    dbs.Rollback();
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies the same four values as PropagateCarrierChange, one receipt and one commit at a
        /// time.
        /// </summary>
        public void PropagateWheatSupplierOrPriceChange()
        {
            DBSession dbsn = new DBSession();
            System.Collections.Generic.IList<CWheatRcvDoc> wheatRcvDocs = null;
            try
            {
                wheatRcvDocs = dbsn.Session.CreateQuery("from CWheatRcvDoc w where WheatDoc.ID=" + this.ID.ToString() + " order by w.GenericDoc.DocDate asc")
                    .List<CWheatRcvDoc>();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dbsn.Close();
            }

            foreach (CWheatRcvDoc xwrd in wheatRcvDocs)
            {
                DBSession dbs = new DBSession();
                try
                {

                    CWheatRcvDoc wheatRcvDoc = CPersistable.Get<CWheatRcvDoc>(dbs, xwrd.ID);

                    wheatRcvDoc.WheatSupplier = this.WheatSupplier;
                    wheatRcvDoc.BasePrice = this.BasePrice;
                    wheatRcvDoc.KiloTransCost = this.TransportCost;
                    wheatRcvDoc.Carrier = this.Carrier;

                    wheatRcvDoc.Save(dbs);
                    dbs.Commit();
                }
                catch (Exception ex)
                {
                    dbs.Rollback();
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies only PortSource into each receipt's Source and saves it with SaveSafe on that
        /// receipt's session; this method calls no Commit itself.
        /// </summary>
        public void PropagatePortSourceChange()
        {
            DBSession dbsn = new DBSession();
            System.Collections.Generic.IList<CWheatRcvDoc> wheatRcvDocs = null;
            try
            {
                wheatRcvDocs = dbsn.Session.CreateQuery("from CWheatRcvDoc w where WheatDoc.ID=" + this.ID.ToString() + " order by w.GenericDoc.DocDate asc")
                    .List<CWheatRcvDoc>();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dbsn.Close();
            }
            foreach (CWheatRcvDoc xwrd in wheatRcvDocs)
            {
                DBSession dbs = new DBSession();
                try
                {
                    CWheatRcvDoc wheatRcvDoc = CPersistable.Get<CWheatRcvDoc>(dbs, xwrd.ID);
                    wheatRcvDoc.Source = this.PortSource;
                    wheatRcvDoc.SaveSafe(dbs);
                }
                catch (Exception ex)
                {
                    dbs.Rollback();
                    throw new Exception(ex.Message);
                }
            }
        }
        #endregion
    }
}
