/*
 * Models a wheat receipt posted against a wheat order (WheatDoc) and tied to a weighbridge record
 * (Weigh). DocAmount drives the derived values: drop weights, final weight, transport cost and
 * total price. Save(dbs) works in a fixed order. For a Valid document it assigns a number per kind
 * and year, runs Validate and labels the weighing. Then, for every document, it rebuilds the
 * linked inventory input document and the general-ledger lines, saves the weighing and calls the
 * base save, all in one session. Static GetX helpers load a receipt with its inventory items and
 * ledger items fetched in the same NHibernate query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvorio.Kernel;
using Solvorio.Common;
using Solvorio.AccessControl;
using Solvorio.Customer;
using Solvorio.Inventory;
using Solvorio.WheatSupplier;
using Solvorio.Good;
using NHibernate;
using NHibernate.Transform;
using Solvorio.Person;

namespace Solvorio.Flour
{
    /// <summary>
    /// A financial document for received wheat. ILoggable supplies the number, date and title used
    /// for its log entries.
    /// </summary>
    public class CWheatRcvDoc : CFinDoc, ILoggable
    {
        IGood good;
        private int radifNo;
        private double rcvDocAmount;
        private double docAmount;
        private CWeighing weigh;
        private IWheatSupplier wheatSupplier;
        private CPortSource source;
        private CWheatDoc wheatDoc;
        private CInvDoc invDoc;
        private double effectiveDrop;
        private double ineffectiveDrop;
        private CBaseUser creatorUser;
        private CBaseUser editorUser;
        private bool printOwnerName;
        private string comments;
        private double basePrice;
        private double kiloTransCost;
        private double serviceTransCost;
        private CCarrier carrier;
        /// <summary>
        /// Selects the numbering series: GetNewDocNo counts only documents of the same kind, so
        /// each kind has its own sequence per year.
        /// </summary>
        private EWheatDocKind wheatRcvDocKind;
        /// <summary>
        /// The six type fields are independent classification axes. Each is exposed as an enum
        /// property, a pair or trio of boolean flags, and a Farsi title.
        /// </summary>
        private EWheatType1 wheatType1;
        private EWheatType2 wheatType2;
        private EWheatType3 wheatType3;
        private EWheatType4 wheatType4;
        private EWheatType5 wheatType5;
        private EWheatType6 wheatType6;
        private int printCount;
        /// <summary>
        /// Holds the prepayment balance read while ledger lines are generated. That value caps how
        /// much of the price is credited to the prepayment account.
        /// </summary>
        private double remainForPrePaid;

        public bool PrintOwnerName { get => printOwnerName; set => printOwnerName = value; }
        public string Comments { get => comments; set => comments = value; }

        public EWheatDocKind WheatRcvDocKind { get => wheatRcvDocKind; set => wheatRcvDocKind = value; }
        /// <summary>
        /// Any kind other than One maps to the second label.
        /// </summary>
        public string WheatRcvDocKindText { get => WheatRcvDocKind == EWheatDocKind.One ? "يك" : "دو"; }
        public EWheatType1 WheatType1 { get => wheatType1; set => wheatType1 = value; }
        /// <summary>
        /// These flag setters only act on true; assigning false leaves the enum unchanged. A group
        /// of option buttons bound to one axis therefore selects a value by setting its own flag
        /// true. Example: with wheatType2 = DEROUM, IsDerom = false keeps DEROUM, while IsSakht =
        /// true switches to SAKHT.
        /// </summary>
        public bool IsDakheli { get => wheatType1 == EWheatType1.DAKHELI; set { if (value) { wheatType1 = EWheatType1.DAKHELI; } } }
        public bool IsKhareji { get => wheatType1 == EWheatType1.KHAREJI; set { if (value) { wheatType1 = EWheatType1.KHAREJI; } } }
        public EWheatType2 WheatType2 { get => wheatType2; set => wheatType2 = value; }
        public bool IsDerom { get => wheatType2 == EWheatType2.DEROUM; set { if (value) { wheatType2 = EWheatType2.DEROUM; } } }
        public bool IsSakht { get => wheatType2 == EWheatType2.SAKHT; set { if (value) { wheatType2 = EWheatType2.SAKHT; } } }
        public bool IsNarm { get => wheatType2 == EWheatType2.NARM; set { if (value) { wheatType2 = EWheatType2.NARM; } } }
        public EWheatType3 WheatType3 { get => wheatType3; set => wheatType3 = value; }
        public bool IsShishee { get => wheatType3 == EWheatType3.SHISHEIE; set { if (value) { wheatType3 = EWheatType3.SHISHEIE; } } }
        public bool IsArdi { get => wheatType3 == EWheatType3.ARDI; set { if (value) { wheatType3 = EWheatType3.ARDI; } } }
        public EWheatType4 WheatType4 { get => wheatType4; set => wheatType4 = value; }
        public bool IsGHermez { get => wheatType4 == EWheatType4.GHERMEZ; set { if (value) { wheatType4 = EWheatType4.GHERMEZ; } } }
        public bool IsSefid { get => wheatType4 == EWheatType4.SEFID; set { if (value) { wheatType4 = EWheatType4.SEFID; } } }
        public EWheatType5 WheatType5 { get => wheatType5; set => wheatType5 = value; }
        public bool IsBahareh { get => wheatType5 == EWheatType5.BAHAREH; set { if (value) { wheatType5 = EWheatType5.BAHAREH; } } }
        public bool IsPaeezeh { get => wheatType5 == EWheatType5.PAEEZEH; set { if (value) { wheatType5 = EWheatType5.PAEEZEH; } } }
        public EWheatType6 WheatType6 { get => wheatType6; set => wheatType6 = value; }
        public bool IsDeimi { get => wheatType6 == EWheatType6.DEYM; set { if (value) { wheatType6 = EWheatType6.DEYM; } } }
        public bool IsAbi { get => wheatType6 == EWheatType6.ABI; set { if (value) { wheatType6 = EWheatType6.ABI; } } }

        public CWheatRcvDoc()
        {
            AppClassName = "Solvorio.Flour.CWheatRcvDoc";
        }

        /// <summary>
        /// Defaults to Valid. An InValid document skips numbering and Validate on save, has its
        /// inventory document removed and gets no ledger lines.
        /// </summary>
        private EValidation validation = EValidation.Valid;

        public override string DocTypeTitle => "خريد گندم";
        public override string BizType => "WheatRcvDoc";

        public IGood Good { get => good; set => good = value; }
        public string GoodName { get => this.Good != null ? this.Good.Name : ""; }
        public int RadifNo { get => radifNo; set => radifNo = value; }  // Reception Doc Radif Number
        public double RcvDocAmount { get => rcvDocAmount; set => rcvDocAmount = value; }  // Reception Doc Amount
        public double DocAmount { get => docAmount; set => docAmount = value; }  // Delivery Doc Amount
        public CWeighing Weigh { get => weigh; set => weigh = value; }  // Weight Document
        public CPortSource Source { get => source; set => source = value; }  
        /// <summary>
        /// Reads 0 when there is no source. The setter loads the entity through CPersistable.Get,
        /// so assigning an ID replaces the Source reference. WheatDepo and WheatDoc IDs follow the
        /// same pattern.
        /// </summary>
        public int PortSourceID
        {
            get { if (Source == null) return 0; else return Source.ID; }
            set { Source = (CPortSource)CPersistable.Get(typeof(CPortSource), value); }
        }
        public string PortSourceName { get => Source == null ? "-" : Source.Name; }

        private CWheatDepo wheatDepo;
        public CWheatDepo WheatDepo { get => wheatDepo; set => wheatDepo = value; }
        public int wheatDepoID
        {
            get { if (WheatDepo == null) return 0; else return WheatDepo.ID; }
            set { WheatDepo = (CWheatDepo)CPersistable.Get(typeof(CWheatDepo), value); }
        }
        public string WheatDepoName { get => WheatDepo == null ? "-" : WheatDepo.Name; }

        public CWheatDoc WheatDoc { get => wheatDoc; set => wheatDoc = value; }
        public int WheatDocID
        {
            get { if (WheatDoc == null) return 0; else return WheatDoc.ID; }
            set { WheatDoc = (CWheatDoc)CPersistable.Get(typeof(CWheatDoc), value); }
        }

        public string WheatDocNo { get => (WheatDoc != null) ? WheatDoc.ManualDocNo : ""; }  
        public string WheatDocDate { get => (WheatDoc != null) ? WheatDoc.DocDate : ""; }
        /// <summary>
        /// Falls back to 0 without an order, which Validate compares DocAmount against.
        /// </summary>
        public double WheatDoctRemainAmount { get => (WheatDoc != null) ? WheatDoc.RemainAmount : 0; }
        public double WheatDocAmount { get => (WheatDoc != null) ? WheatDoc.DocAmount : 0; }  

        public IWheatSupplier WheatSupplier { get => wheatSupplier; set => wheatSupplier = value; }

        public CInvDoc InvDoc { get => invDoc; set => invDoc = value; }
        /// <summary>
        /// Setting a stock on a document with no inventory document creates an unsaved CInvDoc
        /// shell. When that shell has a Stock, GenerateInvDoc later rebuilds a fresh document on
        /// that stock instead of the default one.
        /// </summary>
        public Object StockID { get => InvDoc == null ? null : InvDoc.StockID; set { if (InvDoc == null) InvDoc = new CInvDoc(); InvDoc.StockID = value; } }

        public double EffectiveDrop { get => effectiveDrop; set => effectiveDrop = value; }  
        public double InEffectiveDrop { get => ineffectiveDrop; set => ineffectiveDrop = value; }
        public int WheatSupplierID { get => WheatSupplier!=null? WheatSupplier.ID:0; set => WheatSupplier = (IWheatSupplier)CPersistable.Get(typeof(IWheatSupplier), value); }
        public string WheatSupplierName { get => this.WheatSupplier != null ? this.WheatSupplier.Name : ""; }
        /// <summary>
        /// Besides loading the weighing, the setter copies the weighing's second date into DocDate,
        /// but only when DocDate is null or empty; an existing date is kept.
        /// </summary>
        public int WeighID { get => Weigh==null?0:Weigh.ID; set { Weigh = CPersistable.Get<CWeighing>(value); if (Weigh!=null) if (DocDate==null || DocDate.Equals("")) DocDate = Weigh.Date2; } }
        public int WeighDocNo { get => Weigh != null ? Weigh.DocNo : 0; }
        public string WeighFullDateTime { get => Weigh != null ? Weigh.FullDateTime1 : ""; }  
        /// <summary>
        /// Stays 0 until the second weighing is recorded. After that it is the loaded weight minus
        /// the empty weight. Example: Weigh1 32000 and Weigh2 12000 give 20000.
        /// </summary>
        public double WeighingAmount { get => Weigh != null && Weigh.Weigh2 > 0 ? WeighWithLoad - WeighWithoutLoad : 0; }
        public double WeighOfLoad { get => Weigh != null ? Weigh.WeighOfLoad : 0; }  
        public double WeighOfLoadReal { get => Weigh != null ? Weigh.WeighOfLoadReal : 0; }
        public string DriverName { get => Weigh != null ? Weigh.DriverName : ""; }
        public string TruckNumber { get => Weigh != null ? Weigh.TruckNumber : ""; }
        public CTruckType TruckType { get => Weigh != null ? Weigh.TruckType : null; }
        /// <summary>
        /// Drops everything up to and including the first hyphen. Example: "AB-1234" gives "1234";
        /// a number without a hyphen is returned unchanged.
        /// </summary>
        public string TruckNumberWithOutIran { get => (TruckNumber.Contains("-")) ? TruckNumber.Substring(TruckNumber.IndexOf("-") + 1) : TruckNumber; }
        public int WeighWithLoad { get => Weigh != null ? Weigh.Weigh1 : 0; }
        public int WeighWithoutLoad { get => Weigh != null ? Weigh.Weigh2 : 0; }  
        /// <summary>
        /// The drop percentages are applied to DocAmount and rounded with Math.Round's default
        /// banker's rounding. Example: DocAmount 20000 with EffectiveDrop 1.5 gives 300, and
        /// InEffectiveDrop 0.5 gives 100.
        /// </summary>
        public double EffectiveDropWeight { get => Math.Round(DocAmount * EffectiveDrop / 100); }
        public double InEffectiveDropWeight { get => Math.Round(DocAmount * InEffectiveDrop / 100); }
        /// <summary>
        /// Continuing the example, FinalWeight is 20000 − (300 + 100) = 19600. With a zero
        /// DocAmount it is 0 rather than a negative value.
        /// </summary>
        public double FinalWeight { get => (DocAmount != 0) ? DocAmount - (EffectiveDropWeight + InEffectiveDropWeight) : 0; }
        /// <summary>
        /// Declared amount minus the weighbridge load weight. A positive value means more was
        /// declared than weighed.
        /// </summary>
        public double VarianceAmount { get => DocAmount - WeighOfLoad; }  
        public CBaseUser CreatorUser { get => creatorUser; set => creatorUser = value; }
        public string CreatorUserName { get => CreatorUser != null ? " صادر كننده : " + CreatorUser.Name : ""; }
        public CBaseUser EditorUser { get => editorUser; set => editorUser = value; }
        public string EditorUserName { get => EditorUser != null ? "  ويرايش كننده : " + EditorUser.Name + "-" + LastEditText : ""; }
        public DateTime LastEdit { get => lastEdit; set => lastEdit = value; }
        public string LastEditText { get
            {
                // Shows the conversion of lastEdit's default date until SetCreatorOrEditor has run
                // on this instance.
                return BehDateTime.CorrectDate(BehDateTime.M2S(LastEdit.Year, LastEdit.Month, LastEdit.Day));
            }
        }
        public int PrintCount { get => printCount; set => printCount = value; }
        /// <summary>
        /// A stored price of 0 means "use the order's price". Example: with basePrice 0 and
        /// WheatDoc.BasePrice 25000, the result is 25000. Because of this, setting 0 cannot force a
        /// zero price while an order with a price is attached.
        /// </summary>
        public double BasePrice { get => basePrice==0? (WheatDoc!=null)? WheatDoc.BasePrice:0:basePrice; set => basePrice = value; }
        public double KiloTransCost { get => kiloTransCost; set => kiloTransCost = value; }
        public double ServiceTransCost { get => serviceTransCost; set => serviceTransCost = value; }
        public string WheatTypeText1 { get => CFlourMgr.GetFarsiTitle(typeof(EWheatType1), ((int)wheatType1)); }
        public string WheatTypeText2 { get => CFlourMgr.GetFarsiTitle(typeof(EWheatType2), ((int)wheatType2)); }
        public string WheatTypeText3 { get => CFlourMgr.GetFarsiTitle(typeof(EWheatType3), ((int)wheatType3)); }
        public string WheatTypeText4 { get => CFlourMgr.GetFarsiTitle(typeof(EWheatType4), ((int)wheatType4)); }
        public string WheatTypeText5 { get => CFlourMgr.GetFarsiTitle(typeof(EWheatType5), ((int)wheatType5)); }
        public string WheatTypeText6 { get => CFlourMgr.GetFarsiTitle(typeof(EWheatType6), ((int)wheatType6)); }
        public CCarrier Carrier { get => carrier; set => carrier = value; }

        /// <summary>
        /// A per-kilo rate wins whenever it is positive. Example: 150 × 20000 = 3,000,000.
        /// Otherwise the flat service cost is used unrounded. Validate rejects documents that carry
        /// both kinds of cost.
        /// </summary>
        public double TransCost { get =>  KiloTransCost > 0 ? Math.Round(KiloTransCost * DocAmount) : serviceTransCost;}
        /// <summary>
        /// Excludes transport and is not rounded. Example: 25000 × 20000 = 500,000,000.
        /// </summary>
        public double TotalPrice { get => BasePrice * DocAmount; }

        /// <summary>
        /// The first call records the creator and later calls record the editor. Documents made by
        /// New already have a creator, so for them this always sets the editor. The edit time comes
        /// from HBFactory.GetSQLDateTime.
        /// </summary>
        public void SetCreatorOrEditor()
        {
            if (creatorUser == null)
                this.creatorUser = AccessMgr.Instance().CurrentUser;
            else
                this.editorUser = AccessMgr.Instance().CurrentUser;
            this.lastEdit = HBFactory.Instance().GetSQLDateTime();
        }

        public EValidation Validation { get => validation; set => validation = value; }
        /// <summary>
        /// Any value other than Valid or InValid yields an empty title.
        /// </summary>
        public string ValidationTitle
        {
            get
            {
                switch (Validation)
                {
                    case EValidation.Valid:
                        return "معتبر";
                    case EValidation.InValid:
                        return "باطل";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Stays at its default until SetCreatorOrEditor or the LastEdit setter assigns a value.
        /// </summary>
        private DateTime lastEdit = new DateTime(2000, 1, 1);
 
        /// <summary>
        /// Searches only the current fiscal year, using that year's start and end dates. It does
        /// not filter by kind or validation, so when numbers repeat across kinds the first match is
        /// returned.
        /// </summary>
        public static CWheatRcvDoc GetByDocNo(int xDocNo)
        {
            string cnd = "d.GenericDoc.DocNo=" + xDocNo.ToString();
            cnd = Condition.Merge(cnd, Condition.Make("d.GenericDoc.DocDate", CKernelMgr.Instance().CurrentYear.StartDate, CKernelMgr.Instance().CurrentYear.EndDate));
            DBSession dbs = new DBSession();
            CWheatRcvDoc doc = (CWheatRcvDoc)dbs.GetFirstResult("From CWheatRcvDoc d Where " + cnd);
            dbs.Close();
            return doc;
        }

        /// <summary>
        /// Fills the defaults: current user as creator, the first wheat-type good, today's Shamsi
        /// date and Draft status. No DocNo is assigned here; Save numbers the document.
        /// </summary>
        public static CWheatRcvDoc New(DBSession dbs)
        {
            CWheatRcvDoc d = new CWheatRcvDoc();
            d.CreatorUser = AccessMgr.Instance().CurrentUser;
            d.Good = (IGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Wheat)[0];
            d.DocDate = BehDateTime.ShamsiToday();
            d.DocStatus = EDocStatus.Draft;
            return d;
        }
        /// <summary>
        /// Uses a session of its own and closes it before returning.
        /// </summary>
        public static CWheatRcvDoc New()
        {
            DBSession dbs = new DBSession();
            CWheatRcvDoc d = New(dbs);
            dbs.Close();
            return d;
        }
        /// <summary>
        /// Weigh must be set on every path, because GenerateInvDoc, GenerateGenLdItems and
        /// Weigh.Save all dereference it even for InValid documents.
        /// </summary>
        public override void Save(DBSession dbs)
        {
            try
            {
                // GetX opens its own session, so olddoc holds the previously stored values,
                // notably the old DocAmount used by Validate. For a new document no row matches,
                // and GetX returns null.
                CWheatRcvDoc olddoc = GetX(ID);
                if (Validation == EValidation.Valid)
                {
                    // The number is assigned before Validate so its DocNo == 0 check can pass. An
                    // edited document keeps its number even if its kind or date changes.
                    if (IsNew) DocNo = GetNewDocNo(dbs);
                    this.Validate(olddoc);
                    Weigh.UsageTitle = "رسيد:" + DocNo;
                    Log.SuspendLogging();
                    Log.ResumeLogging();
                }
                // Runs for InValid documents too, so that an existing inventory document gets
                // removed.
                GenerateInvDoc(dbs);
                GenerateGenLdItems(dbs);
                // The weighing and the base document are saved in the same session as the
                // generated records, so one commit or rollback covers them all.
                Weigh.Save(dbs);
                base.Save(dbs);
            }
            finally
            {
                // Resumes logging whether or not the steps above threw.
                Log.ResumeLogging();
            }
        }

        /// <summary>
        /// Wraps Save(dbs) in a new session, committing on success and rolling back before
        /// rethrowing on failure.
        /// </summary>
        public override void Save()
        {
            DBSession dbs = new DBSession();
            try
            {
                this.Save(dbs);
                dbs.Commit();
            }
            catch (Exception ex)
            {
                dbs.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Persists only this entity, skipping numbering, Validate and inventory and ledger
        /// generation, and commits at once.
        /// </summary>
        public void SaveSafe(DBSession dbs)
        {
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
        public void SaveSafe()
        {
            DBSession dbs = new DBSession();
            try
            {
                this.SaveSafe(dbs);
            }
            catch (Exception ex)
            {
                dbs.Rollback();
                throw ex;
            }
        }
        /// <summary>
        /// Accepts DocAmount inside a percentage band around the weighbridge load. Example: an
        /// allowed difference of 2 and WeighOfLoad 20000 give a band of 19600 to 20400, so 20500
        /// throws. The check is skipped until the second weighing exists or while DocAmount is 0.
        /// </summary>
        public void ValidateDocAmount()
        {
            double diff = CFlourMgr.Instance().GetAllowedDiffWeighFourWheat() * WeighOfLoad / 100;
            double docUp = WeighOfLoad + diff;
            double docDown = WeighOfLoad - diff;
            if ((Weigh.Weigh2 > 0 && DocAmount != 0) && (DocAmount < docDown | DocAmount > docUp))
            {
                throw new UIValidateException("DocAmount",
                                           "  وزن اعلاميه خارج از وزن قابل قبول  " + docDown + " تا " + docUp + "مي باشد!  ");
            }
        }
        /// <summary>
        /// Checks run in order and the first failure throws a UIValidateException keyed to a field
        /// or control name. For a new document DocAmount may not exceed the order's remaining
        /// amount. An edited document may also use its own stored amount. Example: remain 5000 and
        /// old amount 20000 allow up to 25000.
        /// </summary>
        public void Validate(CWheatRcvDoc xolddoc)
        {
            if (Weigh == null)
                throw new UIValidateException("WeighID", "لطفا  شماره توزين را وارد کنيد");
            if (Weigh.Weigh1 == 0)
                throw new UIValidateException("btnWheiging1", "باسكول اول را انجام دهيد");
            // With no order attached the remaining amount reads 0. A new document with a positive
            // amount therefore stops here before reaching the order check below.
            if (IsNew && DocAmount > WheatDoctRemainAmount)
                throw new UIValidateException("DocAmount", "وزن اعلاميه از مقدار مانده حواله بيشتر است");
            if(!IsNew && DocAmount > (WheatDoctRemainAmount+xolddoc.DocAmount))
                throw new UIValidateException("DocAmount", "وزن اعلاميه از مقدار مانده حواله بيشتر است");
            if (WheatDoc == null)
                throw new UIValidateException("WheatDocID", "لطفا شماره حواله را وارد کنيد");
            if (Good == null)
                throw new UIValidateException("GoodID", "لطفا جنس را انتخاب کنيد");
            if (DocNo == 0)
                throw new UIValidateException("DocNo", "لطفا شماره رسید را وارد کنيد");
            if (BehOther.Empty(DocDate))
                throw new UIValidateException("DocDate", "لطفا تاريخ رسيد را وارد کنيد");            
            if (DocAmount == 0)
                throw new UIValidateException("DocAmount", "لطفاوزن اعلاميه را وارد کنيد");  
            if (WheatSupplier == null)
                throw new UIValidateException("WheatSupplier", "لطفا نام فروشنده گندم را وارد کنيد");
            // The transport checks apply only when a carrier-debt account is configured. A cost
            // requires a carrier, a carrier requires a cost once DocAmount is set, and the
            // per-kilo and service costs are mutually exclusive.
            if (CFlourMgr.Instance().GetFlourAccountCarrierDebt != null)
            {
                if (TransCost != 0 && Carrier == null)
                    throw new UIValidateException("Carrier", "لطفا پيمانكار حمل را وارد کنيد");
                if (Carrier != null && TransCost == 0 && DocAmount != 0)
                    throw new UIValidateException("KiloTransCost", "لطفا هزينه حمل را وارد کنيد");
                if (ServiceTransCost != 0 && KiloTransCost != 0)
                    throw new UIValidateException("ServiceTransCost", "هزينه حمل بايد سرويسي يا كيلويي باشد");
            }
            this.ValidateDocAmount();
            // RcvDocAmount is checked against the order's remaining amount only when the document
            // is new.
            if (IsNew)
            {
                if (RcvDocAmount > WheatDoc.RemainAmount)
                    throw new UIValidateException("RcvDocAmount", "وزن اعلاميه از مقدار باقيمانده حواله بيشتر است");
            }

        }

        /// <summary>
        /// This has no year filter: with numbers repeating across years or kinds it returns the
        /// first match.
        /// </summary>
        public static CWheatRcvDoc GetWheatRcvDocByDocNo(int xDocNo)
        {
            DBSession dbs = new DBSession();
            try
            {
                // SetMaxResults(1) keeps UniqueResult from failing when several rows share the
                // number. It yields null when none match.
                return (CWheatRcvDoc)dbs.Session.CreateQuery("From CWheatRcvDoc d Where d.GenericDoc.DocNo=" + Convert.ToString(xDocNo)).SetMaxResults(1).UniqueResult();
            }
            finally { dbs.Close(); }
        }

        public override string ToString()
        {
            return "رسيد " + DocNo;
        }

        /// <summary>
        /// Returns one more than the highest Valid number of the given kind within the Shamsi year
        /// containing DocDate. InValid documents are ignored, so their numbers can be issued again.
        /// Example: a maximum of 57 gives 58, and no rows gives 1. DocDate must be set, since it
        /// picks the year.
        /// </summary>
        public int GetNewDocNo(DBSession dbs, EWheatDocKind xkind)
        {
            ISession s = dbs.Session;
            string q = @"select max(GenericDoc.DocNo) from CWheatRcvDoc 
                 where  WheatRcvDocKind={0} and Validation={1} and GenericDoc.DocDate between :firstDay  And  :lastDay";
            object maxDocNo = s.CreateQuery(String.Format(q, (int)xkind, (int)EValidation.Valid))
                                     .SetParameter("firstDay", BehDateTime.getFirstDayOfYear(DocDate))
                                     .SetParameter("lastDay", BehDateTime.getLastDayOfYear(DocDate)).UniqueResult();
            if (maxDocNo == null)
                return 1;
            else
                return int.Parse(maxDocNo.ToString()) + 1;
        }

        /// <summary>
        /// Uses a session of its own and closes it before returning.
        /// </summary>
        public int GetNewDocNo(EWheatDocKind xkind)
        {
            DBSession dbs = new DBSession();
            int result = this.GetNewDocNo(dbs, xkind);
            dbs.Close();
            return result;
        }
        /// <summary>
        /// Numbers within the document's current kind.
        /// </summary>
        public override int GetNewDocNo(DBSession dbs)
        {
            return GetNewDocNo(dbs, WheatRcvDocKind);
        }

        /// <summary>
        /// Existing items are cleared first. Nothing else happens until the second weighing is
        /// recorded. After that, a Valid document gets a single-item input document, and an InValid
        /// one has its inventory document demoted and deleted.
        /// </summary>
        void GenerateInvDoc(DBSession dbs)
        {
            if (InvDoc != null && InvDoc.Items != null) InvDoc.Items.Clear();
            if (Weigh.Weigh2 > 0)
            {
                if (Validation == EValidation.Valid)
                {
                    try
                    {
                        // Uses the first stock defined for the wheat good, and also sets it as the
                        // inventory manager's CurrentStock, which is shared state.
                        IList<CStock> stocks = CInventoryMgr.Instance().GetStocks((IInvGood)this.Good);
                        if (stocks.Count == 0) 
                            throw new Exception("انباري براي كالاي " + this.Good.Name + " تعريف نشده! ");
                        CStock stock = stocks[0];
                        CInventoryMgr.Instance().CurrentStock = stock;
                        // A new document is built on the first stock of the wheat good. A new
                        // one that already has a stock is recreated on that stock; a saved one
                        // is kept and amended.
                        if (InvDoc == null || (InvDoc.IsNew && InvDoc.Stock == null)) 
                            InvDoc = CInvDoc.New(EInvDocType.Input, stock, dbs);
                        else if (InvDoc.IsNew)
                            InvDoc = CInvDoc.New(EInvDocType.Input, InvDoc.Stock, dbs);
                        InvDoc.DocDate = DocDate;
                        InvDoc.Items.Clear();
                        // A saved inventory document is returned to draft before it is refilled,
                        // so it can be amended and then confirmed again below.
                        if (!InvDoc.IsNew) InvDoc.DownToDraft(dbs);
                        CInvDocItem item = InvDoc.NewItem();
                        item.Good = this.Good;
                        item.UnitID = this.Good.Unit.ID;
                        item.InputQty = DocAmount;
                        item.Qty = DocAmount;
                        InvDoc.Comments = " رسيد گندم " + this.DocNo + " از حواله " + WheatDoc.ManualDocNo;
                        InvDoc.InvDocKindID = CFlourMgr.Instance().GetWheatInvDocKindID();
                        // Spreads transport over the quantity. Example: 25000 + 3,000,000 / 20000
                        // = 25150 per unit, and an amount of 500,000,000 + 3,000,000 =
                        // 503,000,000. Validate rejects a zero DocAmount on the Valid path, which
                        // keeps this division finite.
                        item.UnitAmount = BasePrice + (TransCost/ DocAmount);
                        item.Amount = TotalPrice + TransCost;
                        InvDoc.Items.Add(item);
                        // A priced item gets a full confirmation; a zero-priced one is confirmed
                        // for quantity only.
                        if (item.UnitAmount > 0)
                            InvDoc.UpToConfirm(dbs);
                        else
                            InvDoc.UpToQtyConfirm(dbs);
                    }
                    catch (Exception ex)
                    {
                        // Rewraps any failure, keeping only the inner message.
                        throw new Exception("توليد پيش نويس رسيد انبار با خطا مواجه شد! علت خطا: " + ex.Message);
                    }
                }
                else
                {
                    // The reference is cleared before the delete, so this document no longer
                    // points at the removed inventory row when it is saved.
                    if (InvDoc != null)
                    {
                        try
                        {
                            if (!InvDoc.IsNew) InvDoc.DownToDraft(dbs);
                            CInvDoc d = InvDoc;
                            InvDoc = null;
                            dbs.Session.Delete(d);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("حذف رسيد انبار مرتبط با خطا مواجه شد!: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires the creditor and wheat-stock accounts to be configured. GenerateGenLdItems
        /// calls this first, even for InValid documents.
        /// </summary>
        public void ValidateParam()
        {
            if (CFlourMgr.Instance().GetFlourAccountCredit == null)
                throw new CException("معين بستانكاران نامشخص است");
            if (CFlourMgr.Instance().GetFlourAccountWheatAmount == null)
                throw new CException("معين موجودي مواد اوليه نامشخص است");
        }

        /// <summary>
        /// Rebuilds the ledger lines once the second weighing exists. The wheat-stock account is
        /// debited, and the price is credited first to the supplier's prepayment balance and then
        /// to the creditor account. Transport is credited to the carrier. When the carrier-debt and
        /// wheat-stock accounts share a LogDocNo, transport gets a separate debit line on the
        /// carrier-debt account. Otherwise it is added to the wheat debit. Both paths balance.
        /// </summary>
        public override void GenerateGenLdItems(DBSession dbs)
        {
            ValidateParam();
            GenLdItems.Clear();
            if (Weigh.Weigh2 != 0)
            {
                try
                {
                    if (Validation == EValidation.Valid)
                    {
                        CPlace plc = null;
                        if (CKernelMgr.Instance().UsePlace) plc = CKernelMgr.Instance().DefaultPlace;
                        int RowNoCounter = 0;
                        CGenLd genld = CKernelMgr.Instance().GetGenLd(dbs, DocDate);
                        
                        CGenLdItem gldi = new CGenLdItem();
                        gldi.RowNo = ++RowNoCounter;
                        gldi.ItemDate = this.DocDate;
                        gldi.GenLd = genld;
                        gldi.Dsc = gldi.Dsc + "رسيد " + this.DocNo.ToString() + " حواله " + WheatDoc.ManualDocNo
                                    + "  مقدار " + DocAmount + " في  " + this.BasePrice;
                        gldi.Account = CFlourMgr.Instance().GetFlourAccountWheatAmount;
                        gldi.Debit = TotalPrice;
                        if (CFlourMgr.Instance().GetFlourAccountCarrierDebt != null)
                        {
                            // Example: with different LogDocNo values, total 500,000,000 and
                            // transport 3,000,000, the wheat debit becomes 503,000,000.
                            if (CFlourMgr.Instance().GetFlourAccountWheatAmount.LogDocNo != CFlourMgr.Instance().GetFlourAccountCarrierDebt.LogDocNo)
                            {
                                gldi.Debit += TransCost;
                            }
                        }
                        gldi.Credit = 0;
                        gldi.Place = plc;
                        gldi.Center = null; gldi.DocRefNo = null;
                        if (gldi.Debit != 0) AddGenLdItem(gldi);

                        var count = GenLdItems.Count;
                        if (CFlourMgr.Instance().GetFlourAccountCarrierDebt != null)
                        {
                            // Validate requires a carrier whenever a transport cost is set and
                            // this account is configured, so this credit matches the transport
                            // debit above.
                            if (TransCost > 0 && Carrier != null)
                            {
                                // اگر حساب موجوی گاندم با حساب بستانکاران ازاد یکی نباشد اين قسمت به دوبار
                                //  در سند تکرار می شود پس برای اين شرط اضافه شد
                                if (CFlourMgr.Instance().GetFlourAccountWheatAmount.LogDocNo == CFlourMgr.Instance().GetFlourAccountCarrierDebt.LogDocNo)
                                {
                                    gldi = new CGenLdItem();
                                    gldi.RowNo = ++RowNoCounter;
                                    gldi.ItemDate = this.DocDate;
                                    gldi.GenLd = genld;
                                    gldi.Dsc = gldi.Dsc + " بابت هزينه حمل  رسيد " + this.DocNo.ToString() + " حواله " + WheatDoc.ManualDocNo;
                                    gldi.Account = CFlourMgr.Instance().GetFlourAccountCarrierDebt;
                                    gldi.Debit = TransCost;
                                    gldi.Credit = 0;
                                    gldi.Place = plc;
                                    gldi.Center = null; gldi.DocRefNo = null;
                                    if (gldi.Debit != 0) AddGenLdItem(gldi);
                                }
                                gldi = new CGenLdItem();
                                gldi.RowNo = ++RowNoCounter;
                                gldi.ItemDate = this.DocDate;
                                gldi.GenLd = genld;
                                gldi.Dsc = gldi.Dsc + " بابت هزينه حمل  رسيد " + this.DocNo.ToString() + " حواله " + WheatDoc.ManualDocNo;
                                gldi.Debit = 0;
                                gldi.Credit = TransCost;
                                gldi.Account = CFlourMgr.Instance().GetFlourAccountCredit;
                                gldi.SubSb = (Carrier != null) ? Carrier.SubSb : WheatSupplier.SubSb;
                                gldi.Place = plc;
                                gldi.Center = null; gldi.DocRefNo = null;
                                AddGenLdItem(gldi);
                            }
                        }

                        // Reads the supplier's prepayment balance at the document date. When no
                        // prepayment account is configured, the field keeps its previous value.
                        CAccount acc = CFlourMgr.Instance().GetFlourAccountPrePayAmount;
                        if (acc != null) RemainForPrePaid = acc.GetRemain(dbs, WheatSupplier.SubSb, null, this.DocDate);
                        // Example: a balance of 200,000,000 against a total of 500,000,000 gives a
                        // 200,000,000 prepayment credit. A negative balance gives 0.
                        double payid = Math.Min(RemainForPrePaid, TotalPrice);
                        if (RemainForPrePaid < 0) payid = 0;
                        if (payid > 0 && acc != null)  
                        {
                            gldi = new CGenLdItem();
                            gldi.RowNo = ++RowNoCounter;
                            gldi.ItemDate = this.DocDate;
                            gldi.GenLd = genld;
                            gldi.Dsc = gldi.Dsc + "رسيد " + this.DocNo.ToString() + " حواله " + WheatDoc.ManualDocNo
                                     + " مقدار " + DocAmount + " في  " + BasePrice;
                            gldi.Debit = 0;
                            gldi.Credit = payid;
                            gldi.Account = acc;
                            gldi.SubSb = WheatSupplier.SubSb;
                            gldi.Place = plc;
                            gldi.Center = null; gldi.DocRefNo = null;
                            AddGenLdItem(gldi);
                        }
                        // The rest of the price goes to the creditor account. Continuing the
                        // example, that is 300,000,000. When the prepayment covers the whole
                        // price, no line is added.
                        if (payid < TotalPrice)
                        {
                            gldi = new CGenLdItem();
                            gldi.RowNo = ++RowNoCounter;
                            gldi.ItemDate = this.DocDate;
                            gldi.GenLd = genld;
                            gldi.Dsc = gldi.Dsc + "رسيد " + this.DocNo.ToString() + " حواله " + WheatDoc.ManualDocNo
                                     + " مقدار " + DocAmount + " في  " + BasePrice;
                            gldi.Debit = 0;
                            gldi.Credit = TotalPrice - payid;
                            gldi.Account = CFlourMgr.Instance().GetFlourAccountCredit;
                            gldi.SubSb = WheatSupplier.SubSb;
                            gldi.Place = plc;
                            gldi.Center = null; gldi.DocRefNo = null;
                            AddGenLdItem(gldi);
                        }
                        GenericDoc.BrfGenLdItems();
                    }
                }
                catch (Exception ex)
                {
                    // Rewraps any failure, keeping only the inner message.
                    throw new Exception("توليد  سند خريد گندم با خطا مواجه شد! علت خطا: " + ex.Message);
                }
            }
        }
        public static CWheatRcvDoc GetX(int xID)
        {
            return GetX("{0}.ID=" + xID);
        }
        /// <summary>
        /// Finds the Valid receipt that uses a weighing. A weighing whose receipts are all InValid
        /// yields none.
        /// </summary>
        public static CWheatRcvDoc GetXByWeighing(int xID)
        {
            return GetX("{0}.Validation=" + (int)EValidation.Valid + " and {0}.Weigh.ID=" + xID);
        }

        /// <summary>
        /// cnd uses {0} for the query alias, which is replaced with "wrd". The fetch joins load
        /// inventory items and both documents' ledger items in one query. DistinctRootEntity
        /// collapses the duplicate roots those joins produce.
        /// </summary>
        public static CWheatRcvDoc GetX(string cnd)
        {
            DBSession dbs = new DBSession();
            try
            {
                cnd = String.Format(cnd, "wrd");
                CWheatRcvDoc d = dbs.Session.CreateQuery(
                    @"from CWheatRcvDoc wrd 
                    left join fetch wrd.InvDoc.Items 
                    left join fetch wrd.InvDoc.GenericDoc.GenLdItems 
                    left join fetch  wrd.GenericDoc.GenLdItems gdis  
                    where " + cnd).SetResultTransformer(Transformers.DistinctRootEntity).SetMaxResults(1)
                    .UniqueResult<CWheatRcvDoc>();
                try
                {
                    // Reading Count loads the collections before the session closes. When no row
                    // matched, d is null. The resulting exception is swallowed, and null is
                    // returned.
                    if (d.invDoc != null) { var tmp = d.invDoc.GenLdItems.Count; };
                    { var tmp = d.GenLdItems.Count; }
                }
                catch { }
                return d;
            }
            finally
            {
                dbs.Close();
            }
        }

        #region ILoggable Members
        /// <summary>
        /// Identity that ILoggable exposes for log entries: the document's own number and date, a
        /// fixed title and the system tag.
        /// </summary>
        public string LogDescription { get { return ""; } }
        public string LogDocDate { get { return DocDate; } }
        public int LogDocNo { get { return DocNo; } }
        public string LogDocTitle { get { return "رسيد ورود"; } }
        public string LogSystem { get { return "FLOUR"; } }

        #endregion

        /// <summary>
        /// Public, but overwritten during ledger generation whenever a prepayment account is
        /// configured.
        /// </summary>
        public double RemainForPrePaid { get => remainForPrePaid; set => remainForPrePaid = value; }
    }
}
