/*
 * Exercises flour production, wheat consumption from silos and production lookups against a test
 * database. It checks the inventory documents each save creates and the rules that refuse a save
 * or a delete. The helpers build what those saves read: Good ensures a good of a type and a stock
 * holding it, Kind ensures a document kind stored under a parameter name, Receive books wheat into
 * a depot, and Consume saves a consumption over one or two production lines. A consumption only
 * draws on wheat received after the depot's last report. So tests must call Receive before
 * Consume, and the order of their calls decides what counts as new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvorio.AccessControl;
using Solvorio.Common;
using Solvorio.Flour;
using Solvorio.Good;
using Solvorio.Inventory;
using Xunit;

namespace Solvorio.Flour.Tests
{
    public class ProductionTests
    {
        /// <summary>
        /// Shared counter for good codes, depot codes and document numbers. It starts at a random
        /// value, so numbers made by separate runs against one database are unlikely to clash.
        /// </summary>
        static int seq = new Random().Next(100000, 900000);

        public ProductionTests()
        {
            TestDb.Init(GetType());
        }

        // The first good of a type (as the module picks it), made with a stock holding it when there is none.
        static CFlourGood Good(EGoodType xType)
        {
            // Reuses the first good of that type the manager returns, so once it exists every test
            // shares it. Only when there is none is one made, with a new unit and the next seq
            // code.
            var list = CFlourMgr.Instance().GetGoodByType(xType);
            CFlourGood g = list.Count > 0 ? (CFlourGood)list[0] : null;
            if (g == null)
            {
                var unit = new CGoodUnit { Name = "كيلوگرم" };
                unit.Save();
                g = new CFlourGood { Name = xType.ToString(), Code = ++seq, GoodType = xType, Unit = unit };
                g.Save();
            }
            // Checked even for a reused good, because later code takes the first entry of
            // GetStocks for the good.
            if (CInventoryMgr.Instance().GetStocks(g).Count == 0)
            {
                var stock = new CStock { Name = "انبار " + xType };
                stock.Goods.Add(g);
                stock.Save();
            }
            return g;
        }

        // Points a kind parameter at a document kind, made when the parameter is unset.
        static int Kind(string xParam)
        {
            // A positive stored value means the kind exists and is reused. Zero or less means
            // unset, so a kind named after the parameter is saved and its ID written back to the
            // parameter.
            int id = Param.GetIntParam(xParam);
            if (id > 0) return id;
            var kind = new CInvDocKind { Name = xParam };
            kind.Save();
            Param.SetParam(xParam, kind.ID.ToString());
            return kind.ID;
        }

        static CWheatDepo Depot()
        {
            // Each depot gets a fresh code and name from seq, so no two tests share a depot's
            // balance.
            var d = new CWheatDepo { Code = ++seq, Name = "سيلو " + seq };
            d.Save();
            return d;
        }

        static void Receive(CWheatDepo xDepo, string xDate, double xKg, double xEff, double xInEff, EValidation xValid = EValidation.Valid)
        {
            var r = new CWheatRcvDoc { WheatDepo = xDepo, DocAmount = xKg, EffectiveDrop = xEff, InEffectiveDrop = xInEff, Validation = xValid };
            r.DocDate = xDate;
            r.SaveSafe();
        }

        // Line A takes xKg from xDepo; line B, when given, xKgB from xDepoB.
        static CWheatConsumed Consume(CWheatDepo xDepo, string xDate, double xKg, CWheatDepo xDepoB = null, double xKgB = 0)
        {
            // The save issues wheat and culch through inventory documents of these kinds, so the
            // goods and kind parameters must exist first; WheatConsumedAgainstReceivedWheat checks
            // that the issue uses the WheatOUT kind.
            Good(EGoodType.Wheat); Good(EGoodType.Culch);
            Kind("WheatOUTInvDocKindID"); Kind("FlourINInvDocKindID");
            CWheatConsumed c = CWheatConsumed.NewWheatConsumed();
            // A null date keeps the date that NewWheatConsumed gave the document.
            if (xDate != null) c.DocDate = xDate;
            // Each line takes 100 percent from its single depot. The kg are set twice: on the
            // document per line, and in the depot-to-kg map that Save takes.
            var ln = c.NewLine("A");
            ln.WheatDepo = xDepo;
            ln.Percentage = 100;
            c.LineWheatDepoPercents.Add(ln);
            c.WheatConsumedAmountForLine1 = xKg;
            var kg = new Dictionary<int, double> { { xDepo.ID, xKg } };
            // Line B is added only when a second depot is given. Its kg go into the same map under
            // that depot's ID, so the two depots must differ or Add throws.
            if (xDepoB != null)
            {
                var lnB = c.NewLine("B");
                lnB.WheatDepo = xDepoB;
                lnB.Percentage = 100;
                c.LineWheatDepoPercents.Add(lnB);
                c.WheatConsumedAmountForLine2 = xKgB;
                kg.Add(xDepoB.ID, xKgB);
            }
            c.Save(kg);
            return c;
        }

        static CWheatDepoInfoes Info(CWheatConsumed xC)
        {
            // Reloads the consumption and expects exactly one depot info; Single throws for a
            // two-depot consumption, so this suits single-line calls only.
            return CPersistable.Get<CWheatConsumed>(xC.ID).WheatDepoInfoes.Single();
        }

        [Fact]
        public void FlourProductionSavedAndDeleted()
        {
            CFlourGood flour = Good(EGoodType.Flour), bran = Good(EGoodType.Bran);
            CFlourProduction fp = CFlourProduction.NewFlourProduct();
            // A new production is dated with the database server's current time, converted by
            // BehDateTime.M2S.
            Assert.Equal(BehDateTime.M2S(HBFactory.Instance().GetSQLDateTime()), fp.DocDate);
            CFlourProductionItem item = fp.NewItem();
            item.Good = flour;
            item.FlourQty = 8000;
            item.BranQty = 2000;
            fp.Items.Add(item);
            fp.Save();
            // Asking for another new production gives it a number one past the saved one, and
            // TestDb.LeftOpen must report zero for that call.
            Assert.Equal(0, TestDb.LeftOpen(() => Assert.Equal(fp.DocNo + 1, CFlourProduction.NewFlourProduct().DocNo)));
            // Another user calls NewItem on the document and the creator must stay the same. The
            // finally puts the original user back so the rest of the run keeps it.
            CBaseUser creator = AccessMgr.Instance().CurrentUser;
            CAppUser other = new CAppUser { Name = "ويرايشگر" };
            other.Save();
            AccessMgr.Instance().CurrentUser = other;
            try { fp.NewItem(); } // another user adds an item
            finally { AccessMgr.Instance().CurrentUser = creator; }
            Assert.Equal(creator.ID, fp.CreatorUser.ID);

            // Saving made a confirmed receipt inventory document with one item per product: 8000
            // of flour and 2000 of bran.
            CFlourProduction back = CPersistable.Get<CFlourProduction>(fp.ID);
            Assert.Equal(EDocStatus.Confirmed, back.InvDoc.DocStatus);
            Assert.Equal(EInvDocType.Receipt, back.InvDoc.Type);
            Assert.Equal(new[] { 2000.0, 8000.0 }, back.InvDoc.Items.Select(i => i.Qty).OrderBy(q => q));
            Assert.Contains(back.InvDoc.Items, i => i.Good.ID == bran.ID && i.Qty == 2000);

            // Here -1 means the delete went through: the production and its receipt are both gone.
            Assert.Equal(-1, back.Delete());
            Assert.Null(CPersistable.Get<CFlourProduction>(fp.ID));
            Assert.Null(CPersistable.Get<CInvDoc>(back.InvDoc.ID));
        }

        [Fact]
        public void FlourProductionValidateAndDeleteRefused()
        {
            CFlourProduction fp = CFlourProduction.NewFlourProduct();
            // Saving with no items is refused, and so is an item with a good but no quantity; a
            // FlourQty of 100 is enough.
            Assert.Throws<UIValidateException>(() => fp.Save());
            var item = fp.NewItem();
            item.Good = Good(EGoodType.Flour);
            fp.Items.Add(item);
            Assert.Throws<UIValidateException>(() => fp.Save());
            item.FlourQty = 100;
            fp.Save();

            // After UpToConfirm is run on the receipt in a committed session, Delete returns 1 and
            // keeps the production.
            DBSession dbs = new DBSession();
            fp.InvDoc.UpToConfirm(dbs);
            dbs.Commit();
            Assert.Equal(1, fp.Delete());
            Assert.NotNull(CPersistable.Get<CFlourProduction>(fp.ID));
        }

        [Fact]
        public void WheatConsumedAgainstReceivedWheat()
        {
            CWheatDepo depo = Depot();
            Receive(depo, "1400/01/10", 1000, 3, 2);
            // Wheat received since a date before the receipt totals the 1000 kg, in the first
            // element.
            object[] rcv = CWheatDepoInfoes.RecivedNewWheatRcvDoc(depo.ID, "1392/01/01");
            Assert.Equal(1000.0, Convert.ToDouble(rcv[0]));

            // Consumes 485 from the 1000 received with drops of 3 and 2. The test expects 500
            // issued, 500 left and 10 of culch, which is 2 percent of the 500 issued.
            CWheatConsumed c = Consume(depo, null, 485);
            CWheatDepoInfoes info = Info(c);
            Assert.Equal(500.0, info.QtyAfter);
            Assert.Equal(500.0, info.InvDocWheat.Items.Single().Qty);
            Assert.Equal(EInvDocType.OUT, info.InvDocWheat.Type);
            Assert.Equal(EDocStatus.Confirmed, info.InvDocWheat.DocStatus);
            // The issue uses the kind stored under WheatOUTInvDocKindID.
            Assert.Equal(Kind("WheatOUTInvDocKindID"), info.InvDocWheat.InvDocKindID);
            Assert.Equal(10.0, info.InvDocCulch.Items.Single().Qty);
            Assert.Equal(Good(EGoodType.Culch).ID, info.InvDocCulch.Items.Single().Good.ID);

            object[] last = CWheatDepoInfoes.LastInfoForDepo(depo.ID);
            Assert.Equal(new object[] { 500.0, 3.0, 2.0, c.DocDate }, last.Select(v => v is string ? v : (object)Convert.ToDouble(v)));
            // Only line A's list holds this consumption, since line B was never added.
            Assert.Contains(c.GetWheatConsumedForLine("A"), l => l.WheatConsumed.ID == c.ID && l.WheatDepo.ID == depo.ID);
            Assert.DoesNotContain(c.GetWheatConsumedForLine("B"), l => l.WheatConsumed.ID == c.ID);
            // Making a new consumption must leave TestDb.LeftOpen at zero.
            Assert.Equal(0, TestDb.LeftOpen(() => CWheatConsumed.NewWheatConsumed()));
        }

        [Fact]
        public void WheatConsumedLineWithoutAmountRefused()
        {
            CWheatDepo depo = Depot();
            Receive(depo, "1400/01/10", 1000, 3, 2);
            CWheatConsumed c = CWheatConsumed.NewWheatConsumed();
            // Reading the line list before any line exists must give an empty list, not throw.
            Assert.Empty(c.Line1WheatDepoPercents); // read before any line is added, as a binding does
            var ln = c.NewLine("A");
            ln.WheatDepo = depo;
            ln.Percentage = 100;
            c.LineWheatDepoPercents.Add(ln);
            var ex = Assert.ThrowsAny<Exception>(() => c.Save(new Dictionary<int, double> { { depo.ID, 0 } }));
            Assert.Contains("خط توليد 1", ex.Message);
            Assert.True(c.IsNew);
        }

        [Fact]
        public void WheatConsumedOverTwoSilosKeepsEachBalanceAndTheByProduct()
        {
            CWheatDepo one = Depot(), two = Depot();
            Receive(one, "1400/01/10", 1000, 3, 2);
            Receive(two, "1400/01/10", 2000, 4, 3);
            // Two silos on two lines, reloaded. Silo one keeps 500 of its 1000 and silo two keeps
            // 1000 of its 2000, listed in depot ID order. Only one info carries a culch document,
            // holding 40 in all: 2 percent of 500 plus 3 percent of 1000.
            CWheatConsumed c = CPersistable.Get<CWheatConsumed>(Consume(one, null, 485, two, 950).ID);
            Assert.Equal(new[] { 500.0, 1000.0 }, c.WheatDepoInfoes.OrderBy(i => i.WheatDepo.ID).Select(i => i.QtyAfter));
            Assert.Equal(40.0, c.WheatDepoInfoes.Single(i => i.InvDocCulch != null).InvDocCulch.Items.Single().Qty);
        }

        [Fact]
        public void DepotWeightedAveragesAndNoNewWheatRefused()
        {
            CWheatDepo depo = Depot();
            // A depot with no receipt refuses consumption, with the depot's name in the message,
            // and no document with that date and amount is stored.
            var ex = Assert.ThrowsAny<Exception>(() => Consume(depo, "1401/02/01", 100));
            Assert.Contains(depo.Name, ex.Message);
            Assert.Null(CPersistable.Get<CWheatConsumed>("{0}.DocDate='1401/02/01' and {0}.WheatConsumedAmountForLine1=100"));

            Receive(depo, "1401/02/05", 1000, 3, 2);
            Consume(depo, "1401/02/10", 485);
            // After a consumption, the depot refuses again until wheat newer than that consumption
            // arrives.
            Assert.ThrowsAny<Exception>(() => Consume(depo, "1401/02/12", 100));
            Receive(depo, "1401/02/10", 9000, 1, 1);                       // same day as the last report: not new
            Receive(depo, "1401/02/15", 9000, 1, 1, EValidation.InValid);  // invalid: not counted
            Receive(depo, "1401/02/15", 500, 6, 4);
            // Only the 500 at 6 and 4 counts as new. With the 500 left at 3 and 2,
            // quantity-weighted averages give 4.5 and 3, and consuming 945 issues the whole 1000
            // and leaves 0.
            CWheatDepoInfoes info = Info(Consume(depo, "1401/02/20", 945));
            Assert.Equal(4.5, info.OftMofidAvg);
            Assert.Equal(3.0, info.OftNaMofidAvg);
            Assert.Equal(0.0, info.QtyAfter);
            Assert.Equal(1000.0, info.InvDocWheat.Items.Single().Qty);
        }

        [Fact]
        public void WheatConsumedDeleteRefusals()
        {
            CWheatDepo depo = Depot();
            Receive(depo, "1498/01/01", 1000, 3, 2);
            CWheatConsumed first = Consume(depo, "1498/01/10", 485);
            Receive(depo, "1498/01/15", 500, 6, 4);
            CWheatConsumed second = Consume(depo, "1498/01/20", 945);

            // Here 1 means refused: the earlier consumption stays while a later one exists.
            Assert.Equal(1, first.Delete());
            CInvDoc issue = Info(second).InvDocWheat;
            DBSession dbs = new DBSession();
            // Once its wheat issue is moved by UpToConfirm, the later consumption cannot be
            // deleted either. After DownToDraft the delete goes through and removes the issue
            // document too.
            issue.UpToConfirm(dbs);
            dbs.Commit();
            Assert.Equal(1, second.Delete());
            Assert.NotNull(CPersistable.Get<CWheatConsumed>(second.ID));

            dbs = new DBSession();
            issue.DownToDraft(dbs);
            dbs.Commit();
            Assert.Equal(-1, second.Delete());
            Assert.Null(CPersistable.Get<CWheatConsumed>(second.ID));
            Assert.Null(CPersistable.Get<CInvDoc>(issue.ID));
            // With the later consumption gone, the first can now be deleted.
            Assert.Equal(-1, first.Delete());
        }

        [Fact]
        public void ProductionLookUpsAndDelete()
        {
            Good(EGoodType.Flour);
            var docs = new List<CProduction>();
            Kind("FlourPortDocInvDocKindID"); Kind("FlourBagOutInvDocKindID");
            // The test expects both lookups to give today's date at this point.
            Assert.Equal(BehDateTime.ShamsiToday(), CProduction.GetLastProductionDate());
            Assert.Equal(BehDateTime.ShamsiToday(), CProduction.GetLastBagInvDocDate());
            foreach (string param in new[] { "FlourPortDocInvDocKindID", "FlourBagOutInvDocKindID" })
            {
                DBSession dbs = new DBSession();
                // One OUT document per kind parameter, taken from the flour's first stock and
                // saved with a production in one session. The date's last digit follows the list
                // count, so the bag production falls one day after the port one.
                CInvDoc inv = CInvDoc.New(EInvDocType.OUT, CInventoryMgr.Instance().GetStocks(Good(EGoodType.Flour))[0], dbs);
                inv.InvDocKindID = Kind(param);
                inv.Items.Add(inv.NewItem());
                inv.Items.First().Good = Good(EGoodType.Flour);
                dbs.Save(inv);
                var p = new CProduction { DocNo = ++seq, DocDate = "1401/05/1" + docs.Count, InvDoc = inv };
                dbs.Save(p);
                dbs.Commit();
                docs.Add(p);
            }
            // Each lookup returns the date of the production whose document has its kind.
            Assert.Equal("1401/05/11", CProduction.GetLastProductionDate());
            Assert.Equal("1401/05/12", CProduction.GetLastBagInvDocDate());
            // The wheat list holds the port-kind production and not the bag one; the bag list
            // holds the bag one.
            Assert.Contains(CProduction.GetListWheatProduction().Cast<CProduction>(), p => p.ID == docs[0].ID);
            Assert.DoesNotContain(CProduction.GetListWheatProduction().Cast<CProduction>(), p => p.ID == docs[1].ID);
            Assert.Contains(CProduction.GetListBagProduction().Cast<CProduction>(), p => p.ID == docs[1].ID);
            // GetLastDocNo with null gives one past the highest number, here the bag production's.
            Assert.Equal(docs[1].DocNo + 1, CProduction.GetLastDocNo(null));

            // deleteProduction removes the production and its inventory document. A second call on
            // the same object throws, and the other production's document is untouched.
            CProduction.deleteProduction(docs[1]);
            Assert.Null(CPersistable.Get<CProduction>(docs[1].ID));
            Assert.ThrowsAny<Exception>(() => CProduction.deleteProduction(docs[1])); // already gone
            Assert.Null(CPersistable.Get<CInvDoc>(docs[1].InvDoc.ID));
            Assert.NotNull(CPersistable.Get<CInvDoc>(docs[0].InvDoc.ID));
        }
    }
}
