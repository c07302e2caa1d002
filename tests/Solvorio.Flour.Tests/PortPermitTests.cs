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
    /// <summary>Area G: loading permits, exit documents and billing what was loaded.</summary>
    public class PortPermitTests
    {
        static CFlourGood flour, bag;
        static CPacking packing;
        static CFlourCustomer customer;
        static int truckNo = 10;

        public PortPermitTests()
        {
            TestDb.Init();
            if (flour != null) return;
            CGoodUnit kg = new CGoodUnit { Name = "كيلوگرم" };
            kg.Save();
            bag = new CFlourGood { Name = "كيسه G", Code = -900001, GoodType = EGoodType.Bag, Unit = kg };
            bag.Save();
            flour = new CFlourGood { Name = "آرد G", Code = -900002, GoodType = EGoodType.Flour, Unit = kg, UnitRatio = 1 };
            flour.Save();
            foreach (CFlourGood g in new[] { flour, bag })
            {
                CStock s = new CStock { Name = "انبار " + g.Name };
                s.Goods.Add(g);
                s.Save();
            }
            new CFlourGoodLeaf { Name = flour.Name, GoodType = EGoodType.Flour, BizRef = flour }.Save();
            packing = new CPacking { Name = "كيسه 50", QtyInVase = 50, VaseInPack = 1, PackingGood = bag };
            packing.Save();
            customer = new CFlourCustomer { Code = 900, Person = new CPerson { Name = "مشتري G" } };
            customer.Save();
            foreach (string name in new[] { "FlourPortDocInvDocKindID", "FlourBagOutInvDocKindID" })
            {
                CInvDocKind k = new CInvDocKind { Name = name, Type = EInvDocType.Issued };
                k.Save();
                Param.SetParam(name, k.ID.ToString());
            }
        }

        static CFlourOrder Order(double xBags)
        {
            CFlourOrder o = (CFlourOrder)CAbstractSaleDoc.NewSaleDoc(typeof(CFlourOrder));
            o.Customer = customer;
            o.MixedStatus = EMixedStatus.Deliverable;
            CAbstractSaleDocItem line = o.NewItem();
            line.Good = flour;
            line.Unit = flour.Unit;
            line.Packing = packing;
            line.PackCount = xBags;
            line.UnitAmount = 100;
            o.Items.Add(line);
            o.Save();
            return o;
        }

        static CWeighing WeighIn()
        {
            CWeighing w = CWeighing.New();
            w.TruckNumber = (truckNo++) + "ج345-67";
            w.Weigh1 = 12000;
            w.DateTime1 = DateTime.Now;
            w.Good = CFlourMgr.Instance().GetGoodNodeFor(flour);
            w.Save();
            return w;
        }

        static CPortPermit Permit(CWeighing xWeighing, CFlourOrder xOrder, int xBags)
        {
            CPortPermit p = CPortPermit.New();
            p.Weighing = xWeighing;
            CPortPermitItem i = p.NewItem();
            i.SaleDocItemID = xOrder.Items.First().ID;
            i.PortPermitGuunyCount = xBags;
            i.PortPermitWeigh = xBags * 50;
            p.Items.Add(i);
            p.GuunyCount = xBags;
            p.Save();
            return p;
        }

        /// <summary>Weighs the truck out loaded as permitted and saves the exit document.</summary>
        static CPortPermit Exit(CPortPermit xPermit)
        {
            CWeighing w = CPersistable.Get<CWeighing>(xPermit.WeighingID);
            w.Weigh2 = w.Weigh1 + xPermit.ItemsSumWeighPortPermit;
            w.DateTime2 = DateTime.Now;
            w.Save();
            CPortPermit p = CPortPermit.GetX(xPermit.ID);
            p.Weighing = w;
            foreach (CPortPermitItem i in p.Items)
            {
                i.PortDocWeigh = i.PortPermitWeigh;
                i.PortDocGuunyCount = i.PortPermitGuunyCount;
            }
            p.ItemsSumWeighPortDoc = p.ItemsSumWeighPortPermit;
            p.ItemsSumGunnyPortDoc = p.ItemsSumGunnyPortPermit;
            p.Save();
            return CPortPermit.GetX(p.ID);
        }

        static EDeliveryStatus Status(CFlourOrder xOrder)
        {
            return CPersistable.Get<CFlourOrder>(xOrder.ID).DeliveryStatus;
        }

        [Fact]
        public void PermitExitAndBill()
        {
            CFlourOrder order = Order(200);
            CWeighing w = WeighIn();
            CPortPermit p = Permit(w, order, 120);

            Assert.True(p.Number > 0);
            Assert.Equal(EDeliveryStatus.PartiallyDelivered, Status(order));
            DBSession dbs = new DBSession();
            CFlourSaleDocItemBrief open = CFlourSaleDocItemBrief.getRemainds(dbs).Single(b => b.SaleDocID == order.ID);
            dbs.Close();
            Assert.Equal(6000, open.PermitedQty);
            CWeighing back = CPersistable.Get<CWeighing>(w.ID);
            Assert.Equal(120, back.GoodGunnyCount);
            Assert.Equal("مجوز:" + p.Number, back.UsageTitle);

            p = Exit(p);
            Assert.True(p.DocNoPortDoc > 0);
            Assert.Equal("پروانه:" + p.DocNoPortDoc, CPersistable.Get<CWeighing>(w.ID).UsageTitle);
            CInvDocItem flourLine = p.InvDocProduct.Items.Single();
            Assert.Equal(CFlourMgr.Instance().GetPortDocInvDocKindID(), p.InvDocProduct.InvDocKind.ID);
            Assert.Contains(p.InvDocProduct.Stock.Goods, g => ((CFlourGood)g).GoodType == EGoodType.Flour);
            Assert.Equal(flour.ID, flourLine.Good.ID);
            Assert.Equal(6000, flourLine.Qty);
            CInvDocItem bagLine = p.InvDocBag.Items.Single();
            Assert.Equal(CFlourMgr.Instance().GetBagOutInvDocKindID(), p.InvDocBag.InvDocKind.ID);
            Assert.Equal(bag.ID, bagLine.Good.ID);
            Assert.Equal(120, bagLine.Qty);

            CFlourInvoice bill = (CFlourInvoice)CPortPermitItem.CreateInvoice(p.Items.ToList(), null, BehDateTime.ShamsiToday());
            CPortPermitItem billed = CPortPermitItem.GetByWeighing(w.ID);
            Assert.Equal(bill.ID, billed.InvoiceItem.SaleDoc.ID);
            Assert.Equal(6000, billed.InvoiceItem.Qty);
            billed.FactorDelete();
            Assert.Null(CPortPermitItem.GetByWeighing(w.ID).InvoiceItem);
            Assert.True(CPersistable.Get<CFlourInvoice>(bill.ID).IsIdle);
        }
    }
}
