/*
 * xUnit tests of the flour module's manager, run against one database that every test shares. Each
 * test first prepares the database through TestDb.Init, then stores its own rows and checks
 * document list callbacks, schema setup, role permissions, stored settings, cached accounts and
 * lists, titles and sale document statuses. Because the data and the settings outlive a test, rows
 * get unique tags or GUIDs, and settings are changed only inside WithParams, which writes the old
 * values back. Singletons such as AccessMgr keep their state between tests, so a test that changes
 * the current user puts it back in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Solvorio.AccessControl;
using Solvorio.Common;
using Solvorio.Customer;
using Solvorio.Good;
using Solvorio.Kernel;
using Solvorio.Sale;
using Xunit;

namespace Solvorio.Flour.Tests
{
    public class FlourMgrTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so this runs before every test.
        /// </summary>
        public FlourMgrTests()
        {
            TestDb.Init(GetType());
        }

        /// <summary>
        /// Stores a document with only date, number and status set and returns what TestDb.Store
        /// gives back, whose ID the tests compare against.
        /// </summary>
        static T Doc<T>(string xDate, int xNo, EDocStatus xStatus) where T : CFinDoc, new()
        {
            T d = new T();
            d.DocDate = xDate;
            d.DocNo = xNo;
            d.DocStatus = xStatus;
            return TestDb.Store(d);
        }

        // Sets the settings for the body and puts the old values back afterwards (the database is shared).
        static void WithParams(Action xBody, params string[] xNames)
        {
            // Old values are taken before the body runs; a repeated name makes ToDictionary throw
            // before anything changes.
            Dictionary<string, string> old = xNames.ToDictionary(n => n, n => Param.GetParam(n));
            try { xBody(); }
            finally { foreach (KeyValuePair<string, string> p in old) Param.SetParam(p.Key, p.Value); }
        }

        /// <summary>
        /// Runs an HQL aggregate in its own session; Convert.ToInt32 accepts the long that count
        /// returns. The session is closed even when the query fails.
        /// </summary>
        static int Count(string xHql)
        {
            DBSession dbs = new DBSession();
            try { return Convert.ToInt32(dbs.Session.CreateQuery(xHql).UniqueResult()); }
            finally { dbs.Close(); }
        }

        [Fact]
        public void StartRegistersDocListsAndFactories()
        {
            CFlourMgr mgr = CFlourMgr.Instance();
            CWheatDoc wd = Doc<CWheatDoc>("1301/02/10", 1, EDocStatus.ACTIVE);
            // Same number but a month later, outside the queried range, so only wd may come back.
            Doc<CWheatDoc>("1301/03/10", 1, EDocStatus.ACTIVE);
            CWheatRcvDoc r = Doc<CWheatRcvDoc>("1301/02/11", 7, EDocStatus.Confirmed);
            CPortContract pc = Doc<CPortContract>("1301/02/12", 1, EDocStatus.Draft);

            IList wds = CGoodMgr.Instance().GetDocInfo("UnGovWheatDoc").Callback("1301/02/01", "1301/02/31");
            Assert.Equal(new[] { wd.ID }, wds.Cast<CWheatDoc>().Select(d => d.ID));
            CDocInfo.GetDocListCallback rcvs = CKernelMgr.Instance().GetDocInfo("WheatRcvDoc").Callback;
            // This callback returns generic document rows, so the test compares r.GenericDoc.ID,
            // not the receive document's own ID.
            Assert.Equal(new[] { r.GenericDoc.ID }, rcvs("1301/02/01", "1301/02/31", 7, 7, 6).Cast<CGenericDoc>().Select(g => g.ID));
            Assert.Empty(rcvs("1301/02/01", "1301/02/31", 8, 0, 0));
            // Passing Draft finds nothing because the receive document is Confirmed.
            Assert.Empty(rcvs("1301/02/01", "1301/02/31", 0, 0, (int)EDocStatus.Draft));
            // A Draft port contract inside the range is still listed.
            Assert.Equal(new[] { pc.ID }, mgr.GetUnGovPortContract("1301/02/01", "1301/02/31").Cast<CPortContract>().Select(d => d.ID));

            Assert.IsType<CFlourGoodFactory>(mgr.FlourGoodFactory);
            // With these types in place, CAbstractSaleDoc.NewSaleDoc(typeof(CInvoice)) creates a
            // CFlourInvoice.
            Assert.Equal(typeof(CFlourInvoice), CSaleMgr.Instance().DocTypeFactory.InvoiceType);
            Assert.Equal(typeof(CFlourOrder), CSaleMgr.Instance().DocTypeFactory.SaleOrderType);
        }

        [Fact]
        public void UpdateSchemaTwiceAddsNothing()
        {
            // TestDb.Init runs the module's schema update twice, as two starts of the program do.
            Assert.Equal(Count("select count(distinct a.Name) from CAction a"), Count("select count(*) from CAction"));
            // Admin roles are found, not added again, on the second update.
            Assert.Equal(3, Count("select count(*) from CRole r where r.IsAdmin = 1"));
            Assert.Equal(2, Count("select count(*) from CCustomerWorkType"));
            Assert.Equal("مصارف خبازي", CPersistable.Get<CCustomerWorkType>("{0}.Code = 1").Name);
            Assert.Equal("مصارف صنف و صنعت", CPersistable.Get<CCustomerWorkType>("{0}.Code = 2").Name);
            Assert.Equal(2, Log.Messages.Count(m => m.StartsWith("DBOpr")));
            Assert.Equal("FLOUR_BASEINFO", CAction.GetByName("DEF_CARRIER").Parent.Name);
            // Flour sale actions hang under the SALEOPERATION action that CSaleMgr.UpdateSchema
            // creates.
            Assert.Equal("SALEOPERATION", CAction.GetByName("CHANGED_SALEDOCITEM_PRICEORQTY").Parent.Name);
            // An unknown name gives null rather than an error.
            Assert.Null(CAction.GetByName("NO_SUCH_ACTION"));
        }

        [Fact]
        public void IsPermittedThroughRole()
        {
            AccessMgr am = AccessMgr.Instance();
            // AccessMgr is a singleton, so the current user is saved and put back in finally.
            CBaseUser saved = am.CurrentUser;
            CRole role = TestDb.Store(new CRole { System = "FLOUR", Title = "توزين" });
            role.Actions.Add(CAction.GetByName("VIEW_WEIGH"));
            TestDb.Store(role);
            CAppUser user = new CAppUser { Name = "باسكول" };
            user.Roles.Add(role);
            try
            {
                am.CurrentUser = TestDb.Store(user);
                Assert.True(am.IsPermitted("VIEW_WEIGH"));
                // Permission comes only from the role's actions: an existing action missing from
                // the role and an unknown name both give false.
                Assert.False(am.IsPermitted("DEL_WEIGH"));
                Assert.False(am.IsPermitted("NO_SUCH_ACTION"));
            }
            finally
            {
                am.CurrentUser = saved;
            }
        }

        [Fact]
        public void SettingsReadWhatParamStores()
        {
            CFlourMgr m = CFlourMgr.Instance();
            string[] ids = { "WheatINInvDocKindID", "WheatOUTInvDocKindID", "FlourINInvDocKindID", "FlourPortDocInvDocKindID", "FlourBagInInvDocKindID", "FlourBagOutInvDocKindID" };
            string[] counts = { "FlourWeigh1PrintNo", "FlourWeigh2PrintNo", "FlourPortDocPrintNo", "FlourPortPermitPrintNo", "FlourWheatRcvDocPrintNo" };
            string[] flags = { "FlourPrintPortDocInDiffrentPage", "FlourPrintFactoryName", "FlourHasLabAndTicketing" };
            string[] rest = { "FlourAllowedDiffWeigh", "WheatAllowedDiffWeigh", "OwnerName", "OwnerAddress",
                "Weighing1AutoPrint", "Weighing2AutoPrint", "PortPermitAutoPrint", "PortDocAutoPrint", "RcvWcAutoPrint" };
            WithParams(() =>
            {
                // The six ids get 11 to 16 in order, and each getter must read its own key back as
                // an int.
                for (int i = 0; i < ids.Length; i++) Param.SetParam(ids[i], (11 + i).ToString());
                Assert.Equal(new[] { 11, 12, 13, 14, 15, 16 }, new[] { m.GetWheatInvDocKindID(), m.GetWheatOUTInvDocKindID(), m.GetFlourINInvDocKindID(),
                    m.GetPortDocInvDocKindID(), m.GetBagInInvDocKindID(), m.GetBagOutInvDocKindID() });
                for (int i = 0; i < counts.Length; i++) Param.SetParam(counts[i], (2 + i).ToString());
                // Print counts come back as short values.
                Assert.Equal(new short[] { 2, 3, 4, 5, 6 }, new[] { m.GetWeigh1PrintNo(), m.GetWeigh2PrintNo(), m.GetPortDocPrintNo(), m.GetPortPermitPrintNo(), m.GetWheatRcvDocPrintNo() });
                // An empty flag reads as false, like "0".
                Param.SetParam(flags[0], "1"); Param.SetParam(flags[1], "0"); Param.SetParam(flags[2], "");
                Assert.Equal(new[] { true, false, false }, new[] { m.PrintPortDocInDiffrentPage(), m.PrintFactoryName(), m.HasLabAndTicketing() });
                Param.SetParam("FlourAllowedDiffWeigh", "150");
                Param.SetParam("WheatAllowedDiffWeigh", "");
                Assert.Equal(150, m.GetAllowedDiffWeighForFlour());
                // An empty allowed difference reads as 0.
                Assert.Equal(0, m.GetAllowedDiffWeighFourWheat());
                m.OwnerName = "آرد ساوه";
                m.OwnerAddress = "ساوه";
                // The setter writes straight through to Param.
                Assert.Equal("آرد ساوه", Param.GetParam("OwnerName"));
                Assert.Equal("ساوه", m.OwnerAddress);
                m.Weighing1AutoPrint = AutoPrintOption.Yes;
                m.Weighing2AutoPrint = AutoPrintOption.No;
                m.PortPermitAutoPrint = AutoPrintOption.Yes;
                m.PortDocAutoPrint = AutoPrintOption.No;
                m.RcvWdAutoPrint = AutoPrintOption.Yes;
                // RcvWdAutoPrint is stored under the key RcvWcAutoPrint, and Yes is stored as "1";
                // this is why that key is in the restore list.
                Assert.Equal("1", Param.GetParam("RcvWcAutoPrint"));
                Assert.Equal(new[] { AutoPrintOption.Yes, AutoPrintOption.No, AutoPrintOption.Yes, AutoPrintOption.No, AutoPrintOption.Yes },
                    new[] { m.Weighing1AutoPrint, m.Weighing2AutoPrint, m.PortPermitAutoPrint, m.PortDocAutoPrint, m.RcvWdAutoPrint });
            }, ids.Concat(counts).Concat(flags).Concat(rest).ToArray());
        }

        [Fact]
        public void DocKindNotSetAndPrintCountFloor()
        {
            CFlourMgr m = CFlourMgr.Instance();
            // The first group turns a parse failure into the same not-set error; the second lets
            // FormatException through, as the "x" pass shows.
            Func<int>[] wrapped = { m.GetWheatInvDocKindID, m.GetWheatOUTInvDocKindID, m.GetFlourINInvDocKindID };
            Func<int>[] plain = { m.GetPortDocInvDocKindID, m.GetBagInInvDocKindID, m.GetBagOutInvDocKindID };
            string[] names = { "WheatINInvDocKindID", "WheatOUTInvDocKindID", "FlourINInvDocKindID", "FlourPortDocInvDocKindID", "FlourBagInInvDocKindID", "FlourBagOutInvDocKindID", "FlourWeigh1PrintNo" };
            WithParams(() =>
            {
                foreach (string n in names) Param.SetParam(n, "0");
                // Assert.Throws needs the exact type Exception, not a subclass.
                foreach (Func<int> f in wrapped.Concat(plain)) Assert.Contains("مشخص نشده است", Assert.Throws<Exception>(() => f()).Message);
                // A stored print count of 0 is read as 1.
                Assert.Equal(1, m.GetWeigh1PrintNo());
                foreach (string n in names) Param.SetParam(n, "x");
                foreach (Func<int> f in wrapped) Assert.Contains("مشخص نشده است", Assert.Throws<Exception>(() => f()).Message);
                foreach (Func<int> f in plain) Assert.Throws<FormatException>(() => f());
            }, names);
        }

        [Fact]
        public void LedgerAccountCachedUntilIdChanges()
        {
            CFlourMgr m = CFlourMgr.Instance();
            CAccount a = TestDb.Store(new CAccount { Code = "1101", Name = "گندم" });
            CAccount b = TestDb.Store(new CAccount { Code = "1102", Name = "حمل" });
            Func<CAccount>[] getters = { () => m.GetFlourAccountWheatAmount, () => m.GetFlourAccountCarrierDebt, () => m.GetFlourAccountCredit, () => m.GetFlourAccountPrePayAmount };
            string[] names = { "FlourAccountWheatAmount", "FlourAccountCarrierDebt", "FlourAccountCredit", "FlourAccountPrePayAmount" };
            WithParams(() =>
            {
                for (int i = 0; i < names.Length; i++)
                {
                    Param.SetParam(names[i], "");
                    // An empty id gives no account.
                    Assert.Null(getters[i]());
                    Param.SetParam(names[i], a.ID.ToString());
                    CAccount first = getters[i]();
                    Assert.Equal(a.ID, first.ID);
                    // The same instance while the id is unchanged shows the account is cached.
                    Assert.Same(first, getters[i]());
                    Param.SetParam(names[i], b.ID.ToString());
                    // Changing the id makes the next read load the other account.
                    Assert.Equal("حمل", getters[i]().Name);
                }
            }, names);
        }

        [Fact]
        public void CachedBaseLists()
        {
            CFlourMgr m = CFlourMgr.Instance();
            // The tag and random code keep this test's rows apart from rows other tests left in
            // the shared database.
            string tag = Guid.NewGuid().ToString("N");
            int code = new Random().Next(100000, 900000);
            CWheatDepo d2 = new CWheatDepo { Name = "ب" + tag, Code = code };
            CWheatDepo d1 = new CWheatDepo { Name = "آ" + tag, Code = code + 1 };
            CPortSource ps = new CPortSource { Name = "مبدا" + tag, Code = code };
            CTruckType tt = new CTruckType { Name = "تريلي" + tag, StandardWeight = 1, WeighingPrice = 1 };
            foreach (CPersistable p in new CPersistable[] { d2, d1, ps, tt }) p.Save();
            CCarrier c = TestDb.Store(new CCarrier { SubSb = TestDb.Store(new CSubSb { Name = "پيمانكار" + tag, Code = tag }) });

            IList<CWheatDepo> depos = m.GetCachedWheatDepos();
            // d2 is saved first and has the lower code, yet d1 comes first; d1's name starts with
            // a letter ordered before d2's.
            Assert.Equal(new[] { d1.ID, d2.ID }, depos.Where(d => d.Name.EndsWith(tag)).Select(d => d.ID));
            // A second call returns the same list object.
            Assert.Same(depos, m.GetCachedWheatDepos());
            IList<TextValue> tv = m.GetCachedWheatDeposAsTextValueList(true);
            // With true, the list starts with a blank entry whose value is 0.
            Assert.Equal("", tv[0].Text);
            Assert.Equal(0, tv[0].Value);
            Assert.Contains(tv, t => t.Text == d1.Name && (int)t.Value == d1.ID);
            // Without the argument there is no blank entry: one entry per depot.
            Assert.Equal(depos.Count, m.GetCachedWheatDeposAsTextValueList().Count);
            Assert.Contains(m.GetCachedPortSources(), p => p.ID == ps.ID);
            Assert.Contains(m.GetCachedTruckTypes(), t => t.ID == tt.ID);
            Assert.Contains(m.GetCachedCarriers(), x => x.ID == c.ID);
            CWheatDepo d3 = new CWheatDepo { Name = "پ" + tag, Code = code + 2 };
            d3.Save();
            // A depot saved after the first read still shows up in the cached list.
            Assert.Contains(m.GetCachedWheatDepos(), d => d.ID == d3.ID);
        }

        [Fact]
        public void FarsiTitles()
        {
            // Stage values 1, 2, 4 and 8 have titles; 3, which is none of them, gives an empty
            // string.
            Assert.Equal(new[] { "سر والس", "گندم خشك", "خواب 1", "خواب 2", "" }, new[] { 1, 2, 4, 8, 3 }.Select(CFlourMgr.GetFarsiWheatAnalysisStage));
            Assert.Equal("گندم", CFlourMgr.GetFarsiTitle(typeof(EWheatType1), (int)EWheatType1.UnKnown));
            Assert.Equal(" سخت", CFlourMgr.GetFarsiTitle(typeof(EWheatType2), (int)EWheatType2.SAKHT));
            Assert.Equal("شيشه اي", CFlourMgr.GetFarsiTitle(typeof(EWheatType3), (int)EWheatType3.SHISHEIE));
            Assert.Equal("سفيد", CFlourMgr.GetFarsiTitle(typeof(EWheatType4), (int)EWheatType4.SEFID));
            Assert.Equal("پاييزه", CFlourMgr.GetFarsiTitle(typeof(EWheatType5), (int)EWheatType5.PAEEZEH));
            Assert.Equal("ديمي", CFlourMgr.GetFarsiTitle(typeof(EWheatType6), (int)EWheatType6.DEYM));
            Assert.Equal("-", CFlourMgr.GetFarsiTitle(typeof(EMixedWheatType), (int)EMixedWheatType.UnKnown));
            Assert.Equal("داخل", CFlourMgr.GetFarsiTitle(typeof(ECargoStatus), (int)ECargoStatus.Entered));
            Assert.Equal("ارفاق", CFlourMgr.GetFarsiTitle(typeof(ECargoMgntStatus), (int)ECargoMgntStatus.TOLERATE));
            // Some enum values have no title and give an empty string.
            Assert.Equal("", CFlourMgr.GetFarsiTitle(typeof(ECargoMgntStatus), (int)ECargoMgntStatus.WheatPND));
            Assert.Equal("", CFlourMgr.GetFarsiTitle(typeof(EDeliveryStatus), (int)EDeliveryStatus.Deliverable));
        }

        [Fact]
        public void MixedStatusRoundTrip()
        {
            // Every status must read back unchanged on both an order and an invoice.
            foreach (EMixedStatus s in Enum.GetValues(typeof(EMixedStatus)))
            {
                IFlourSaleDoc[] docs = { new CFlourOrder(), new CFlourInvoice() };
                foreach (IFlourSaleDoc d in docs)
                {
                    d.MixedStatus = s;
                    Assert.Equal(s, d.MixedStatus);
                }
            }
            // An invoice that refers to an order (a bulk-sale invoice, as CInvoice.InvoiceKind
            // defines it) reports Delivered whatever was set.
            CFlourInvoice bulk = new CFlourInvoice { RefSaleDoc = new CFlourOrder() };
            bulk.MixedStatus = EMixedStatus.Draft;
            Assert.Equal(EMixedStatus.Delivered, bulk.MixedStatus);
        }

        [Fact]
        public void ProxyCaptions()
        {
            // Each row is document status, delivery status and expected caption; only Confirmed
            // depends on delivery status, and the deliverable caption ends with a space.
            var rows = new[]
            {
                (EDocStatus.Draft, 0, "پيش نويس"), (EDocStatus.Confirmed, (int)EDeliveryStatus.New, "تاييد"), (EDocStatus.Approved, 0, "رسيدگي"),
                (EDocStatus.Final, 0, "قطعي"), (EDocStatus.Confirmed, (int)EDeliveryStatus.Deliverable, "قابل تحويل "), (EDocStatus.Confirmed, (int)EDeliveryStatus.Delivered, "تحويل شده"),
                (EDocStatus.Confirmed, (int)EDeliveryStatus.Suspend, "مسدود"),
            };
            foreach (var r in rows)
                Assert.Equal(r.Item3, new FlourSaleDocProxy { DocStatus = (int)r.Item1, DeliveryStatus = r.Item2 }.DeliveryStatusText);
            // A voided document shows the void caption whatever its status.
            Assert.Equal("باطل شده", new FlourSaleDocProxy { DocStatus = (int)EDocStatus.Draft, IsIdle = true }.DeliveryStatusText);
        }

        static CPrintConfig ByForm(string xForm)
        {
            DBSession dbs = new DBSession();
            // UniqueResult gives null when no row matches; the GUID in each form name keeps
            // matches to at most one.
            try { return dbs.Session.CreateQuery("from CPrintConfig p where p.FormName = :xForm").SetString("xForm", xForm).UniqueResult<CPrintConfig>(); }
            finally { dbs.Close(); }
        }

        [Fact]
        public void PrintConfigByFormName()
        {
            string form = "frmPortDoc-" + Guid.NewGuid().ToString("N");
            // A 5000-character value checks that long XML is stored without being cut.
            string xml = "<print>" + new string('x', 5000) + "</print>";
            TestDb.Store(new CPrintConfig { FormName = form, XmlValue = xml });
            CPrintConfig back = ByForm(form);
            Assert.Equal(xml, back.XmlValue);
            back.XmlValue = "<print/>";
            back.Save();
            // Reading in a fresh session shows the change reached the database.
            Assert.Equal("<print/>", ByForm(form).XmlValue);
        }
    }
}
