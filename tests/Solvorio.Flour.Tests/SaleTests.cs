/*
 * Saves flour sale documents and the permit rows loaded against them, then checks totals, links,
 * listings and refusals. NewDoc and Permit lay the base: sale lines priced at 100 per pack, and
 * permits recording loaded and rejected weight per sale line. Conversions (Bulk, ConvertTo a
 * reject invoice, CreateInvoice) turn loaded weight into invoice lines and set InvoiceItem or
 * RejectInvoiceItem on the permit rows. Voiding or deleting the invoice clears those links, so the
 * same weight can be invoiced again. In these tests Delete returns 1 for a removed sale document.
 */
using System;
using System.Collections;
using System.Linq;
using Solvorio.AccessControl;
using Solvorio.Common;
using Solvorio.Good;
using Solvorio.Person;
using Solvorio.Sale;
using Solvorio.Flour;
using Xunit;

namespace Solvorio.Flour.Tests
{
    /// <summary>Flour sale orders, retail, bulk and reject invoices, mother orders.</summary>
    public class SaleTests
    {
        /// <summary>
        /// Made on first use and kept for the rest of the process, so goods from every test share
        /// one stored unit.
        /// </summary>
        static CGoodUnit unit;

        public SaleTests()
        {
            TestDb.Init(GetType());
        }

        static CFlourGood NewGood()
        {
            if (unit == null) { unit = new CGoodUnit { Name = "كيلوگرم" }; unit.Save(); }
            // A random six-character suffix keeps names unique. With UnitRatio 1 the tests find
            // lines by a Qty equal to the pack count they gave.
            CFlourGood g = new CFlourGood { Name = "آرد " + Guid.NewGuid().ToString("N").Substring(0, 6), Unit = unit, GoodType = EGoodType.Flour, UnitRatio = 1 };
            g.Save();
            return g;
        }

        static CFlourCustomer NewCustomer()
        {
            // A new person with a random suffix is saved along with the customer.
            CFlourCustomer c = new CFlourCustomer { Person = new CPerson { Name = "نانوايي " + Guid.NewGuid().ToString("N").Substring(0, 6) } };
            c.Save();
            return c;
        }

        /// <summary>A saved sale document of type T with one line per quantity, read back (formulas loaded).</summary>
        static T NewDoc<T>(CFlourCustomer xCustomer, CFlourGood xGood, params double[] xQtys) where T : CAbstractSaleDoc
        {
            CAbstractSaleDoc d = CAbstractSaleDoc.NewSaleDoc(typeof(T));
            d.Customer = xCustomer;
            foreach (double q in xQtys)
            {
                CAbstractSaleDocItem i = d.NewItem();
                i.Good = xGood;
                // Every line is priced at 100 per pack, so 1000 and 500 packs give the 150000
                // payable checked later.
                i.PackCount = q;
                i.UnitAmount = 100;
                d.Items.Add(i);
            }
            d.Save();
            return CPersistable.Get<T>(d.ID);
        }

        static CFlourSaleDocItem Line(CAbstractSaleDoc xDoc, double xQty)
        {
            // Takes the first line with that Qty, so quantities on one document must differ.
            return xDoc.Items.Cast<CFlourSaleDocItem>().First(i => i.Qty == xQty);
        }

        /// <summary>The minimal permit rows a sale needs: one permit with one item loaded (and rejected) on a sale line.</summary>
        static CPortPermitItem Permit(CFlourSaleDocItem xLine, int xWeigh, int xReject, EValidation xValid = EValidation.Valid)
        {
            CPortPermit pp = CPortPermit.New();
            pp.Validation = xValid;
            CPortPermitItem ppi = pp.NewItem();
            ppi.SaleDocItemID = xLine.ID;
            // The same weight is both permitted and loaded. Loaded less rejected is what a bulk
            // invoice bills: 500 with 20 rejected gives 480.
            ppi.PortPermitWeigh = ppi.PortDocWeigh = xWeigh;
            ppi.RejectWeigh = xReject;
            pp.Items.Add(ppi);
            TestDb.Store(pp);
            return ppi;
        }

        static CPortPermitItem Reload(CPortPermitItem xItem)
        {
            return CPersistable.Get<CPortPermitItem>(xItem.ID);
        }

        static CFlourInvoice Bulk(CFlourOrder xOrder)
        {
            // Conversion, save and commit share one session, and the result is read back so its
            // lines and links are the stored ones.
            DBSession dbs = new DBSession();
            CFlourInvoice inv = (CFlourInvoice)xOrder.ConvertTo(typeof(CFlourInvoice), dbs);
            inv.Save(dbs);
            dbs.Commit();
            return CPersistable.Get<CFlourInvoice>(inv.ID);
        }

        static IList List(CFlourCustomer xCustomer, bool xIdle, EInvoiceKind xKind, int xDocStatus = 0, int xDelivery = 0, IGood xGood = null, string xFrom = "", int xNo = 0)
        {
            // The same number serves as both ends of the number range, and the same date as both
            // ends of the date range. 0, empty and null leave a filter unset, as the calls using
            // the defaults show.
            return CFlourInvoice.GetFlourInvoices(typeof(CFlourInvoice), xNo, xNo, xFrom, xFrom, xDocStatus, xDelivery, xCustomer.ID.ToString(), xGood, xIdle, xKind);
        }

        [Fact]
        public void OrderSavedValidatedAndDeleted()
        {
            CFlourGood g = NewGood();
            CFlourOrder o = NewDoc<CFlourOrder>(NewCustomer(), g, 1000, 500);
            Assert.True(o.DocNo > 0);
            Assert.Equal(2, o.Items.Count);
            Assert.Equal(150000, o.PersistPayableAmount);
            CAbstractSaleDoc empty = CAbstractSaleDoc.NewSaleDoc(typeof(CFlourOrder));
            Assert.Equal("Customer", Assert.Throws<UIValidateException>(() => empty.Save()).FieldName);
            empty.Customer = o.Customer;
            Assert.Equal("Items", Assert.Throws<UIValidateException>(() => empty.Save()).FieldName);
            Assert.Equal(1, o.Delete());
            Assert.Null(CPersistable.Get<CFlourOrder>(o.ID));
        }

        [Fact]
        public void RetailInvoiceVoidedAndDeleted()
        {
            CFlourInvoice inv = NewDoc<CFlourInvoice>(NewCustomer(), NewGood(), 700);
            Assert.False(inv.OmdeForoshi);
            inv.IsIdle = true;
            inv.Save();
            Assert.True(CPersistable.Get<CFlourInvoice>(inv.ID).IsIdle);
            Assert.Equal(1, inv.Delete());
            Assert.Null(CPersistable.Get<CFlourInvoice>(inv.ID));
        }

        [Fact]
        public void OrderInvoicedInBulkListedVoidedAndDeleted()
        {
            CFlourCustomer c = NewCustomer();
            CFlourOrder o = NewDoc<CFlourOrder>(c, NewGood(), 1000, 500);
            CPortPermitItem p1 = Permit(Line(o, 1000), 1000, 0);
            CPortPermitItem p2 = Permit(Line(o, 500), 500, 20);
            CFlourInvoice inv = Bulk(o);
            Assert.True(inv.OmdeForoshi);
            Assert.Equal(o.ID, inv.RefSaleDoc.ID);
            // Invoice lines are loaded less rejected: 1000, and 500 minus 20 gives 480.
            Assert.Equal(new double[] { 480, 1000 }, inv.Items.Select(i => i.Qty).OrderBy(q => q));
            Assert.Equal(EDeliveryStatus.Delivered, inv.DeliveryStatus);
            // Both permit rows are linked to the invoice; the row with a reject also links its
            // reject line.
            Assert.NotNull(Reload(p1).InvoiceItem);
            Assert.NotNull(Reload(p2).RejectInvoiceItem);

            CBaseUser user = AccessMgr.Instance().CurrentUser;
            IList rows;
            try
            {
                // The bulk invoice is listed for a user holding the sale admin role but not for
                // the default user. The finally restores the current user.
                AccessMgr.Instance().CurrentUser = Kind2User();
                rows = List(c, false, EInvoiceKind.kindomdeForooshi);
            }
            finally
            {
                AccessMgr.Instance().CurrentUser = user;
            }
            FlourSaleDocProxy row = (FlourSaleDocProxy)Assert.Single(rows);
            Assert.Equal(inv.ID, row.ID);
            Assert.True(row.HasRefSaleDoc);
            Assert.Equal((int)EDeliveryStatus.Delivered, row.DeliveryStatus);
            Assert.NotEqual("باطل شده", row.DeliveryStatusText);
            Assert.Empty(List(c, false, EInvoiceKind.kindomdeForooshi));

            // Voiding the bulk invoice clears both links, so the order can be invoiced again. That
            // new invoice is then deleted, and the links are clear once more.
            inv.IsIdle = true;
            inv.Save();
            Assert.Null(Reload(p1).InvoiceItem);
            Assert.Null(Reload(p2).RejectInvoiceItem);
            Assert.Equal(1, Bulk(o).Delete());
            p2 = Reload(p2);
            Assert.Null(p2.InvoiceItem);
            Assert.Null(p2.RejectInvoiceItem);
        }

        static CBaseUser Kind2User()
        {
            CAppUser u = new CAppUser { Name = "فروش" };
            // Fetches the sale system's admin role by query and gives it to a new user.
            u.Roles.Add(CPersistable.Get<CRole>("{0}.System = 'SALE' and {0}.IsAdmin = 1"));
            u.Save();
            return u;
        }

        [Fact]
        public void ListInvoicesByEachFilter()
        {
            CFlourCustomer c = NewCustomer();
            CFlourGood g = NewGood(), g2 = NewGood();
            CFlourInvoice a = NewDoc<CFlourInvoice>(c, g, 300);
            CFlourInvoice b = NewDoc<CFlourInvoice>(c, g2, 400);
            b.IsIdle = true;
            b.Save();
            // Invoice a stays live and b is voided, each with its own good.
            Func<IList, int[]> ids = l => l.Cast<FlourSaleDocProxy>().Select(p => p.ID).ToArray();
            Assert.Equal(new[] { a.ID }, ids(List(c, false, EInvoiceKind.kindeAadi)));
            Assert.Equal(new[] { a.ID }, ids(List(c, false, EInvoiceKind.kindomdeForooshi))); // no VIEW_KIND2: retail only
            // The idle flag picks voided invoices instead of live ones, and a voided row's
            // delivery text is the void text.
            Assert.Equal(new[] { b.ID }, ids(List(c, true, EInvoiceKind.kindeAadi)));
            Assert.Equal("باطل شده", ((FlourSaleDocProxy)List(c, true, EInvoiceKind.kindeAadi)[0]).DeliveryStatusText);
            Assert.Equal(new[] { a.ID }, ids(List(c, false, EInvoiceKind.kindeAadi, xGood: g)));
            Assert.Empty(List(c, false, EInvoiceKind.kindeAadi, xGood: g2));
            Assert.Equal(new[] { a.ID }, ids(List(c, false, EInvoiceKind.kindeAadi, xDocStatus: (int)EDocStatus.Draft)));
            Assert.Empty(List(c, false, EInvoiceKind.kindeAadi, xDocStatus: (int)EDocStatus.Confirmed));
            // With a status filter and the idle flag set, both invoices come back, b before a.
            Assert.Equal(new[] { b.ID, a.ID }, ids(List(c, true, EInvoiceKind.kindeAadi, xDocStatus: (int)EDocStatus.Draft)));
            // No retail invoice here is delivered, so the delivery filter finds none.
            Assert.Empty(List(c, false, EInvoiceKind.kindeAadi, xDelivery: (int)EDeliveryStatus.Delivered));
            Assert.Equal(new[] { a.ID }, ids(List(c, false, EInvoiceKind.kindeAadi, xFrom: a.DocDate, xNo: a.DocNo)));
            // b's number with the live flag finds nothing, because b is void.
            Assert.Empty(List(c, false, EInvoiceKind.kindeAadi, xNo: b.DocNo));
        }

        [Fact]
        public void RejectInvoiceMadeVoidedAndDeleted()
        {
            CFlourInvoice inv = NewDoc<CFlourInvoice>(NewCustomer(), NewGood(), 900);
            CPortPermitItem p = Permit(Line(inv, 900), 800, 50);
            Func<CFlourRejectInvoice> reject = () =>
            {
                // The invoice is listed as having a reject only until a reject invoice is made
                // from it.
                CFlourInvoice found = CFlourInvoice.GetInvoicesHasRejectItem().Cast<CFlourInvoice>().Single(i => i.ID == inv.ID);
                DBSession dbs = new DBSession();
                CFlourRejectInvoice r = (CFlourRejectInvoice)found.ConvertTo(typeof(CFlourRejectInvoice), dbs);
                dbs.Commit();
                return r;
            };
            CFlourRejectInvoice rej = reject();
            CSaleDocItem line = (CSaleDocItem)Assert.Single(rej.Items);
            // The reject invoice has one line for the 50 rejected, and the permit row links to
            // that line.
            Assert.Equal(50, line.Qty);
            Assert.Equal(inv.ID, rej.RefInvoice.ID);
            Assert.Equal(line.ID, Reload(p).RejectInvoiceItem.ID);
            Assert.DoesNotContain(CFlourInvoice.GetInvoicesHasRejectItem().Cast<CFlourInvoice>(), i => i.ID == inv.ID);

            // Voiding clears the link so a second reject invoice can be made; deleting that one
            // clears the link again.
            rej.IsIdle = true;
            rej.Save();
            Assert.Null(Reload(p).RejectInvoiceItem);
            rej = reject();
            Assert.NotNull(Reload(p).RejectInvoiceItem);
            Assert.Equal(1, rej.Delete());
            Assert.Null(Reload(p).RejectInvoiceItem);
        }

        [Fact]
        public void OrderPricesPushedToItsInvoices()
        {
            CFlourOrder o = NewDoc<CFlourOrder>(NewCustomer(), NewGood(), 1000);
            Permit(Line(o, 1000), 600, 0);
            CFlourInvoice inv = Bulk(o);
            // The order line goes from 100 to 250 per pack. The invoice line for the 600 loaded
            // follows, so its payable becomes 600 × 250 = 150000.
            Line(o, 1000).UnitAmount = 250;
            o.PropagatePriceForAllFactors();
            inv = CPersistable.Get<CFlourInvoice>(inv.ID);
            Assert.Equal(250, Line(inv, 600).UnitAmount);
            Assert.Equal(150000, inv.PersistPayableAmount);
        }

        [Fact]
        public void MotherOrderWithQuotas()
        {
            CMotherOrder blank = CMotherOrder.New();
            blank.Packing = new CPacking { Name = "كيسه 50", QtyInVase = 50, VaseInPack = 1 };
            // A packing set before any good gives items with no good.
            Assert.Null(blank.NewItem().Good); // packing chosen before the good
            CFlourCustomer c = NewCustomer();
            CMotherOrder m = CMotherOrder.New();
            m.DocDate = BehDateTime.ShamsiToday();
            m.Good = NewGood();
            m.Customer = c;
            m.Qty = 1000;
            m.Fee = 5000;
            CMotherOrderItem a = m.NewItem(), b = m.NewItem();
            // Each item gets its own number.
            Assert.NotEqual(a.DocNo, b.DocNo);
            a.CustomerID = c.ID;
            b.CustomerID = c.ID;
            a.InputQtyToPackCount = 600;
            b.InputQtyToPackCount = 500;
            // Quotas of 600 and 500 exceed the order's 1000, so Save refuses on Qty; 600 and 400
            // fill it exactly.
            Assert.Equal("Qty", Assert.Throws<UIValidateException>(() => m.Save()).FieldName);
            b.InputQtyToPackCount = 400;
            m.Save();

            m = CMotherOrder.GetX(m.ID);
            // After reload the quotas sum to 1000 and nothing is exported, so all 1000 remain.
            Assert.Equal(1000, m.ItemsSumWeight);
            Assert.Equal(1000, m.ItemsSumRemainedWeight);
            Assert.Equal(1000, m.RemainMotherOrder);
            a = m.Items.Single(i => i.InputQty == 600);
            CMotherOrderItem found = CMotherOrderItem.Get("{0}.ID=" + a.ID);
            Assert.Equal(c.ID, found.CustomerID);
            Assert.Equal(m.ID, found.MotherOrder.ID);

            // Loads 300 against item a. A loaded item cannot be removed, and its quota cannot drop
            // below what is loaded, whether saved through its own sale document or through the
            // mother order.
            Permit(a, 300, 0);
            m = CMotherOrder.GetX(m.ID);
            a = m.Items.Single(i => i.InputQty == 600);
            Assert.Throws<Exception>(() => m.RemoveItem(a));
            a.InputQtyToPackCount = 200; // below the 300 already loaded
            Assert.Throws<Exception>(() => a.SaleDoc.Save());
            Assert.Contains("سهميه", Assert.Throws<Exception>(() => m.Save()).Message);
            a.InputQtyToPackCount = 600;

            // The unloaded 400 item can be removed. What remains becomes 1000 less the 300
            // exported, which is 700.
            m.RemoveItem(m.Items.Single(i => i.InputQty == 400));
            m.Save();
            m = CMotherOrder.GetX(m.ID);
            Assert.Equal(600, Assert.Single(m.Items).InputQty);
            Assert.Equal(300, m.ItemsSumExportedWeight);
            Assert.Equal(700, m.RemainMotherOrder);
        }

        [Fact]
        public void AppendixesCopiedOnce()
        {
            CFlourCustomer c = NewCustomer();
            CFlourGood g = NewGood();
            CFlourOrder o = NewDoc<CFlourOrder>(c, g, 2000);
            CFlourInvoice retail = NewDoc<CFlourInvoice>(c, g, 900);
            foreach (CAbstractSaleDoc d in new CAbstractSaleDoc[] { o, retail })
            {
                // Each document gets one appendix before any conversion.
                d.AddApx("كرايه", 1000);
                d.Save();
            }
            Permit(Line(o, 2000), 1000, 0);
            // Three documents each carry exactly one appendix: the bulk invoice for the first 1000
            // loaded, an invoice made by CreateInvoice from a second permit row, and a reject
            // invoice from the retail one.
            Assert.Single(Bulk(o).Apxes);
            CPortPermitItem p = Permit(Line(o, 2000), 1000, 0);
            Assert.Single(CPortPermitItem.CreateInvoice(new[] { p }, null, BehDateTime.ShamsiToday()).Apxes);
            Permit(Line(retail, 900), 800, 50);
            DBSession dbs = new DBSession();
            Assert.Single(retail.ConvertTo(typeof(CFlourRejectInvoice), dbs).Apxes);
            dbs.Commit();
        }

        [Fact]
        public void RefusedMotherOrderLeavesTheDatabaseFree()
        {
            CMotherOrder m = CMotherOrder.New();
            m.DocDate = BehDateTime.ShamsiToday();
            m.Good = NewGood();
            m.Customer = NewCustomer();
            m.Qty = 1000;
            m.Fee = 5000;
            // Only the first item gets a customer, so Save refuses on Customer even though quotas
            // of 500 and 500 fit the 1000.
            m.NewItem().CustomerID = m.Customer.ID;
            m.NewItem();
            foreach (CMotherOrderItem i in m.Items)
                i.InputQtyToPackCount = 500;
            Assert.Equal("Customer", Assert.Throws<UIValidateException>(() => m.Save()).FieldName);
            // Saving a new customer must still work after the refused save.
            NewCustomer();
        }

        [Fact]
        public void PermitRulesOnOrdersAndRetailInvoices()
        {
            CFlourCustomer c = NewCustomer();
            CFlourGood g = NewGood();
            CFlourOrder o = NewDoc<CFlourOrder>(c, g, 1000);
            Permit(Line(o, 1000), 1000, 0);
            o = CPersistable.Get<CFlourOrder>(o.ID);
            // The order is fully loaded, so asking for Deliverable ends up Delivered. Raising the
            // line to 1200 packs leaves room, so the status goes back to Deliverable.
            o.DeliveryStatus = EDeliveryStatus.Deliverable;
            o.Save();
            Assert.Equal(EDeliveryStatus.Delivered, o.DeliveryStatus);
            Line(o, 1000).PackCount = 1200;
            o.Save();
            Assert.Equal(EDeliveryStatus.Deliverable, o.DeliveryStatus);
            // Voiding an order with loaded permits is refused and IsIdle is set back to false;
            // deleting it is refused too.
            o.IsIdle = true;
            Assert.Throws<Exception>(() => o.Save());
            Assert.False(o.IsIdle);
            Assert.Throws<Exception>(() => o.Delete());

            CFlourInvoice inv = NewDoc<CFlourInvoice>(c, g, 500);
            Permit(Line(inv, 500), 500, 0);
            inv = CPersistable.Get<CFlourInvoice>(inv.ID);
            inv.DeliveryStatus = EDeliveryStatus.Deliverable;
            inv.Save();
            Assert.Equal(EDeliveryStatus.Delivered, inv.DeliveryStatus);
            // Lowering a retail line below the 500 exported is refused. The failed save still
            // leaves the line at 400 in memory, which is how the next step finds it.
            Line(inv, 500).PackCount = 400; // below the 500 exported
            Assert.Throws<Exception>(() => inv.Save());
            Line(inv, 400).PackCount = 600;
            inv.Save();
            Assert.Equal(EDeliveryStatus.Deliverable, inv.DeliveryStatus);
            // Voiding the permitted retail invoice is refused as well, and IsIdle is reset.
            inv.IsIdle = true;
            Assert.Throws<Exception>(() => inv.Save());
            Assert.False(inv.IsIdle);
        }

        [Fact]
        public void RetailDeleteClearsRejectLink()
        {
            CFlourInvoice retail = NewDoc<CFlourInvoice>(NewCustomer(), NewGood(), 500);
            // The permit is invalid and its reject link is set by hand to the retail line;
            // deleting the invoice clears that link.
            CPortPermitItem p = Permit(Line(retail, 500), 500, 30, EValidation.InValid);
            p.RejectInvoiceItem = Line(retail, 500);
            p.Save();
            Assert.Equal(1, retail.Delete());
            Assert.Null(Reload(p).RejectInvoiceItem);
        }
    }
}
