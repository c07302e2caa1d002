/*
 * Holds a port permit that may be tied to one CWeighing, together with its items, a permit number
 * and date, an exit-document number and date, and links to an issued product document and an
 * issued bag document. Save(DBSession) chooses which validation to run from the weighing's weights
 * and the stored port-doc totals. It then numbers the permit within the current year, sets and
 * saves the weighing's usage title, builds the two inventory documents once an exit number exists,
 * saves the permit and updates the delivery status of the linked flour orders and invoices. Save()
 * and SaveSafe open their own DBSession and commit or roll back, while SaveWeighing moves a
 * weighing between permits inside one session. The static queries open and close their own session
 * unless one is passed in.
 */
using System;
using System.Collections.Generic;
using Solvorio.Common;
using Solvorio.Kernel;
using NHibernate.Transform;
using Solvorio.Inventory;
using Solvorio.Sale;
using Solvorio.Person;
using Solvorio.AccessControl;

namespace Solvorio.Flour
{
    /// <summary>
    /// Most weighing-based properties fall back to "" or 0 when no weighing is set.
    /// TruckNumberWithOutIran and UsageTitle read the weighing without that fallback, so they need
    /// one to be set.
    /// </summary>
    public class CPortPermit : CPersistable, ILoggable
    {
        /// <summary>
        /// Assigned by Save from GenerateLastNoForPortPermit when the permit is new, so it counts
        /// up within the current year.
        /// </summary>
        private int number;
        /// <summary>
        /// Stays 0 until a save finds port-doc weight or bag totals, then gets the next yearly
        /// number from GenerateLastNoForPortDoc and keeps it afterwards.
        /// </summary>
        private int docNoPortDoc;
        public int DocNoPortDoc
        {
            get { return docNoPortDoc; }
            set { docNoPortDoc = value; }
        }
        /// <summary>
        /// The numbering queries compare this text against bounds such as year + "/01/01", so it
        /// has to hold a year-first, slash-separated date for those ranges to match it.
        /// </summary>
        private string docDate;
        private string docDatePortDoc;
        public string DocDatePortDoc
        {
            get { return docDatePortDoc; }
            set { docDatePortDoc = value; }
        }
        private bool printOwnerName;
        public bool PrintOwnerName
        {
            get { return printOwnerName; }
            set { printOwnerName = value; }
        }
        public override string ToString()
        {
            return "مجوز " + this.Number;
        }

        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public string DocDate
        {
            get { return docDate; }
            set { docDate = value; }
        }

        public int PersonID
        {
            get { return Weighing != null ? Weighing.PersonID : 0; }
        }

        private CWeighing weighing;
        /// <summary>
        /// Dates that are still empty, or still equal to the old weighing's Date1/Date2, follow the
        /// new weighing, while a date the user changed is kept. For example, DocDate "1400/02/03"
        /// equal to old.Date1 becomes value.Date1, but a DocDate that differs from old.Date1 stays.
        /// Setting null changes neither date.
        /// </summary>
        public CWeighing Weighing
        {
            get { return weighing; }
            set
            {
                if (value != null)
                {
                    if (DocDate == null || DocDate.Equals("") || (weighing != null && DocDate.Equals(weighing.Date1)))
                        DocDate = value.Date1;
                    if (DocDatePortDoc == null || DocDatePortDoc.Equals("") || (weighing != null && DocDatePortDoc.Equals(weighing.Date2)))
                        DocDatePortDoc = value.Date2;
                }
                weighing = value;
            }
        }

        /// <summary>
        /// Returns the text after the first '-' or the whole number when there is none, so "12-345"
        /// gives "345".
        /// </summary>
        public string TruckNumberWithOutIran
        {
            get
            {
                return weighing.TruckNumber.Contains("-")
                           ? weighing.TruckNumber.Substring(weighing.TruckNumber.IndexOf("-") + 1)
                           : weighing.TruckNumber;
            }
        }

        public int WeighingID
        {
            get { return weighing != null ? weighing.ID : 0; }
            set
            {
                // Loads the weighing by id. An id with no record leaves the weighing null and the
                // dates unchanged. Dates still empty or taken from the old weighing follow the new.
                CWeighing old = weighing;
                weighing = (CWeighing)CPersistable.Get(typeof(CWeighing), value);
                if (weighing != null)
                {
                    if (DocDate == null || DocDate.Equals("") || (old != null && DocDate.Equals(old.Date1)))
                        DocDate = weighing.Date1;
                    if (DocDatePortDoc == null || DocDatePortDoc.Equals("") || (old != null && DocDatePortDoc.Equals(old.Date2)))
                        DocDatePortDoc = weighing.Date2;
                }
            }
        }

        /// <summary>
        /// Read from the CFlourMgr singleton, so every permit shows the same owner name whatever
        /// its own data.
        /// </summary>
        public string OwnerName
        {
            get { return CFlourMgr.Instance().OwnerName; }
        }

        /// <summary>
        /// The display properties from here to CustomerofWeigh pass weighing values through and
        /// give "" or 0 when no weighing is set.
        /// </summary>
        public string WeighingNo
        {
            get { return weighing != null ? weighing.ID.ToString() : ""; }
        }

        public string WeighingDocNo
        {
            get { return weighing != null ? weighing.DocNo.ToString() : ""; }
        }

        public string WeighingFullDateTime
        {
            get { return weighing != null ? weighing.FullDateTime1 : ""; }
        }

        public string WeighingTruckNumber
        {
            get { return weighing != null ? weighing.TruckNumber : ""; }
        }

        public string WeighingDriverName
        {
            get { return weighing != null ? weighing.DriverName : ""; }
        }

        /// <summary>
        /// Maps to Weigh2, the second weight, while WeighingEmpty below maps to Weigh1, the first.
        /// </summary>
        public int WeighingFull
        {
            get { return weighing != null ? weighing.Weigh2 : 0; }
        }

        public int WeighingEmpty
        {
            get { return weighing != null ? weighing.Weigh1 : 0; }
        }

        public int WeighingLoad
        {
            get { return weighing != null ? weighing.WeighOfLoad : 0; }
        }

        public string CustomerofWeigh
        {
            get { return weighing != null ? weighing.PersonName : ""; }
        }

        /// <summary>
        /// The bag count entered for the permit. The validators require it to equal the sum of the
        /// items' PortPermitGuunyCount, and Save copies it to the weighing's GoodGunnyCount.
        /// </summary>
        private int guunyCount;
        public int GuunyCount
        {
            get { return guunyCount; }
            set { guunyCount = value; }
        }
        /// <summary>
        /// True as soon as the permit-side bag counts of the items add up to more than zero.
        /// ValidatePortDoc uses it to decide whether the weight tolerance check applies.
        /// </summary>
        public bool HasPackaging
        {
            get
            {
                return ItemsSumGunnyPortPermit > 0;
            }
        }

        /// <summary>
        /// Defaults to Valid. When a permit is InValid, Save returns at its first line, and only
        /// Valid permits are returned by the lookup and unused-item queries.
        /// </summary>
        private EValidation validation = EValidation.Valid;
        public EValidation Validation
        {
            get { return validation; }
            set { validation = value; }
        }
        private EValidation validationPortDoc = EValidation.Valid;
        public EValidation ValidationPortDoc
        {
            get { return validationPortDoc; }
            set { validationPortDoc = value; }
        }
        /// <summary>
        /// Values other than Valid and InValid give an empty title.
        /// </summary>
        public string ValidationTitle
        {
            get
            {
                switch (Validation)
                {
               	    case EValidation.Valid : 
                        return "معتبر";

                    case EValidation.InValid : 
                        return "باطل";
                    default: 
                        return "";
                }

            }
          
 
        }
    
        public string ValidationPortDocTitle
        {
            get
            {
                switch (ValidationPortDoc)
                {
               	    case EValidation.Valid : 
                        return "معتبر";

                    case EValidation.InValid : 
                        return "باطل";
                    default: 
                        return "";
                }

            }
          
 
        }
        /// <summary>
        /// May be null after loading or assignment. The validators test this field directly, so a
        /// null set counts as having no items.
        /// </summary>
        private ISet<CPortPermitItem> items;
        public ISet<CPortPermitItem> Items
        {
            get
            {
                // Created on first read, so every loop that goes through Items works on an empty
                // set rather than null.
                return items ?? (items = new BindingSet<CPortPermitItem>());
            }
            set { items = value; }
        }

        //CPortPermit 1  ---- 0..1 CInvDoc<Flour>
        private CInvDoc invDocProduct;
        /// <summary>
        /// Built by CreateInvDocProduct when the permit first gets an exit number, and reused on
        /// later saves with its item list cleared and refilled.
        /// </summary>
        public CInvDoc InvDocProduct
        {
            get { return invDocProduct; }
            set { invDocProduct = value; }
        }

        //CPortPermit 1  ---- 0..1 CInvDoc<Bag>
        private CInvDoc invDocBag;
        /// <summary>
        /// Built by CreateInvDocBag from the items whose sale line uses packing. It stays null if
        /// no such item exists when the document is first built.
        /// </summary>
        public CInvDoc InvDocBag
        {
            get { return invDocBag; }
            set { invDocBag = value; }
        }
          
        /// <summary>
        /// Summed again on each read. Items with bag counts of 25 and 15 give 40, which must match
        /// GuunyCount for validation to pass.
        /// </summary>
        public int ItemsSumGunnyPortPermit
        {
            get
            {
                int i = 0;
                foreach (CPortPermitItem p in Items)
                {
                    i = i + p.PortPermitGuunyCount;
                }
                return i;
            }
        }
       
        public int ItemsSumWeighPortPermit
        {
            get
            {
                int i = 0;
                foreach (CPortPermitItem p in Items)
                {
                    i = i + p.PortPermitWeigh;
                }
                return i;
            }
        }
      
        public int SumReject
        {
            get
            {
                int i = 0;
                foreach (CPortPermitItem p in Items)
                {
                    i = i + p.RejectWeigh;
                }
                return i;
            }
        }


        /// <summary>
        /// Stored rather than computed from the items. When either this value or
        /// ItemsSumWeighPortDoc is above zero, Save treats the permit as having an exit document:
        /// it runs ValidatePortDoc, numbers it and builds the inventory documents.
        /// </summary>
        private int itemsSumGunnyPortDoc;
        public int ItemsSumGunnyPortDoc
        {
            get { return itemsSumGunnyPortDoc; }
            set { itemsSumGunnyPortDoc = value; }
        }


        private int itemsSumWeighPortDoc;
        public int ItemsSumWeighPortDoc
        {
            get { return itemsSumWeighPortDoc; }
            set { itemsSumWeighPortDoc = value; }
        }
     
        public string PortpermitInfo
        {
            get
            {
                return "مجوز : " + this.Number + " وزن : " + this.ItemsSumWeighPortPermit + "كيسه : " + this.ItemsSumGunnyPortPermit;
            }
        }

        /// <summary>
        /// Needs a weighing, since it reads Weighing without a null check.
        /// </summary>
        public string UsageTitle
        {
            get
            {
                return Weighing.UsageTitle;                
            }
        }

        private CBaseUser creatorUser;
        public CBaseUser CreatorUser
        {
            get { return creatorUser; }
            set { creatorUser = value; }
        }

        /// <summary>
        /// Empty when no creator is set, so it can be concatenated into printed text without a
        /// check.
        /// </summary>
        public string CreatorUserName
        {
            get { return CreatorUser == null ? "" : " صادر كننده : " + CreatorUser.Name; }
        }

        private CBaseUser editorUser;
        public CBaseUser EditorUser
        {
            get { return editorUser; }
            set { editorUser = value; }
        }

        public string EditorUserName
        {
            get { return EditorUser == null ? "" : "  ويرايش كننده : " + EditorUser.Name + "-" + LastEditText; }
        }

        /// <summary>
        /// Starts at 2000-01-01 and keeps that value until SetCreatorOrEditor sets it from the
        /// database server clock.
        /// </summary>
        private DateTime lastEdit = new DateTime(2000, 1, 1);
        public DateTime LastEdit
        {
            get { return lastEdit; }
            set { lastEdit = value; }
        }

        /// <summary>
        /// Only the year, month and day of LastEdit go through BehDateTime.M2S and then
        /// CorrectDate; the time of day is dropped.
        /// </summary>
        public string LastEditText
        {
            get { return BehDateTime.CorrectDate(BehDateTime.M2S(LastEdit.Year, LastEdit.Month, LastEdit.Day)); }
        }

        private int printCount;
        public int PrintCount
        {
            get { return printCount; }
            set { printCount = value; }
        }
        /// <summary>
        /// The first call on a permit without a creator records the creator, and later calls record
        /// the editor. A permit from New() already has a creator, so its first call here sets the
        /// editor. The time comes from HBFactory's SQL server time, not the local clock.
        /// </summary>
        public void SetCreatorOrEditor()
        {
            if (creatorUser == null)
                creatorUser = AccessMgr.Instance().CurrentUser;
            else
                editorUser = AccessMgr.Instance().CurrentUser;
            lastEdit = HBFactory.Instance().GetSQLDateTime();
        }
        private string comments;
        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        /// <summary>
        /// Groups items by CustomerID turned into a string key, in the order Items enumerates them.
        /// Items for customers 5, 7 and 5 give "5" with two items and "7" with one.
        /// </summary>
        public Dictionary<string, IList<CPortPermitItem>> ItemsByCustomer
        {
            get
            {
                var lst = new Dictionary<string, IList<CPortPermitItem>>();
                foreach (var item in Items)
                {
                    string key = item.CustomerID.ToString();
                    if (!lst.ContainsKey(key))
                        lst.Add(key, new List<CPortPermitItem>());

                    lst[key].Add(item);
                }

                return lst;
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure throws a UIValidateException naming the field
        /// to highlight. The date, items, bag total and weight total are checked before the items
        /// validate themselves.
        /// </summary>
        public void ValidatePortPermitWithoutWeighing(DBSession dbs)
        {
            if (DocDate == null || DocDate.Trim().Equals(""))
                throw new UIValidateException("DocDate", "تاريخ مجوز وارد نشده است!");
            if (items == null || items.Count == 0)
                throw new UIValidateException("", "اقلام مجوز تعيين نشده است!");
            // With GuunyCount 40 and items carrying 25 and 10 bags, the sum 35 differs and the
            // save stops here.
            if (ItemsSumGunnyPortPermit != GuunyCount)
                throw new UIValidateException("GuunyCount", "مجموع كيسه ها با تعداد كيسه ها برابر نمي باشد!");

            // A zero weight total is refused even when the bag totals match.
            if (ItemsSumWeighPortPermit==0)
                    throw new UIValidateException("Weigh", "مجموع وزنهانمي تواند صفر باشد" );
  
            foreach (CPortPermitItem item in items)
            {
                // An item's own exception is turned into a UIValidateException with an empty field
                // name. Only its message is kept, so callers see a single exception type.
                try
                {
                    item.Validate(dbs);
                }
                catch (Exception e)
                {
                    throw new UIValidateException("", e.Message);
                }
            }

        }
        /// <summary>
        /// Adds two checks to those of ValidatePortPermitWithoutWeighing: a weighing must be set,
        /// and a truck number is required once the first weight Weigh1 has been recorded.
        /// </summary>
        public void ValidatePortPermit(DBSession dbs)
        {
            if (BehOther.Empty(Weighing.TruckNumber) && Weighing.Weigh1>0)
                throw new UIValidateException("TruckNumber", " پلاك خودرو وارد نشده است!");
            if (Weighing == null)
                throw new UIValidateException("WeighingID", "توزين تعيين نشده است!");

            if (DocDate == null || DocDate.Trim().Equals(""))
                throw new UIValidateException("DocDate", "تاريخ مجوز وارد نشده است!");
            if (items == null || items.Count == 0)
                throw new UIValidateException("", "اقلام مجوز تعيين نشده است!");
            if (ItemsSumGunnyPortPermit != GuunyCount)
                throw new UIValidateException("GuunyCount", "مجموع كيسه ها با تعداد كيسه ها برابر نمي باشد!");
            if (ItemsSumWeighPortPermit == 0)
                throw new UIValidateException("Weigh", "مجموع وزنهانمي تواند صفر باشد");
  
            foreach (CPortPermitItem item in items)
            {
                try
                {
                    item.Validate(dbs);
                }
                catch (Exception e)
                {
                    throw new UIValidateException("", e.Message);
                }
            }

        }
        /// <summary>
        /// Checks for the exit document: its own date, a nonzero load weight on the weighing, at
        /// least one item, the weight tolerance for packed loads, and then each item's own
        /// validation.
        /// </summary>
        public void ValidatePortDoc(DBSession dbs)
        {
            if (DocDatePortDoc == null || DocDatePortDoc.Trim().Equals(""))
                throw new UIValidateException("DocDate", "تاريخ پروانه وارد نشده است!");
            if (Weighing.WeighOfLoad==0)
                throw new UIValidateException("Weigh", "وزن ارسالي تعيين نشده است!");

            if (items == null || items.Count == 0)
                throw new UIValidateException("", "اقلام پروانه تعيين نشده است!");

            bool flour = !HasPackaging;
            foreach (CPortPermitItem item in items)
            {
                flour = flour && ((IFlourGood)item.Good).GoodType != EGoodType.Flour ;
            }
            if (HasPackaging)
            {
                // The limit is a percentage of the weighed load compared with the permit-side item
                // weights. With WeighOfLoad 20000 and an allowed difference of 2, the limit is
                // 400. Items summing to 19500 differ by 500 and are refused, while 19700 passes.
                // Dividing by 100d keeps the limit fractional.
                if (!(flour) && (Math.Abs(Weighing.WeighOfLoad - ItemsSumWeighPortPermit) >
                                    (Weighing.WeighOfLoad * CFlourMgr.Instance().GetAllowedDiffWeighForFlour()) / 100d))
                    throw new UIValidateException("Weigh",
                                                  " وزن ارسالي با وزن بار اختلاف بيش از حد مجاز دارد!");
            }

            foreach (CPortPermitItem item in items)
            {
                try
                {
                    item.Validate(dbs);
                }
                catch (Exception e)
                {
                    throw new UIValidateException("", e.Message);
                }
            }

        }
      
        
        // شماره اختيار بارگيري گندم
        public static int GenerateLastNoForPortPermit(DBSession dbs)
        {
            // The year comes from the first four characters of the M2S form of the server date,
            // not from the permit's own DocDate. The next number is the largest Number dated
            // within that year plus one, so a year with no permits starts at 1 and a maximum of 57
            // gives 58.
            int year = int.Parse(BehDateTime.M2S(HBFactory.Instance().GetSQLDateTime().Year, HBFactory.Instance().GetSQLDateTime().Month, HBFactory.Instance().GetSQLDateTime().Day).Substring(0, 4));
            object maxNo = dbs.Session.CreateQuery("select max(p.Number) from CPortPermit p where   p.DocDate between :xdate1  And  :xdate2")
                              .SetString("xdate1", year.ToString() + "/01/01")
                              .SetString("xdate2", year.ToString() + "/12/30")                              
                              .UniqueResult();
            if (maxNo == null)
                return 1;
            else
                return int.Parse(maxNo.ToString()) + 1;
        }

        //شماره پروانه خروج گندم
        public static int GenerateLastNoForPortDoc(DBSession dbs)
        {
            // Works like GenerateLastNoForPortPermit but takes the maximum DocNoPortDoc over
            // DocDatePortDoc, so exit numbers have their own yearly sequence.
            int year = int.Parse(BehDateTime.M2S(HBFactory.Instance().GetSQLDateTime().Year, HBFactory.Instance().GetSQLDateTime().Month, HBFactory.Instance().GetSQLDateTime().Day).Substring(0, 4));
            object maxNo = dbs.Session.CreateQuery("select max(p.DocNoPortDoc) from CPortPermit p   where p.DocDatePortDoc between :xdate1  And  :xdate2")
                              .SetString("xdate1", year.ToString() + "/01/01")
                              .SetString("xdate2", year.ToString() + "/12/30")                              
                              .UniqueResult();
            if (maxNo == null)
                return 1;
            else
                return int.Parse(maxNo.ToString()) + 1;
        }
        /// <summary>
        /// Validation runs before numbering. A permit with no weighing, or whose weighing has no
        /// second weight, gets the loading-permit checks. Once Weigh2 &gt; 0 and port-doc totals
        /// exist, the exit-permit checks run as well. ValidatePortPermit runs again whenever
        /// ItemsSumGunnyPortDoc is 0, even when it has already run for a Weigh2 of 0.
        /// </summary>
        public override void Save(DBSession xDbs)
        {                   
            // Returns before validation, numbering or any write, so Save stores nothing for an
            // InValid permit.
            if (validation == EValidation.InValid)
                return;
            if (Weighing == null) //مجوز بدون توزین
                ValidatePortPermitWithoutWeighing(xDbs);

            if (Weighing != null && Weighing.Weigh2 == 0)
                ValidatePortPermit(xDbs);

            if (Weighing != null && Weighing.Weigh2 > 0 && (ItemsSumGunnyPortDoc > 0 || (itemsSumWeighPortDoc > 0)))
                ValidatePortDoc(xDbs);

            if (Weighing != null && ItemsSumGunnyPortDoc == 0)
                ValidatePortPermit(xDbs);
            // Without a weighing, the items validate once more here after
            // ValidatePortPermitWithoutWeighing.
            if (Weighing == null)
                foreach (CPortPermitItem item in items)
                {
                    try
                    {
                        item.Validate(xDbs);
                    }
                    catch (Exception e)
                    {
                        throw new UIValidateException("", e.Message);
                    }
                }



            // Everything from numbering to the status updates sits inside this try. A validation
            // failure above throws before it and never reaches the ResumeLogging call in the
            // finally block.
            try
            {
                // Only a new permit gets a number, so editing a saved permit keeps its Number.
                if (IsNew)
                {
                    Number = GenerateLastNoForPortPermit(xDbs);

                }
                // An exit number is assigned once, on the first save where port-doc weight or bags
                // exist. For example, a permit with DocNoPortDoc 0 and ItemsSumGunnyPortDoc 30
                // gets the next number, and later saves keep it.
                if (DocNoPortDoc == 0 && (ItemsSumWeighPortDoc > 0 || ItemsSumGunnyPortDoc>0))
                {
                    DocNoPortDoc = GenerateLastNoForPortDoc(xDbs);

                }
           
           
                if (weighing!=null)
                {
                    weighing.GoodGunnyCount = GuunyCount;
                    // The title follows the weighing state. With no weights it gets the pre-scale
                    // permit title, with only Weigh1 or with both weights and no port-doc weight
                    // it gets the permit title, and with Weigh2 and port-doc weight it gets the
                    // exit title. When Weigh2 > 0, Weigh1 = 0 and there is no port-doc weight, no
                    // rule matches and the old title stays.
                    if (Weighing.Weigh1 == 0 && Weighing.Weigh2 == 0)
                        Weighing.UsageTitle = "مجوز قبل باسكول:" + Number;
                    if (Weighing.Weigh2 == 0 && Weighing.Weigh1 > 0)
                        Weighing.UsageTitle = "مجوز:" + Number;
                    if (Weighing.Weigh2 > 0 && ItemsSumWeighPortDoc == 0 && Weighing.Weigh1 > 0)
                        Weighing.UsageTitle = "مجوز:" + Number;
                    if (Weighing.Weigh2 > 0 && ItemsSumWeighPortDoc > 0)
                        Weighing.UsageTitle = "پروانه:" + DocNoPortDoc;

                    // The loop body runs at most once: it takes the first item in the set's
                    // enumeration order and only fills the weighing's Good when it has none.
                    foreach (CPortPermitItem item in Items)
                    {
                        if (weighing.Good == null)
                            Weighing.Good = CFlourMgr.Instance().GetGoodNodeFor(item.Good);
                      
                        break;
                    }
                    
                    // The weighing is saved in the same session before the permit itself.
                    Weighing.Save(xDbs);
                } 
                // Inventory documents are built only for a valid permit that has an exit number
                // and port-doc totals. base.Save runs between the two builders and again after
                // them, so the permit is saved once more after InvDocBag is set.
                if (Validation == EValidation.Valid && DocNoPortDoc > 0 && (itemsSumWeighPortDoc > 0 || ItemsSumGunnyPortDoc>0))
                {
                    //ایجاد اتوماتیک حواله 
                    CreateInvDocProduct(xDbs);
                    base.Save(xDbs);
                    //خروج كيسه
                    CreateInvDocBag(xDbs);

                }
                base.Save(xDbs);

                // Collects the ids of the flour orders behind the items, plus the flour invoices
                // of items that have no order item. The permit ID is written into the HQL text
                // directly.
                List<int> flourDocs = new List<int>();
                string qry = "select id from CFlourOrder " +
                     " where ID in " + " (select ppi.OrderItem.SaleDoc.ID " +
                     " from  CPortPermitItem as ppi " +
                     " where ppi.PortPermit.ID = " + ID + ")";
                flourDocs.AddRange(xDbs.Session.CreateQuery(qry).List<int>());
                qry = "select id from CFlourInvoice " +
                 " where ID in " + " (select ppi.InvoiceItem.SaleDoc.ID " +
                 " from  CPortPermitItem as ppi " +
                 " where ppi.OrderItem is null and ppi.PortPermit.ID = " + ID + ")";
                flourDocs.AddRange(xDbs.Session.CreateQuery(qry).List<int>());

                // A document with items still remaining becomes partly delivered, and otherwise
                // delivered. Each id is updated in both CFlourOrder and CFlourInvoice, since the
                // merged list no longer records which query it came from.
                foreach (int docId in flourDocs)
                {
                    int SaleDocItemCountOfActiveDocRemained = CFlourSaleDocItem.GetCountItemWithRemainofSaleDoc(xDbs, docId);
                    if (SaleDocItemCountOfActiveDocRemained > 0)
                    {
                        xDbs.Session.CreateQuery("update CFlourOrder set DeliveryStatus=" + (int)EDeliveryStatus.PartiallyDelivered +
                                                                      " where ID  = " + docId).ExecuteUpdate();
                        xDbs.Session.CreateQuery("update CFlourInvoice set DeliveryStatus=" + (int)EDeliveryStatus.PartiallyDelivered +
                                                                      " where ID  = " + docId).ExecuteUpdate();
                    }
                    else
                    {
                        xDbs.Session.CreateQuery("update CFlourOrder set DeliveryStatus=" + (int)EDeliveryStatus.Delivered +
                                                                      " where ID  = " + docId).ExecuteUpdate();
                        xDbs.Session.CreateQuery("update CFlourInvoice set DeliveryStatus=" + (int)EDeliveryStatus.Delivered +
                                                                      " where ID  = " + docId).ExecuteUpdate();
                    }
                }
            }
            finally
            {
                // Runs after both success and failure of the numbered block above.
                Log.ResumeLogging();

            }
        }
        /// <summary>
        /// Wraps Save(DBSession) in its own session, committing on success and rolling back and
        /// rethrowing on any failure.
        /// </summary>
        public override void Save()
        {
            DBSession dbs = new DBSession();
            try
            {
                Save(dbs);
                dbs.Commit();
            }
            catch (Exception e)
            {
                dbs.Rollback();
                throw e;
            }
        }


        /// <summary>
        /// Rebuilds the product document from the current items. Existing lines are cleared first,
        /// and then each item adds one line with PortDocWeigh as both input and issued quantity and
        /// the sale line's UnitAmount. A failure anywhere is rethrown with a prefixed message.
        /// </summary>
        private void CreateInvDocProduct(DBSession xDbs)
        {
            try
            {
                IList<CStock> stocks = null;
                if (InvDocProduct != null && InvDocProduct.Items != null)
                    InvDocProduct.Items.Clear();

                foreach (CPortPermitItem item in Items)
                {
                    // The stock is looked up for the first Flour-type good (flour enters stock on
                    // it), not for the item's own good. The same lookup is repeated for each item,
                    // and an empty list aborts with the packing name in the message.
                    stocks = CInventoryMgr.Instance().GetStocks(CFlourMgr.Instance().GetGoodByType(EGoodType.Flour)[0]);
                    if (stocks.Count == 0)
                        throw new Exception("انباري براي كالاي " + item.SaleDocItem.Packing.Name + " تعريف نشده! ");

                    // Sets the inventory manager's CurrentStock as a side effect, and the stock is
                    // set before CInvDoc.New runs.
                    CInventoryMgr.Instance().CurrentStock = stocks[0]; ;
                    if (InvDocProduct == null)
                    {
                        InvDocProduct = CInvDoc.New(EInvDocType.Issued, stocks[0], xDbs);
                        InvDocProduct.InvDocKind = CPersistable.Get<CInvDocKind>(xDbs, CFlourMgr.Instance().GetPortDocInvDocKindID());
                        InvDocProduct.Comments = "پروانه " + docNoPortDoc;

                        InvDocProduct.DocDate = docDatePortDoc;
                        // SubSb comes only from the customer of the item that created the
                        // document; later items do not change it.
                        if (item.SaleDocItem.Customer != null)
                            InvDocProduct.SubSb = ((IPerson)item.SaleDocItem.Customer).SubSb;
                    }

                    // Set for every item, so a document kept from an earlier save also takes the
                    // current DocDatePortDoc.
                    InvDocProduct.DocDate = docDatePortDoc;
                    CInvDocItem invdocitem = InvDocProduct.NewItem();
                    invdocitem.Dsc = "پروانه " + DocNoPortDoc;
                    invdocitem.Packing = item.SaleDocItem.Packing;
                    invdocitem.Good = item.SaleDocItem.Good;
                    invdocitem.Unit = item.SaleDocItem.Good.Unit;
                    invdocitem.InputQty = item.PortDocWeigh;
                    invdocitem.Qty = item.PortDocWeigh;

                    invdocitem.UnitAmount = item.SaleDocItem.UnitAmount;
                    InvDocProduct.Items.Add(invdocitem);
                    InvDocProduct.IsSystemObj = true;
                }
            }
            catch (Exception e)
            {
                throw new Exception("توليد پيش نويس حواله انبارآرد با خطا مواجه شد! علت خطا: " + e.Message);
            }
        }
      
        

        /// <summary>
        /// Rebuilds the bag document from the items whose sale line IsPacking. Each such item adds
        /// one line of the packing good, with PortDocGuunyCount as the quantity and the sale line's
        /// PackingAmount as the unit amount. The stock is the first stock of the first Bag-type
        /// good.
        /// </summary>
        private void CreateInvDocBag(DBSession xDbs)
        {
            try
            {
                // When no item uses packing, an existing bag document is left with its lines
                // cleared.
                if (InvDocBag != null && InvDocBag.Items != null)
                    InvDocBag.Items.Clear();
                IList<CStock> stocks = null;

                foreach (CPortPermitItem item in Items)
                {
                    if (item.SaleDocItem.IsPacking)
                    {
                        stocks = CInventoryMgr.Instance().GetStocks(CFlourMgr.Instance().GetGoodByType(EGoodType.Bag)[0]);
                        if (stocks.Count == 0)
                            throw new Exception("انباري براي كالاي " + item.SaleDocItem.Packing.Name + " تعريف نشده! ");

                        CInventoryMgr.Instance().CurrentStock = stocks[0]; ;
                        if (InvDocBag == null)
                        {
                            InvDocBag = CInvDoc.New(EInvDocType.Issued, stocks[0], xDbs);
                            InvDocBag.InvDocKind =
                                CPersistable.Get<CInvDocKind>(xDbs, CFlourMgr.Instance().GetBagOutInvDocKindID());
                            InvDocBag.Comments = "پروانه " + docNoPortDoc;

                            InvDocBag.DocDate = docDatePortDoc;
                            if (item.SaleDocItem.Customer != null)
                                InvDocBag.SubSb = ((IPerson)item.SaleDocItem.Customer).SubSb;
                        }

                        InvDocBag.DocDate = docDatePortDoc;
                        CInvDocItem invdocitem = InvDocBag.NewItem();
                        invdocitem.Dsc = "پروانه " + DocNoPortDoc;
                        invdocitem.Good = item.SaleDocItem.Packing.PackingGood;
                        invdocitem.Unit = item.SaleDocItem.Packing.PackingGood.Unit;
                        invdocitem.InputQty = item.PortDocGuunyCount;
                        invdocitem.Qty = item.PortDocGuunyCount;

                        invdocitem.UnitAmount = item.SaleDocItem.PackingAmount;
                        InvDocBag.Items.Add(invdocitem);
                        InvDocBag.IsSystemObj = true;
                    }
                    invDocProduct.IsSystemObj = true;
                }
            }
            catch (Exception e)
            {
                throw new Exception("توليد پيش نويس حواله انباركيسه با خطا مواجه شد! علت خطا: " + e.Message);
            }
        }
      
        /// <summary>
        /// Runs the reassignment in one session, committing at the end and rolling back and
        /// rethrowing if any step fails. The field weighing is set directly, which skips the
        /// Weighing setter, so the permits' DocDate and DocDatePortDoc stay unchanged.
        /// </summary>
        public static void SaveWeighing(CWeighing xweighing, CPortPermit xPortpermit)
        {
            DBSession dbs = new DBSession();
            try
            {
                // A null weighing with a permit detaches that permit's weighing and saves it.
                if (xweighing == null && xPortpermit != null)
                {
                    xPortpermit.weighing = null;
                    xPortpermit.Save(dbs);
                }
                CPortPermit oldPortpermit;
                if (xweighing != null)
                {


                    oldPortpermit = GetXByWeighing(xweighing.ID, dbs);
                    // If another permit holds the weighing, that permit is detached and saved
                    // first, and then the given permit takes the weighing. When the holder is the
                    // given permit itself, nothing is saved.
                    if (xPortpermit != null && oldPortpermit != null && xPortpermit.ID != oldPortpermit.ID)
                    {
                        oldPortpermit.weighing = null;
                        oldPortpermit.Save(dbs);
                        xPortpermit.weighing = xweighing;
                        xPortpermit.Save(dbs);
                    }

                    // With no permit given, the current holder is detached and the weighing's
                    // usage title is cleared.
                    if (xPortpermit == null && oldPortpermit != null)
                    {
                        oldPortpermit.weighing = null;
                        oldPortpermit.Save(dbs);
                        xweighing.UsageTitle = "";
                        xweighing.Save(dbs);

                    }
                    // If no valid permit holds the weighing yet, the given permit takes it.
                    if (xPortpermit != null && oldPortpermit == null)
                    {
                        xPortpermit.weighing = xweighing;
                        xPortpermit.Save(dbs);
                    }
                }
                dbs.Commit();
            }
            catch (Exception e)
            {
                dbs.Rollback();
                throw e;
            }

            
        }


        /// <summary>
        /// Uses two transactions. The first sets the weighing's usage title from HasPortDoc or
        /// HasPortPermit, saves the weighing and this permit, and commits. The second updates the
        /// delivery status of the linked orders and invoices.
        /// </summary>
        public void SaveSafe()
        {
            DBSession dbs = new DBSession();
             try
            {
                //حتمی سازی توزین
                if (weighing != null && weighing.HasPortDoc())
                {
                    weighing.UsageTitle = "پروانه:" + DocNoPortDoc;
                     dbs.Save(weighing);
                }
                else if(weighing != null && weighing.HasPortPermit()) 
                {
                    weighing.UsageTitle = "مجوز:" + this.Number;
                    dbs.Save(weighing);

                }
                // Detaches the same weighing from every other permit, so after the commit this
                // permit is the only holder.
                dbs.Session.CreateQuery("update CPortPermit set Weighing=null where  Weighing.ID=" + this.WeighingID +
                                        " and ID<>" + this.ID).ExecuteUpdate();
                dbs.Save(this);
             
                dbs.Commit();
                  // The first commit stays in place even if the status updates below fail, because
                  // the catch block rolls back only this second session.
                  dbs = new DBSession();
                  // Documents with an item whose Qty is now covered by ExportedQty are marked
                  // delivered. Delivered documents that still have an item with Qty above
                  // ExportedQty then go back to partly delivered, so a document with one item of
                  // each kind ends as partly delivered.
                  dbs.Session.CreateQuery("update CFlourOrder set DeliveryStatus=" + (int)EDeliveryStatus.Delivered +
                                                                " where ID in " +
                                                                " (select ppi.OrderItem.SaleDoc.ID " +
                                                                " from  CPortPermitItem as ppi " +
                                                                " where ppi.PortPermit.ID = " + ID +
                                                                " and ppi.OrderItem.Qty <= ppi.OrderItem.ExportedQty)").
                      ExecuteUpdate();
                  dbs.Session.CreateQuery("update CFlourInvoice set DeliveryStatus=" + (int)EDeliveryStatus.Delivered +
                                                                " where ID in " +
                                                                " (select ppi.InvoiceItem.SaleDoc.ID " +
                                                                " from  CPortPermitItem as ppi " +
                                                                " where ppi.PortPermit.ID = " + ID +
                                                                " and ppi.OrderItem is null and ppi.InvoiceItem.Qty <= ppi.InvoiceItem.ExportedQty)").
                      ExecuteUpdate();
                  dbs.Session.CreateQuery("update CFlourOrder set DeliveryStatus=" + (int)EDeliveryStatus.PartiallyDelivered +
                                                                " where ID in " +
                                                                " (select ppi.OrderItem.SaleDoc.ID " +
                                                                " from  CPortPermitItem as ppi " +
                                                                " where ppi.PortPermit.ID = " + ID +
                                                                " and ppi.OrderItem.SaleDoc.DeliveryStatus=" +
                                                                (int)EDeliveryStatus.Delivered +
                                                                " and ppi.OrderItem.Qty > ppi.OrderItem.ExportedQty)").
                      ExecuteUpdate();
                  dbs.Session.CreateQuery("update CFlourInvoice set DeliveryStatus=" + (int)EDeliveryStatus.PartiallyDelivered +
                                                                " where ID in " +
                                                                " (select ppi.InvoiceItem.SaleDoc.ID " +
                                                                " from  CPortPermitItem as ppi " +
                                                                " where ppi.PortPermit.ID = " + ID +
                                                                " and ppi.OrderItem is null and ppi.InvoiceItem.SaleDoc.DeliveryStatus=" + (int)EDeliveryStatus.Delivered +
                                                                " and ppi.InvoiceItem.Qty > ppi.InvoiceItem.ExportedQty)").
                      ExecuteUpdate();
                  dbs.Commit();

            }
             catch (Exception e)
             {
                 dbs.Rollback();
                 throw e;
             }
        }

        /// <summary>
        /// Returns valid permits without a weighing dated up to today's ShamsiToday string, with
        /// their items fetched. DistinctRootEntity removes the repeated root rows produced by the
        /// join fetch. Any query error returns null instead of throwing, so callers must handle
        /// null.
        /// </summary>
        public static IList<CPortPermit> GetPortPermitsWithoutWeighing()
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery(@"select pp from CPortPermit pp  
                        left join fetch pp.Items pdis   
                        where pp.Weighing is null and pp.DocDate <= :xNow and pp.Validation=:xValidation")
                        .SetString("xNow", BehDateTime.ShamsiToday())
                        .SetInt32("xValidation", (int)EValidation.Valid)
                        .SetResultTransformer(Transformers.DistinctRootEntity).List<CPortPermit>();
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
        #region  GetX
        /// <summary>
        /// The condition uses {0} for the alias, which GetX(string) replaces with "pd", so 12
        /// becomes "pd.ID=12".
        /// </summary>
        public static CPortPermit GetX(int xID)
        {
            return GetX("{0}.ID=" + xID);
        
        }
        public static CPortPermit GetX(int xID,DBSession xdbs)
        {
            return GetX("{0}.ID=" + xID, xdbs);
        
        }
    
        /// <summary>
        /// Only Valid permits match. An invalid permit that still points at the weighing is not
        /// returned.
        /// </summary>
        public static CPortPermit GetXByWeighing(int xID)
        {
            return GetX("(" + "{0}.Validation=" + (int)EValidation.Valid + " ) and (" + "{0}.Weighing.ID=" + xID + ")");
        
        
        
        }
        /// <summary>
        /// The xdbs argument is not passed on, so the lookup runs through GetX(string).
        /// </summary>
        public static CPortPermit GetXByWeighing(int xID, DBSession xdbs)
        {
            return GetX("(" + "{0}.Validation=" + (int)EValidation.Valid + " ) and (" + "{0}.Weighing.ID=" + xID + ")");

        }
        

        /// <summary>
        /// Besides the items, it fetches the lines of both inventory documents so they are loaded
        /// before the session closes in finally. Literal braces in cnd would break string.Format.
        /// </summary>
        public static CPortPermit GetX(string cnd)
        {
            DBSession dbs = new DBSession();
            try
            {
                cnd = string.Format(cnd
                                     , "pd");

                return dbs.Session.CreateQuery(@"from CPortPermit pd 
                    left join fetch pd.Items pdis 
                    left join fetch pd.InvDocProduct.Items 
                    left join fetch pd.InvDocBag.Items 

                    where " + cnd)
                    .SetResultTransformer(Transformers.DistinctRootEntity)
                    .SetMaxResults(1).UniqueResult<CPortPermit>();
            }
            finally
            {
                dbs.Close();
            }
        }
        /// <summary>
        /// Fetches only the items and leaves the caller's session open; the empty finally does
        /// nothing.
        /// </summary>
        public static CPortPermit GetX(string cnd, DBSession xdbs )
        {
            try
            {
                cnd = string.Format(cnd
                                     , "pd");

                return xdbs.Session.CreateQuery(@"from CPortPermit pd 
                    left join fetch pd.Items pdis 
                    where " + cnd)
                    .SetResultTransformer(Transformers.DistinctRootEntity)
                    .SetMaxResults(1).UniqueResult<CPortPermit>();
            }
            finally
            {

            }
        }
        #endregion
        
        
        
        /// <summary>
        /// Hides the base New and records the current user as creator at once.
        /// </summary>
        public static new CPortPermit New()
        {

            CPortPermit res = new CPortPermit();
            res.CreatorUser = AccessMgr.Instance().CurrentUser;

            return res;
        }

        /// <summary>
        /// Sets only the item's back-reference; the caller still has to add the item to Items.
        /// </summary>
        public CPortPermitItem NewItem()
        {
            CPortPermitItem res = new CPortPermitItem();
            res.PortPermit = this;
            return res;
        }


		/// <summary>
		/// Main port weighings that are valid and not held by any valid permit. A weighing held
		/// only by an invalid permit counts as unused.
		/// </summary>
		public static IList<CWeighing> GetUnusedWeighingsForPortPermit()
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery(@"from CWeighing c where  c.IsMain=1  and c.IsPort=1 " + 
                  " and c.Validation=" + (int)EValidation.Valid + " and not c.ID in (select pp.Weighing.ID " +
                    " from CPortPermit pp " +
                    " where pp.Validation="+(int)EValidation.Valid+
                    " and pp.Weighing.ID is not null )"  
                    ).List<CWeighing>();
            }
            finally
            {
                dbs.Close();
            }
        }
		
        /// <summary>
        /// Weighings whose second weight exceeds the first, held by a valid permit that has no
        /// port-doc weight or bag totals yet.
        /// </summary>
        public static IList<CWeighing> GetUnusedWeighingsForPortDoc()
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery(@"from CWeighing c where  c.IsMain=1  and c.IsPort=1 " +
                   " and c.Validation=" + (int)EValidation.Valid +
                   " and c.Weigh2 > c.Weigh1 " +
                   " and c.ID in (select pp.Weighing.ID " +
                    " from CPortPermit pp " +
                    " where pp.Validation=" + (int)EValidation.Valid +
                    " and pp.Weighing.ID is not null and "+
                    " ((pp.ItemsSumWeighPortDoc=0)and (pp.ItemsSumGunnyPortDoc=0)) )"
                    ).List<CWeighing>();
            }
            finally
            {
                dbs.Close();
            }
        }

        /// <summary>
        /// Looks only at the port-doc weight, while Save also treats a bag total above zero as an
        /// exit document.
        /// </summary>
        public bool IsPortDoc
        {
            get { return (ItemsSumWeighPortDoc > 0); }

        }

        /// <summary>
        /// Unlike GetPortPermitsWithoutWeighing, it has no date limit and does not fetch the items.
        /// </summary>
        public static IList<CPortPermit> GetUnusedPortPermit()
        {
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery(@"from CPortPermit p where  p.Validation=" + (int)EValidation.Valid +
                    " and p.Weighing is null "
                    ).List<CPortPermit>();
            }
            finally
            {
                dbs.Close();
            }
        }



        /// <summary>
        /// The log takes its date from the exit document while LogDocNo is the permit Number,
        /// whichever title LogDocTitle shows.
        /// </summary>
        public string LogDocDate
        {
            get { return DocDatePortDoc; }
        }

        public int LogDocNo
        {
            get { return Number; }
        }

        public string LogDocTitle {
            get { return (ItemsSumWeighPortDoc > 0) ? "پروانه خروج" : "مجوز بارگيري "; }
        }
        public string LogSystem
        {
            get { return "FLOUR"; }
        }

        /// <summary>
        /// Starts from the open sale lines returned by getRemainds. For deleted items that were
        /// already saved, it gives back their PortPermitWeigh and rebuilds a brief when the line is
        /// missing. For new items, it reserves their weight.
        /// </summary>
        public IList<CFlourSaleDocItemBrief> GetRemaineds(IList<CPortPermitItem> deletedSavedItems)
        {
            DBSession dbs = new DBSession();
            try
            {
                IList<CFlourSaleDocItemBrief> resLst = CFlourSaleDocItemBrief.getRemainds(dbs);
                bool itemRemoved = false;
                if (deletedSavedItems != null)
                    foreach (CPortPermitItem deletedItem in deletedSavedItems)
                    {
                        itemRemoved = false;
                        foreach (CFlourSaleDocItemBrief itemBrief in resLst)
                        {
                            // Only items already saved adjust the list here; new items are handled
                            // in the second loop.
                            if (!deletedItem.IsNew && itemBrief.ID == deletedItem.SaleDocItemID)
                            {
                                itemRemoved = true;
                                itemBrief.PermitedQty -= deletedItem.PortPermitWeigh;
                                break;
                            }
                        }
                        CFlourSaleDocItemBrief newItemBrief = null;
                        if (!itemRemoved)
                        {
                            // If a line is missing from the list, it is added back when its
                            // document is Deliverable, with Qty minus the deleted weight as the
                            // permitted quantity. Qty 10000 and weight 4000 give 6000. When both
                            // an invoice line and an order line exist, the order brief set second
                            // is the one added.
                            if (
                                deletedItem.InvoiceItem != null &&
                                ((CFlourInvoice) deletedItem.InvoiceItem.SaleDoc).MixedStatus == EMixedStatus.Deliverable)
                                newItemBrief = new CFlourSaleDocItemBrief(deletedItem.InvoiceItem.ID,
                                                                          deletedItem.InvoiceItem.SaleDoc.ID,
                                                                          deletedItem.InvoiceItem.SaleDoc.DocNo,
                                                                          deletedItem.InvoiceItem.SaleDoc.DocDate,
                                                                          deletedItem.CustomerName,
                                                                          deletedItem.GoodName,
                                                                          "",
                                                                          deletedItem.InvoiceItem.Qty,
                                                                          deletedItem.InvoiceItem.Qty -
                                                                          deletedItem.PortPermitWeigh, "FI",
                                                                          deletedItem.InvoiceItem.ExportedQty);
                            if (
                                deletedItem.OrderItem != null &&
                                ((CFlourOrder) deletedItem.OrderItem.SaleDoc).MixedStatus == EMixedStatus.Deliverable)
                                newItemBrief = new CFlourSaleDocItemBrief(deletedItem.OrderItem.ID,
                                                                          deletedItem.OrderItem.SaleDoc.ID,
                                                                          deletedItem.OrderItem.SaleDoc.DocNo,
                                                                          deletedItem.OrderItem.SaleDoc.DocDate,
                                                                          deletedItem.CustomerName,
                                                                          deletedItem.GoodName,
                                                                          "",
                                                                          deletedItem.OrderItem.Qty,
                                                                          deletedItem.OrderItem.Qty -
                                                                          deletedItem.PortPermitWeigh, "FO",
                                                                          deletedItem.OrderItem.ExportedQty);
                            if (newItemBrief != null)
                                resLst.Add(newItemBrief);
                        }
                    }

                foreach (CPortPermitItem item in Items)
                {
                    foreach (CFlourSaleDocItemBrief itemBrief in resLst)
                    {
                        if (item.IsNew && itemBrief.ID == item.SaleDocItemID)
                        {
                            itemBrief.PermitedQty += item.PortPermitWeigh;
                            // A line whose remaining quantity is used up by this item leaves the
                            // list. The break that follows stops the enumeration right after
                            // Remove, before the changed list is read again.
                            if (itemBrief.PureRemainedQty - item.PortPermitWeigh == 0)
                                resLst.Remove(itemBrief);
                            break;
                        }
                    }
                }
                return resLst;

            }
            finally
            {
                dbs.Close();
            }
        }
    
        /// <summary>
        /// Lists sale lines for the same good on partly delivered documents that are neither
        /// deleted nor idle, where Qty minus PermitedQty covers the item's remaining quantity. Qty
        /// 10000 with 7000 permitted leaves 3000, so a remainder of 2500 matches and 3500 does not.
        /// The values are written into the HQL text directly.
        /// </summary>
        public IList<CFlourSaleDocItemBrief> GetFactorsWithoutPortPermit(CPortPermitItem xPortPermitItem)
        {
            DBSession dbs = new DBSession();
            try
            {
                string qry = @"select  new  CFlourSaleDocItemBrief (f.ID,s.ID,s.GenericDoc.DocNo,s.GenericDoc.DocDate,s.Customer.Person.Name,f.Good.Name,f.Dsc,f.Qty,f.PermitedQty,s.class ,f.ExportedQty) " +
                                        @" from CFlourSaleDocItem as f left join f.SaleDoc as s  where " +
                                       @" s.GenericDoc.DocStatus <> " + (int)EDocStatus.Deleted +
                                       @" and s.IsIdle =0 " +
                                       @" and s.DeliveryStatus=" + (int)EDeliveryStatus.PartiallyDelivered +
                                       @" and (f.Qty-f.PermitedQty >= " + xPortPermitItem.SaleDocItem.RemainedQty + ")" +
                                       @" and " +
                                       @" f.Good.ID  = " + xPortPermitItem.Good.ID
                ;

                return dbs.Session.
                                       CreateQuery(qry).
                                       List<CFlourSaleDocItemBrief>();
            }
            finally
            {
                dbs.Close();
            }
        }
    }
}
