/*
 * Exercises the wheat receipt (CWheatRcvDoc), its inventory document and its ledger voucher, end
 * to end. Setup stores the accounts and document kinds once and rewrites the settings on every
 * call. Truck then drives a truck through order, gate cargo, accepted analysis, first weighing,
 * unloading and second weighing, for a net of 20,000 kg. Receive asks the business rule to build a
 * receipt from that weighing, and each test saves it and checks amounts, voucher balance, voiding,
 * numbering, propagation and the refusals of Validate.
 */
using System;
using System.Linq;
using Solvorio.Common;
using Solvorio.Good;
using Solvorio.Inventory;
using Solvorio.Kernel;
using Solvorio.Person;
using Solvorio.WheatSupplier;
using Xunit;

namespace Solvorio.Flour.Tests
{
    public class WheatReceiptTests
    {
        /// <summary>
        /// Raised by every Truck call, so that it and a millisecond tick count make numbers, names,
        /// codes and plates unique within the shared database.
        /// </summary>
        static int seq;
        /// <summary>
        /// Created on the first Setup and reused by every later test of the class, which shares one
        /// database.
        /// </summary>
        static CAccount wheatAcc, creditAcc, carrierAcc, prePayAcc;
        static CInvDocKind wheatKind, bagKind;

        public WheatReceiptTests()
        {
            TestDb.Init(GetType());
        }

        /// <summary>
        /// The settings the receipt reads (carrier-debt account as given, or none) and the first
        /// wheat good, with a unit, a stock that holds it and a leaf in the good tree.
        /// </summary>
        static CFlourGood Setup(CAccount xCarrierDebt = null)
        {
            // The null check creates the accounts and document kinds only once.
            if (wheatAcc == null)
            {
                wheatAcc = TestDb.Store(new CAccount { Name = "موجودي گندم", LogDocNo = 9101 });
                creditAcc = TestDb.Store(new CAccount { Name = "بستانكاران", LogDocNo = 9102 });
                carrierAcc = TestDb.Store(new CAccount { Name = "بدهي حمل", LogDocNo = 9103 });
                prePayAcc = TestDb.Store(new CAccount { Name = "پيش پرداخت", LogDocNo = 9104 });
                wheatKind = TestDb.Store(new CInvDocKind { Name = "رسيد گندم", Type = EInvDocType.Input });
                bagKind = TestDb.Store(new CInvDocKind { Name = "رسيد كيسه", Type = EInvDocType.IND_ADJUSTMENT });
            }
            // The settings are rewritten on every call, so a test that changed them leaves no
            // trace for the next one. The prepayment account is always cleared here.
            Param.SetParam("WheatINInvDocKindID", wheatKind.ID.ToString());
            Param.SetParam("FlourBagInInvDocKindID", bagKind.ID.ToString());
            Param.SetParam("FlourAccountWheatAmount", wheatAcc.ID.ToString());
            Param.SetParam("FlourAccountCredit", creditAcc.ID.ToString());
            Param.SetParam("FlourAccountCarrierDebt", xCarrierDebt == null ? "" : xCarrierDebt.ID.ToString());
            Param.SetParam("FlourAccountPrePayAmount", "");
            Param.SetParam("WheatAllowedDiffWeigh", "2");
            // Reuses the first stored wheat good, or stores one with a unit. The stock and the
            // good-tree leaf are added only when missing.
            CFlourGood g = (CFlourGood)CFlourMgr.Instance().GetGoodByType(EGoodType.Wheat).Cast<object>().FirstOrDefault()
                ?? TestDb.Store(new CFlourGood { Name = "گندم", Code = 1, GoodType = EGoodType.Wheat, Unit = TestDb.Store(new CGoodUnit { Name = "كيلوگرم" }) });
            if (CInventoryMgr.Instance().GetStocks(g).Count == 0)
            {
                CStock s = new CStock { Name = "انبار گندم" };
                s.Goods.Add(g);
                TestDb.Store(s);
            }
            if (CFlourMgr.Instance().GetGoodTreeForSpicificType((int)EGoodType.Wheat).Count == 0)
                TestDb.Store(new CFlourGoodLeaf { Name = g.Name, GoodType = EGoodType.Wheat, BizRef = g });
            return g;
        }

        /// <summary>
        /// A wheat truck as the program joins it: a wheat order, the cargo at the gate, its lab
        /// result ACCEPT, weighed in, unloaded into a depot and weighed out (32,000 then 12,000).
        /// </summary>
        static CWeighing Truck(EWheatDocKind xKind = EWheatDocKind.One, double xKiloTrans = 0, CAccount xCarrierDebt = null)
        {
            Setup(xCarrierDebt);
            // Ticks / 10000 is milliseconds; keeping six digits and prefixing the counter gives a
            // fresh number for each call.
            string u = (++seq) + (DateTime.Now.Ticks / 10000 % 1000000).ToString();
            CWheatDoc wd = CWheatDoc.New();
            wd.ManualDocNo = u;
            wd.DocDate = BehDateTime.ShamsiToday();
            wd.WheatDocKind = xKind;
            wd.WheatSupplier = TestDb.Store(new CWheatSupplier { Person = new CPerson { Name = "فروشنده " + u }, SubSb = TestDb.Store(new CSubSb { Name = "فروشنده " + u, Code = "S" + u }) });
            wd.DocAmount = 1000000;
            wd.BasePrice = 100;
            wd.TransportCost = xKiloTrans;
            // A carrier is attached only when a transport cost per kilo is given.
            if (xKiloTrans > 0) wd.Carrier = TestDb.Store(new CCarrier { SubSb = TestDb.Store(new CSubSb { Name = "حمل " + u, Code = "C" + u }) });
            wd.Save();
            CInComingCargo cg = CInComingCargo.New();
            cg.TruckNumber = "12ع" + u;
            cg.DriverName = "راننده";
            cg.CargoWeight = 20000;
            cg.MixedWheatType = EMixedWheatType.Sefid;
            cg.WheatDoc = wd;
            cg.Save();
            // NextStatus moves the cargo on from its gate status, and the second Save stores that.
            cg.NextStatus();
            cg.Save();
            CWheatRcvAnalysis ana = CWheatRcvAnalysis.New(cg.ID);
            // The analysis is forced to ACCEPT directly and stored through quantity control,
            // rather than judged by the lab.
            ana.InComingCargo.CargoMgnStatus = ECargoMgntStatus.ACCEPT;
            ana.OftMofidAsli = 1;
            ana.OftNaMofid = 0.5;
            ana.SaveFromQuantityControl();
            IBusinessRule rule = CFlourMgr.Instance().BusinessRule;
            // The same plate lookup first opens a weighing and, after unloading, finds the open
            // one again, so 32,000 in and 12,000 out are one record with a net of 20,000.
            CWeighing w = rule.FindOrNewWeighing(cg.TruckNumber, null, true);
            w.Weigh1 = 32000;
            w.Save();
            CUnloadCargo un = CUnloadCargo.New(cg.ID);
            un.WheatDepo = TestDb.Store(new CWheatDepo { Code = 700000 + seq, Name = "سيلو " + u });
            un.Save();
            w = rule.FindOrNewWeighing(cg.TruckNumber, null, true);
            w.Weigh2 = 12000;
            w.Save();
            return w;
        }

        static CWheatRcvDoc Receive(CWeighing xWeighing)
        {
            IBusinessRule rule = CFlourMgr.Instance().BusinessRule;
            // Single fails unless the rule offers this weighing for a new receipt, which also
            // checks that it qualifies.
            return rule.NewWheatRcv(rule.GetWeighingForNewWheatRcv().Single(x => x.ID == xWeighing.ID));
        }

        static long Count(string xHql)
        {
            DBSession dbs = new DBSession();
            // The session is closed in finally even when the query throws.
            try { return Convert.ToInt64(dbs.Session.CreateQuery(xHql).UniqueResult()); }
            finally { dbs.Close(); }
        }

        static void Balanced(CWheatRcvDoc xDoc, double xDebit)
        {
            // A balanced voucher has debits and credits that both sum to the expected total.
            Assert.Equal(xDebit, xDoc.GenLdItems.Sum(i => i.Debit));
            Assert.Equal(xDebit, xDoc.GenLdItems.Sum(i => i.Credit));
        }

        [Fact]
        public void ReceiveWheatFromWeighing()
        {
            CWheatRcvDoc r = Receive(Truck());
            r.Save();
            CWheatRcvDoc back = CWheatRcvDoc.GetX(r.ID);
            Assert.True(back.DocNo > 0);
            Assert.Equal(20000, back.DocAmount);
            Assert.Equal(1, back.EffectiveDrop);
            Assert.Equal(EDocStatus.Confirm2, back.InvDoc.DocStatus);
            Assert.Equal(20000, back.InvDoc.Items.Single().Qty);
            // 20,000 kg at the base price of 100 gives 2,000,000 on each side.
            Balanced(back, 2000000);
            // The weighing's usage title becomes the receipt prefix followed by the receipt's
            // number, and the weighing is no longer offered.
            Assert.Equal("رسيد:" + r.DocNo, CPersistable.Get<CWeighing>(r.WeighID).UsageTitle);
            Assert.DoesNotContain(CFlourMgr.Instance().BusinessRule.GetWeighingForNewWheatRcv(), x => x.ID == r.WeighID);
        }

        [Fact]
        public void LargeAmountsAndPercentagesReadBackExactly()
        {
            CWheatRcvDoc r = Receive(Truck());
            r.BasePrice = 10301.25;
            r.EffectiveDrop = 1.15;
            r.Save();
            CWheatRcvDoc back = CWheatRcvDoc.GetX(r.ID);
            // 20,000 × 10,301.25 = 206,025,000, and the fractional EffectiveDrop must survive
            // storage unchanged.
            Balanced(back, 206025000);
            Assert.Equal(1.15, back.EffectiveDrop);
        }

        [Fact]
        public void VoidAndResaveReceipt()
        {
            CWheatRcvDoc r = Receive(Truck());
            r.Save();
            long invDocs = Count("select count(*) from CInvDoc");
            CWheatRcvDoc back = CWheatRcvDoc.GetX(r.ID);
            int invDocID = back.InvDoc.ID;
            // Saving an unchanged receipt again must reuse its inventory document, not add
            // another.
            back.Save();
            back = CWheatRcvDoc.GetX(r.ID);
            Assert.Equal(invDocID, back.InvDoc.ID);
            Assert.Equal(invDocs, Count("select count(*) from CInvDoc"));
            Assert.Equal(EDocStatus.Confirm2, back.InvDoc.DocStatus);
            Assert.Equal(20000, back.InvDoc.Items.Single().Qty);
            Balanced(back, 2000000);
            back.Validation = EValidation.InValid;
            // Making the receipt invalid deletes its inventory document and ledger items and frees
            // the weighing for a new receipt.
            back.Save();
            back = CWheatRcvDoc.GetX(r.ID);
            Assert.Null(back.InvDoc);
            Assert.Empty(back.GenLdItems);
            Assert.Null(CPersistable.Get<CInvDoc>(invDocID));
            Assert.Null(CWheatRcvDoc.GetXByWeighing(r.WeighID));
            Assert.Contains(CFlourMgr.Instance().BusinessRule.GetWeighingForNewWheatRcv(), x => x.ID == r.WeighID);
        }

        [Fact]
        public void LookUpReceipts()
        {
            CWheatRcvDoc r = Receive(Truck());
            r.Save();
            r = CWheatRcvDoc.GetX(r.ID);
            Assert.Equal(r.ID, CWheatRcvDoc.GetXByWeighing(r.WeighID).ID);
            // A high number taken from the clock keeps clear of numbers that earlier receipts in
            // the database already hold.
            r.DocNo = 800000 + (int)(DateTime.Now.Ticks % 100000);
            r.SaveSafe();
            Assert.Equal(r.ID, CWheatRcvDoc.GetByDocNo(r.DocNo).ID);
            Assert.Equal(r.ID, CWheatRcvDoc.GetWheatRcvDocByDocNo(r.DocNo).ID);
            CWheatRcvDoc twin = Receive(Truck()); // the same number in another year or kind
            twin.Save();
            twin.DocNo = r.DocNo;
            twin.SaveSafe();
            // With two receipts sharing the number, the lookup is only required to return one that
            // carries it.
            Assert.Equal(r.DocNo, CWheatRcvDoc.GetWheatRcvDocByDocNo(r.DocNo).DocNo);
        }

        [Fact]
        public void ReceiveBags()
        {
            Setup();
            CFlourGood bag = TestDb.Store(new CFlourGood { Name = "كيسه", GoodType = EGoodType.Bag, Unit = TestDb.Store(new CGoodUnit { Name = "عدد" }) });
            CStock s = new CStock { Name = "انبار كيسه" };
            s.Goods.Add(bag);
            TestDb.Store(s);
            CBagInvDoc d = new CBagInvDoc { Date = BehDateTime.ShamsiToday(), BagGood = bag, GunyCount = 120 };
            d.Save();
            CBagInvDoc back = CBagInvDoc.GetX(d.ID);
            int invDocID = back.InvDoc.ID;
            // A bag receipt uses the bag document kind from the settings and is stored as
            // Confirmed.
            Assert.Equal(bagKind.ID, back.InvDoc.InvDocKindID);
            Assert.Equal(EDocStatus.Confirmed, back.InvDoc.DocStatus);
            back.GunyCount = 150;
            back.Save();
            back = CBagInvDoc.GetX(d.ID);
            Assert.Equal(invDocID, back.InvDoc.ID);
            // Editing the count rewrites the item on the same inventory document.
            Assert.Equal(150, back.InvDoc.Items.Single().InputQty);
            Assert.Equal(150, back.InvDoc.Items.Single().Qty);
            // Delete returns 0 here and removes the bag receipt along with its inventory document.
            Assert.Equal(0, back.Delete());
            Assert.Null(CBagInvDoc.GetX(d.ID));
            Assert.Null(CPersistable.Get<CInvDoc>(invDocID));
        }

        [Fact]
        public void PropagateIntoReceiptWithLedger()
        {
            CWheatRcvDoc r = Receive(Truck());
            r.Save();
            CWheatDoc d = CWheatDoc.GetX(r.WheatDoc.ID);
            d.BasePrice = 120;
            d.PropagateCustomerOrPriceChange();
            // The new price of 120 × 20,000 = 2,400,000 must reach the receipt's voucher.
            Balanced(CWheatRcvDoc.GetX(r.ID), 2400000);
        }

        [Fact]
        public void PopulateNeedsLabResultAnalysisAndDepot()
        {
            CWeighing w = Truck();
            IBusinessRule rule = CFlourMgr.Instance().BusinessRule;
            CInComingCargo cg = (CInComingCargo)w.Cargo;
            // These status and fee changes stay in memory on the cargo the weighing holds, and
            // NewWheatRcv reads them from there.
            cg.CargoMgnStatus = ECargoMgntStatus.TOLERATE;
            cg.Fee = 90;
            // Under TOLERATE, the cargo's fee of 90 is used as the base price instead of the
            // order's 100.
            Assert.Equal(90, rule.NewWheatRcv(w).BasePrice);
            cg.CargoMgnStatus = ECargoMgntStatus.PENDING;
            Assert.Equal("نتيجه آزمايش گندم مناسب نمي باشد!", Assert.ThrowsAny<Exception>(() => rule.NewWheatRcv(w)).Message);
            cg.CargoMgnStatus = ECargoMgntStatus.ACCEPT;
            CUnloadCargo.FindUnloadCargo(cg.ID).Delete();
            Assert.Equal("محل تخليه در سيستم ثبت نشده است!", Assert.ThrowsAny<Exception>(() => rule.NewWheatRcv(w)).Message);
            CWheatRcvAnalysis.getWheatRcvAnalysis(cg.ID).Delete();
            // With both the depot record and the analysis missing, the message is about the
            // analysis, so that check comes first.
            Assert.Equal("نتيجه آزمايش در سيستم ثبت نشده است!", Assert.ThrowsAny<Exception>(() => rule.NewWheatRcv(w)).Message);
        }

        static void Refuses(CWeighing xWeighing, string xMessage, Action<CWheatRcvDoc> xChange)
        {
            // Builds a fresh receipt for each case, so only one change is in force when Validate
            // runs.
            CWheatRcvDoc r = CFlourMgr.Instance().BusinessRule.NewWheatRcv(xWeighing);
            xChange(r);
            Assert.Contains(xMessage, Assert.Throws<UIValidateException>(() => r.Validate(null)).Message);
        }

        [Fact]
        public void ValidateRefusals()
        {
            Setup();
            // A carrier-debt account is set, so the carrier and transport-cost rules are active.
            CWeighing w = Truck(xCarrierDebt: carrierAcc);
            Refuses(w, "شماره توزين", r => r.Weigh = null);
            Refuses(w, "باسكول اول", r => r.Weigh.Weigh1 = 0);
            // The order holds 1,000,000, so one kilo more is refused.
            Refuses(w, "مقدار مانده حواله", r => r.DocAmount = 1000001);
            Refuses(w, "شماره حواله", r => { r.WheatDoc = null; r.DocAmount = 0; });
            Refuses(w, "جنس", r => r.Good = null);
            Refuses(w, "شماره رسید", r => r.DocNo = 0);
            Refuses(w, "تاريخ رسيد", r => r.DocDate = "");
            Refuses(w, "لطفاوزن اعلاميه", r => r.DocAmount = 0);
            Refuses(w, "فروشنده گندم", r => r.WheatSupplier = null);
            Refuses(w, "پيمانكار حمل", r => r.KiloTransCost = 5);
            Refuses(w, "هزينه حمل را", r => r.Carrier = new CCarrier());
            Refuses(w, "سرويسي يا كيلويي", r => { r.Carrier = new CCarrier(); r.KiloTransCost = 5; r.ServiceTransCost = 5; });
            // 20,401 is just past 20,400, which is 2 percent (the WheatAllowedDiffWeigh setting)
            // over the weighed 20,000.
            Refuses(w, "خارج از وزن قابل قبول", r => r.DocAmount = 20401);
            Refuses(w, "مقدار باقيمانده حواله", r => r.RcvDocAmount = 1000001);
            CWheatRcvDoc saved = CFlourMgr.Instance().BusinessRule.NewWheatRcv(w);
            saved.Save();
            saved = CWheatRcvDoc.GetX(saved.ID);
            saved.DocAmount = 1000001;
            // On an already saved receipt, Save runs the same remaining-amount check.
            Assert.Contains("مقدار مانده حواله", Assert.Throws<UIValidateException>(() => saved.Save()).Message);
            // Setup again clears the carrier-debt account for later tests.
            Setup();
        }

        [Fact]
        public void VoucherBalancesWithTransportCost()
        {
            Setup();
            // 5 a kilo on 20,000 kg adds 100,000 to the 2,000,000 of wheat, with the carrier-debt
            // account apart from the wheat account and then the same one.
            foreach (CAccount debt in new[] { carrierAcc, wheatAcc })
            {
                // Each pass builds its own truck, with the carrier-debt setting pointing at the
                // given account.
                CWheatRcvDoc r = Receive(Truck(xKiloTrans: 5, xCarrierDebt: debt));
                r.Save();
                Balanced(CWheatRcvDoc.GetX(r.ID), 2100000);
            }
            // A prepaid balance of the supplier (500,000 up to today) is credited back first.
            CWheatRcvDoc p = Receive(Truck());
            // Set after Truck, because Setup inside Truck clears this setting.
            Param.SetParam("FlourAccountPrePayAmount", prePayAcc.ID.ToString());
            // A debit on the prepayment account for the supplier's sub-account, dated on the
            // receipt date.
            TestDb.Store(new CGenLdItem { Account = prePayAcc, SubSb = p.WheatSupplier.SubSb, Debit = 500000, ItemDate = p.DocDate });
            p.Save();
            p = CWheatRcvDoc.GetX(p.ID);
            Balanced(p, 2000000);
            Assert.Equal(500000, p.GenLdItems.Single(i => i.Account.ID == prePayAcc.ID).Credit);
            // Cleared so that later receipts see no prepayment.
            Param.SetParam("FlourAccountPrePayAmount", "");
        }

        [Fact]
        public void NumberingPerKindAndYear()
        {
            CWheatRcvDoc one = Receive(Truck());
            one.Save();
            // A kind-Two receipt in between does not use up a kind-One number.
            Receive(Truck(EWheatDocKind.Two)).Save();
            CWeighing w = Truck();
            CWheatRcvDoc next = Receive(w);
            next.Save();
            Assert.Equal(one.DocNo + 1, next.DocNo);
            next.Validation = EValidation.InValid;
            next.Save();
            // Once the receipt is made invalid, its weighing is offered again and the new receipt
            // takes back the freed number.
            CWheatRcvDoc again = Receive(w);
            again.Save();
            Assert.Equal(one.DocNo + 1, again.DocNo);
            again.DocDate = "1390/06/01";
            // A date in an earlier year with no receipts restarts numbering at 1.
            Assert.Equal(1, again.GetNewDocNo());
        }
    }
}
