/*
 * Drives loading permits for flour sales from weighing through exit document to invoice. It also
 * checks delivery status, numbering, pickers and validation messages. The constructor seeds static
 * fields once per process: a flour good and a bag good each with its own stock, a flour tree leaf,
 * a 50-per-bag packing, a customer and two inventory document kinds stored as parameters. The
 * helpers chain in order: Sale or Order makes the sale, WeighIn the weigh-in, and NewPermit or
 * Permit the permit. WeighOut then sets the second weight from the permit total, and Exit fills
 * and saves the exit document. Tests read orders, weighings, inventory documents and invoices back
 * from the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Solvorio.Common;
using Solvorio.Flour;
using Solvorio.Good;
using Solvorio.Inventory;
using Solvorio.Person;
using Solvorio.Sale;
using Xunit;

namespace Solvorio.Flour.Tests
{
    /// <summary>Loading permits, exit documents and billing what was loaded.</summary>
    public class PortPermitTests
    {
        /// <summary>
        /// Static, so the seed data survives across test instances; flour being non-null tells the
        /// constructor seeding already ran.
        /// </summary>
        static CFlourGood flour, bag;
        static CPacking packing;
        static CFlourCustomer customer;
        /// <summary>
        /// Incremented by each WeighIn so every weighing gets its own plate.
        /// </summary>
        static int truckNo = 10;

        public PortPermitTests()
        {
            TestDb.Init(GetType());
            if (flour != null) return;
            CGoodUnit kg = new CGoodUnit { Name = "كيلوگرم" };
            kg.Save();
            bag = new CFlourGood { Name = "كيسه", Code = -900001, GoodType = EGoodType.Bag, Unit = kg };
            bag.Save();
            flour = new CFlourGood { Name = "آرد", Code = -900002, GoodType = EGoodType.Flour, Unit = kg, UnitRatio = 1 };
            flour.Save();
            // Each good gets a stock that holds it; PermitExitAndBill expects the product
            // inventory document to use a stock containing flour.
            foreach (CFlourGood g in new[] { flour, bag })
            {
                CStock s = new CStock { Name = "انبار " + g.Name };
                s.Goods.Add(g);
                s.Save();
            }
            // This leaf lets GetGoodNodeFor(flour) find a node, which WeighIn uses for main
            // weighings.
            new CFlourGoodLeaf { Name = flour.Name, GoodType = EGoodType.Flour, BizRef = flour }.Save();
            // 50 per bag with the bag good as packing: a permit of n bags weighs n × 50, and exit
            // issues n bags through the bag inventory document.
            packing = new CPacking { Name = "كيسه 50", QtyInVase = 50, VaseInPack = 1, PackingGood = bag };
            packing.Save();
            customer = new CFlourCustomer { Code = 900, Person = new CPerson { Name = "مشتري" } };
            customer.Save();
            // Each kind is saved and its ID stored under its parameter name; PermitExitAndBill
            // checks the manager's port-document and bag-out kind IDs against the documents exit
            // creates.
            foreach (string name in new[] { "FlourPortDocInvDocKindID", "FlourBagOutInvDocKindID" })
            {
                CInvDocKind k = new CInvDocKind { Name = name, Type = EInvDocType.Issued };
                k.Save();
                Param.SetParam(name, k.ID.ToString());
            }
        }

        static T Sale<T>(double xBags, bool xLoose = false, int xLines = 1) where T : CAbstractSaleDoc, IFlourSaleDoc
        {
            // Makes a Deliverable sale of type T with xLines identical flour lines of xBags packs
            // each; xLoose leaves the lines without packing, as BillALooseLineWithReject uses.
            T o = (T)CAbstractSaleDoc.NewSaleDoc(typeof(T));
            o.Customer = customer;
            o.MixedStatus = EMixedStatus.Deliverable;
            for (int n = 0; n < xLines; n++)
            {
                CAbstractSaleDocItem line = o.NewItem();
                line.Good = flour;
                line.Unit = flour.Unit;
                line.Packing = xLoose ? null : packing;
                line.PackCount = xBags;
                line.UnitAmount = 100;
                o.Items.Add(line);
            }
            o.Save();
            return o;
        }

        static CFlourOrder Order(double xBags)
        {
            return Sale<CFlourOrder>(xBags);
        }

        /// <summary>A main weighing names its good; a misc one (not main) is priced instead.</summary>
        static CWeighing WeighIn(bool xMain = true)
        {
            CWeighing w = CWeighing.New();
            w.IsMain = xMain;
            w.TruckNumber = (truckNo++) + "ج345-67";
            // Every weigh-in is 12000; WeighOut adds the permit's total weight to this.
            w.Weigh1 = 12000;
            w.Price1 = 1000;
            w.DateTime1 = DateTime.Now;
            if (xMain)
                w.Good = CFlourMgr.Instance().GetGoodNodeFor(flour);
            w.Save();
            return w;
        }

        /// <summary>A permit of xBags on each line of the sale.</summary>
        static CPortPermit NewPermit(CWeighing xWeighing, CAbstractSaleDoc xSale, int xBags)
        {
            CPortPermit p = CPortPermit.New();
            p.DocDate = BehDateTime.ShamsiToday();
            p.Weighing = xWeighing;
            foreach (CAbstractSaleDocItem line in xSale.Items)
            {
                CPortPermitItem i = p.NewItem();
                i.SaleDocItemID = line.ID;
                i.PortPermitGuunyCount = xBags;
                // Weight follows the 50-per-bag packing: 10 bags give 500.
                i.PortPermitWeigh = xBags * 50;
                p.Items.Add(i);
            }
            // The header count must equal the sum over lines, so two lines of 10 give 20;
            // ValidationRefusals shows a mismatch is refused.
            p.GuunyCount = xBags * xSale.Items.Count;
            return p;
        }

        static CPortPermit Permit(CWeighing xWeighing, CAbstractSaleDoc xSale, int xBags)
        {
            CPortPermit p = NewPermit(xWeighing, xSale, xBags);
            // Saving a permit counts toward each sale line's PermitedQty and the order's delivery
            // status.
            p.Save();
            return p;
        }

        static CWeighing WeighOut(CPortPermit xPermit)
        {
            // Reloads the weighing by the permit's WeighingID and sets the weigh-out so the net
            // load equals the permit's summed weight: for 120 bags, 12000 + 6000 = 18000.
            CWeighing w = CPersistable.Get<CWeighing>(xPermit.WeighingID);
            w.Weigh2 = w.Weigh1 + xPermit.ItemsSumWeighPortPermit;
            w.DateTime2 = DateTime.Now;
            w.Save();
            return w;
        }

        /// <summary>Saves the exit document of a weighed-out permit, loaded as permitted.</summary>
        static CPortPermit Exit(CPortPermit xPermit)
        {
            // Reloads the permit and its weighing so the weigh-out saved by WeighOut is seen, then
            // copies each line's permit weight and count into the exit fields, so the exit matches
            // the load exactly.
            CPortPermit p = CPortPermit.GetX(xPermit.ID);
            p.Weighing = CPersistable.Get<CWeighing>(xPermit.WeighingID);
            foreach (CPortPermitItem i in p.Items)
            {
                i.PortDocWeigh = i.PortPermitWeigh;
                i.PortDocGuunyCount = i.PortPermitGuunyCount;
            }
            p.ItemsSumWeighPortDoc = p.ItemsSumWeighPortPermit;
            p.ItemsSumGunnyPortDoc = p.ItemsSumGunnyPortPermit;
            p.Save();
            // Returned reloaded, so the exit number and inventory documents set by the save are
            // present.
            return CPortPermit.GetX(p.ID);
        }

        static CPortPermit WeighOutAndExit(CPortPermit xPermit)
        {
            WeighOut(xPermit);
            return Exit(xPermit);
        }

        static EDeliveryStatus Status(CFlourOrder xOrder)
        {
            // Reads the stored order, because permit and exit saves change its delivery status
            // there.
            return CPersistable.Get<CFlourOrder>(xOrder.ID).DeliveryStatus;
        }

        [Fact]
        public void PermitExitAndBill()
        {
            // 200 bags ordered and 120 permitted: the order becomes partly delivered, and the open
            // line shows 120 × 50 = 6000 as permitted.
            CFlourOrder order = Order(200);
            CWeighing w = WeighIn();
            CPortPermit p = Permit(w, order, 120);

            Assert.True(p.Number > 0);
            Assert.Equal(EDeliveryStatus.PartiallyDelivered, Status(order));
            DBSession dbs = new DBSession();
            CFlourSaleDocItemBrief open = CFlourSaleDocItemBrief.getRemainds(dbs).Single(b => b.SaleDocID == order.ID);
            dbs.Close();
            Assert.Equal(6000, open.PermitedQty);
            // The permit also writes back to the weighing its bag count and a usage title with the
            // permit number; after exit that title carries the exit number instead.
            CWeighing back = CPersistable.Get<CWeighing>(w.ID);
            Assert.Equal(120, back.GoodGunnyCount);
            Assert.Equal("مجوز:" + p.Number, back.UsageTitle);

            p = WeighOutAndExit(p);
            Assert.True(p.DocNoPortDoc > 0);
            Assert.Equal("پروانه:" + p.DocNoPortDoc, CPersistable.Get<CWeighing>(w.ID).UsageTitle);
            // Exit creates two inventory documents: a product one with a single flour line of 6000
            // and a bag one with a single line of 120, each under the kind set in the constructor.
            CInvDocItem flourLine = p.InvDocProduct.Items.Single();
            Assert.Equal(CFlourMgr.Instance().GetPortDocInvDocKindID(), p.InvDocProduct.InvDocKind.ID);
            Assert.Contains(p.InvDocProduct.Stock.Goods, g => ((CFlourGood)g).GoodType == EGoodType.Flour);
            Assert.Equal(flour.ID, flourLine.Good.ID);
            Assert.Equal(6000, flourLine.Qty);
            CInvDocItem bagLine = p.InvDocBag.Items.Single();
            Assert.Equal(CFlourMgr.Instance().GetBagOutInvDocKindID(), p.InvDocBag.InvDocKind.ID);
            Assert.Equal(bag.ID, bagLine.Good.ID);
            Assert.Equal(120, bagLine.Qty);

            // Billing the exit lines links each to an invoice item of 6000; billing an already
            // billed line again throws, and FactorDelete clears the link and leaves the invoice
            // idle.
            CFlourInvoice bill = (CFlourInvoice)CPortPermitItem.CreateInvoice(p.Items.ToList(), null, BehDateTime.ShamsiToday());
            CPortPermitItem billed = CPortPermitItem.GetByWeighing(w.ID);
            Assert.Equal(bill.ID, billed.InvoiceItem.SaleDoc.ID);
            Assert.Equal(6000, billed.InvoiceItem.Qty);
            Assert.Contains("قبلا فاكتور صادر شده", Assert.ThrowsAny<Exception>(() =>
                CPortPermitItem.CreateInvoice(new List<CPortPermitItem> { billed }, null, BehDateTime.ShamsiToday())).Message);
            billed.FactorDelete();
            Assert.Null(CPortPermitItem.GetByWeighing(w.ID).InvoiceItem);
            Assert.True(CPersistable.Get<CFlourInvoice>(bill.ID).IsIdle);
        }

        [Fact]
        public void SaveWeighingAndSaveSafe()
        {
            CFlourOrder order = Order(100);
            // A misc weighing with no good; linking it to a permit sets its good to the flour
            // node.
            CWeighing w = WeighIn(false);
            CPortPermit a = Permit(null, order, 10);
            CPortPermit b = Permit(null, order, 10);
            CPortPermit.SaveWeighing(w, a);
            Assert.Equal(a.ID, CPortPermit.GetXByWeighing(w.ID).ID);
            Assert.Equal(((CFlourGoodNode)CFlourMgr.Instance().GetGoodNodeFor(flour)).ID, ((CFlourGoodNode)CPersistable.Get<CWeighing>(w.ID).Good).ID);
            // Linking the same weighing to b detaches it from a, and linking it to null detaches b
            // and gives the weighing the misc usage title.
            CPortPermit.SaveWeighing(CPersistable.Get<CWeighing>(w.ID), CPortPermit.GetX(b.ID));
            Assert.Equal(b.ID, CPortPermit.GetXByWeighing(w.ID).ID);
            Assert.Null(CPortPermit.GetX(a.ID).Weighing);
            CPortPermit.SaveWeighing(CPersistable.Get<CWeighing>(w.ID), null);
            Assert.Null(CPortPermit.GetX(b.ID).Weighing);
            Assert.Equal("متفرقه", CPersistable.Get<CWeighing>(w.ID).UsageTitle);

            // Voiding a through SaveSafe keeps it stored as InValid, and the line's PermitedQty
            // drops to b's 10 × 50 = 500 alone.
            CPortPermit voided = CPortPermit.GetX(a.ID);
            voided.Validation = EValidation.InValid;
            voided.SaveSafe();
            Assert.Equal(EValidation.InValid, CPortPermit.GetX(a.ID).Validation);
            Assert.Equal(500, CPersistable.Get<CFlourSaleDocItem>(order.Items.First().ID).PermitedQty);

            // A 10-bag order loaded in full is delivered; lowering the exit weight to 400 of the
            // 500 permitted makes it partly delivered again.
            CFlourOrder full = Order(10);
            CPortPermit e = WeighOutAndExit(Permit(WeighIn(), full, 10));
            Assert.Equal(EDeliveryStatus.Delivered, Status(full));
            e.Items.Single().PortDocWeigh = 400;
            e.SaveSafe();
            Assert.Equal(EDeliveryStatus.PartiallyDelivered, Status(full));

            // With two lines, one short line is enough to make the whole order partly delivered.
            CFlourOrder two = Sale<CFlourOrder>(10, false, 2);
            CPortPermit both = WeighOutAndExit(Permit(WeighIn(), two, 10));
            Assert.Equal(EDeliveryStatus.Delivered, Status(two));
            both.Items.First().PortDocWeigh = 400; // one line fully loaded, the other short
            both.SaveSafe();
            Assert.Equal(EDeliveryStatus.PartiallyDelivered, Status(two));
        }

        [Fact]
        public void Pickers()
        {
            CFlourOrder order = Order(100);
            CWeighing w = WeighIn();
            // A main weighing is offered for a permit until one uses it; a permit saved without a
            // weighing is listed as unused and as lacking a weighing.
            Assert.Contains(CPortPermit.GetUnusedWeighingsForPortPermit(), x => x.ID == w.ID);
            CPortPermit loose = Permit(null, order, 10);
            Assert.Contains(CPortPermit.GetUnusedPortPermit(), x => x.ID == loose.ID);
            Assert.Contains(CPortPermit.GetPortPermitsWithoutWeighing(), x => x.ID == loose.ID);

            CPortPermit p = Permit(w, order, 10);
            Assert.DoesNotContain(CPortPermit.GetUnusedWeighingsForPortPermit(), x => x.ID == w.ID);
            Assert.DoesNotContain(CPortPermit.GetUnusedPortPermit(), x => x.ID == p.ID);
            Assert.Equal(p.ID, CPortPermit.GetXByWeighing(w.ID).ID);
            Assert.Equal(p.ID, CPortPermitItem.GetByWeighing(w.ID).PortPermitID);
            Assert.Equal(p.ID, CPortPermitItem.Get("{0}.PortPermit.ID=" + p.ID).PortPermitID);
            // A weighing is offered for an exit document only between weigh-out and exit.
            Assert.DoesNotContain(CPortPermit.GetUnusedWeighingsForPortDoc(), x => x.ID == w.ID);
            WeighOut(p);
            Assert.Contains(CPortPermit.GetUnusedWeighingsForPortDoc(), x => x.ID == w.ID);
            Exit(p);
            Assert.DoesNotContain(CPortPermit.GetUnusedWeighingsForPortDoc(), x => x.ID == w.ID);
        }

        [Fact]
        public void OpenSaleLines()
        {
            CFlourOrder order = Order(100);
            CFlourOrder small = Order(20);
            // order gets a 40-bag permit; small gets none.
            CPortPermit saved = Permit(null, order, 40);
            Assert.True(CFlourMgr.Instance().HasValidPortPermit(order.ID));
            DBSession dbs = new DBSession();
            Assert.True(CFlourMgr.Instance().HasPortPermit(order.ID, dbs));
            Assert.False(CFlourMgr.Instance().HasPortPermit(small.ID, dbs));
            dbs.Close();
            Assert.False(CFlourMgr.Instance().HasValidPortPermit(small.ID));

            CPortPermit draft = NewPermit(null, order, 20);
            // Given the saved permit's items, the order's open entry shows 1000, the draft's 20 ×
            // 50, with no trace of the saved permit's 40 bags (2000).
            IList<CFlourSaleDocItemBrief> open = draft.GetRemaineds(CPortPermit.GetX(saved.ID).Items.ToList());
            Assert.Equal(1000, open.Single(b => b.SaleDocID == order.ID).PermitedQty);
            // A 20-bag draft against the 20-bag order small leaves that order out of the open
            // lines.
            Assert.DoesNotContain(NewPermit(null, small, 20).GetRemaineds(null), b => b.SaleDocID == small.ID);

            // Given one saved permit item, the result lists order but not small.
            IList<CFlourSaleDocItemBrief> lines = draft.GetFactorsWithoutPortPermit(CPortPermit.GetX(saved.ID).Items.Single());
            Assert.Contains(lines, b => b.SaleDocID == order.ID);
            Assert.DoesNotContain(lines, b => b.SaleDocID == small.ID);
        }

        [Fact]
        public void RejectInvoice()
        {
            // 20 bags give a load of 1000; with 100 rejected, the invoice bills 1000 − 100 = 900
            // and the reject invoice 100.
            CPortPermit p = WeighOutAndExit(Permit(WeighIn(), Order(20), 20));
            CPortPermitItem item = p.Items.Single();
            item.RejectWeigh = 100;
            // A reject invoice is refused while the line has no sale invoice.
            Assert.Contains("فاكتور فروش صادر نشده", Assert.ThrowsAny<Exception>(() =>
                CPortPermitItem.CreateRejectFactor(new List<CPortPermitItem> { item }, null)).Message);
            CFlourInvoice bill = (CFlourInvoice)CPortPermitItem.CreateInvoice(new List<CPortPermitItem> { item }, null, BehDateTime.ShamsiToday());
            Assert.Equal(900, bill.Items.Single().Qty);

            CRejectInvoice reject = CPortPermitItem.CreateRejectFactor(new List<CPortPermitItem> { item }, null);
            Assert.Equal(100, reject.Items.Single().Qty);
            CPortPermitItem back = CPortPermitItem.Get("{0}.ID=" + item.ID);
            Assert.Equal(reject.ID, back.RejectInvoiceItem.SaleDoc.ID);
            // The sale invoice cannot be deleted while a reject invoice exists; RejectFactorDelete
            // clears the link and removes the reject invoice from the database.
            Assert.Contains("فاكتور مرجوعي", Assert.ThrowsAny<Exception>(() => back.FactorDelete()).Message);
            back.RejectFactorDelete();
            Assert.Null(CPortPermitItem.Get("{0}.ID=" + item.ID).RejectInvoiceItem);
            Assert.Null(CPersistable.Get<CFlourRejectInvoice>(reject.ID));
        }

        [Fact]
        public void BillALooseLineWithReject()
        {
            // A loose line under a 20-bag permit is loaded with 1000; rejecting 50 bills 950.
            CPortPermitItem item = WeighOutAndExit(Permit(WeighIn(), Sale<CFlourOrder>(1000, true), 20)).Items.Single();
            item.RejectWeigh = 50;
            CInvoice bill = CPortPermitItem.CreateInvoice(new List<CPortPermitItem> { item }, null, BehDateTime.ShamsiToday());
            Assert.Equal(950, CPersistable.Get<CFlourInvoice>(bill.ID).Items.Single().Qty);
        }

        [Fact]
        public void DeliveryStatusAndNumbers()
        {
            CFlourOrder order = Order(20);
            CPortPermit first = Permit(WeighIn(), order, 10);
            CPortPermit second = Permit(WeighIn(), order, 10);
            // Two permits on one order number consecutively, and so do their exit documents; the
            // order is partly delivered after the first exit and delivered after the second.
            Assert.Equal(first.Number + 1, second.Number);
            first = WeighOutAndExit(first);
            Assert.Equal(EDeliveryStatus.PartiallyDelivered, Status(order));
            second = WeighOutAndExit(second);
            Assert.Equal(EDeliveryStatus.Delivered, Status(order));
            Assert.Equal(first.DocNoPortDoc + 1, second.DocNoPortDoc);

            // Resaving an exited permit keeps its exit number and leaves a single product
            // inventory line.
            first.Save();
            CPortPermit again = CPortPermit.GetX(first.ID);
            Assert.Equal(first.DocNoPortDoc, again.DocNoPortDoc);
            Assert.Single(again.InvDocProduct.Items);

            // A sale invoice, not only an order, has its delivery status set by permit exits.
            CFlourInvoice retail = Sale<CFlourInvoice>(10);
            WeighOutAndExit(Permit(WeighIn(), retail, 10));
            Assert.Equal(EDeliveryStatus.Delivered, CPersistable.Get<CFlourInvoice>(retail.ID).DeliveryStatus);
        }

        static void Refused(string xMessage, Action<CPortPermit> xSpoil)
        {
            // Uses the shared openOrder, so ValidationRefusals must set it before the first call;
            // each case spoils one thing on a valid unsaved 10-bag permit and expects the exact
            // message.
            CPortPermit p = NewPermit(null, openOrder, 10);
            xSpoil(p);
            Assert.Equal(xMessage, Assert.ThrowsAny<Exception>(() => p.Save()).Message);
        }

        static void OutOfWeighing(CPortPermit xPermit, int xLoad)
        {
            // Attaches an unsaved weighing with net load xLoad and copies the permit amounts into
            // the exit fields, so Save checks exit rules against a permit weight of 10 × 50 = 500.
            xPermit.Weighing = new CWeighing { TruckNumber = "99ج345-67", Weigh1 = 12000, Weigh2 = 12000 + xLoad };
            CPortPermitItem i = xPermit.Items.Single();
            i.PortDocWeigh = i.PortPermitWeigh;
            i.PortDocGuunyCount = i.PortPermitGuunyCount;
            xPermit.ItemsSumWeighPortDoc = i.PortDocWeigh;
            xPermit.ItemsSumGunnyPortDoc = i.PortDocGuunyCount;
        }

        static CFlourOrder openOrder;

        [Fact]
        public void ValidationRefusals()
        {
            // 100 bags, which is 5000 by weight, the figure the last case's 6000 exceeds.
            openOrder = Order(100);
            Refused("تاريخ مجوز وارد نشده است!", p => p.DocDate = "");
            Refused("اقلام مجوز تعيين نشده است!", p => p.Items.Clear());
            Refused("مجموع كيسه ها با تعداد كيسه ها برابر نمي باشد!", p => p.GuunyCount = 9);
            Refused("مجموع وزنهانمي تواند صفر باشد", p => p.Items.Single().PortPermitWeigh = 0);
            // The added line names a sale line but carries no weight.
            Refused("وزن اقلام صحيح نمي باشد!", p => { p.Items.Add(p.NewItem()); p.Items.Last().SaleDocItemID = openOrder.Items.First().ID; });
            Refused("محوز اقلام مشخص نمي باشد!", p => p.Items.Single().PortPermit = null);
            Refused("شماره سفارش يا فاكتور اقلام تعيين نشده است!", p => p.Items.Single().SaleDocItemID = 0);
            // A weighing with an empty plate is refused before any exit check.
            Refused(" پلاك خودرو وارد نشده است!", p => p.Weighing = new CWeighing { TruckNumber = "", Weigh1 = 12000 });
            Refused("تاريخ پروانه وارد نشده است!", p => { OutOfWeighing(p, 500); p.DocDatePortDoc = ""; });
            // Weigh2 equal to Weigh1 leaves a net load of zero.
            Refused("وزن ارسالي تعيين نشده است!", p => { OutOfWeighing(p, 500); p.Weighing.Weigh2 = 12000; });
            // A load of 1000 against 500 permitted; the cases above load 500, equal to the permit.
            Refused(" وزن ارسالي با وزن بار اختلاف بيش از حد مجاز دارد!", p => OutOfWeighing(p, 1000));
            // Zero bags and 6000 by weight on permit and exit keep the sums consistent, so the
            // refusal comes from 6000 exceeding the order's 100 × 50 = 5000.
            Refused("وزن بار از مقدارمانده سفارش بيشتر است!", p =>
            {
                OutOfWeighing(p, 6000);
                p.GuunyCount = p.ItemsSumGunnyPortDoc = p.Items.Single().PortPermitGuunyCount = 0;
                p.Items.Single().PortDocWeigh = p.ItemsSumWeighPortDoc = 6000;
            });
        }
    }
}
