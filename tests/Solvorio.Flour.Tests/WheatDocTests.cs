/*
 * Exercises wheat orders (CWheatDoc), together with the cargo lab and tempering-line analyses that
 * hang off them. Supplier and Doc build a saved order for a fresh supplier, creating on first use
 * the wheat good and the two account settings that saving needs. Receipt attaches a receipt, valid
 * or invalid, so the tests can check remaining amounts, listing, deletion and how order changes
 * are copied into receipts. Validation order, number generation per kind and year, and the accept,
 * pending and reject outcomes of lab analysis are checked by driving single fields past their
 * limits.
 */
using System;
using System.Linq;
using Solvorio.Common;
using Solvorio.Kernel;
using Solvorio.Person;
using Solvorio.WheatSupplier;
using Xunit;

namespace Solvorio.Flour.Tests
{
    public class WheatDocTests
    {
        public WheatDocTests()
        {
            TestDb.Init(GetType());
        }

        static CWheatSupplier Supplier()
        {
            // The wheat good and both account settings are created only while missing, so repeated
            // calls within the class's shared database reuse them.
            if (CFlourMgr.Instance().GetGoodByType(EGoodType.Wheat).Count == 0)
                new CFlourGood { Name = "گندم", Code = 1, GoodType = EGoodType.Wheat }.Save();
            foreach (string p in new[] { "FlourAccountCredit", "FlourAccountWheatAmount" })
                if (Param.GetParam(p) == "")
                {
                    CAccount a = new CAccount { Code = p, Name = p, LogDocNo = p.Length };
                    a.Save();
                    Param.SetParam(p, a.ID.ToString());
                }
            // A GUID in the name gives each call its own supplier.
            CWheatSupplier s = new CWheatSupplier { Person = new CPerson { Name = "تامين " + Guid.NewGuid() } };
            s.Save();
            return s;
        }

        static CWheatDoc Doc(double xAmount, string xNo = null, EWheatDocKind xKind = EWheatDocKind.One, int xYearsAgo = 0)
        {
            CWheatSupplier s = Supplier();
            CWheatDoc d = CWheatDoc.New();
            // Keeps the number that New generated unless the caller passes one.
            d.ManualDocNo = xNo ?? d.ManualDocNo;
            d.WheatDocKind = xKind;
            // Lowers the leading four-digit year of today's Shamsi date by xYearsAgo and keeps the
            // rest, so the same month and day fall in an earlier year.
            d.DocDate = (int.Parse(BehDateTime.ShamsiToday().Substring(0, 4)) - xYearsAgo) + BehDateTime.ShamsiToday().Substring(4);
            d.DocAmount = xAmount;
            d.WheatSupplier = s;
            d.Save();
            return d;
        }

        // A receipt of the document with its first weighing only, saved through the receipt's own Save.
        static CWheatRcvDoc Receipt(CWheatDoc xDoc, double xAmount, EValidation xValidation)
        {
            CWeighing w = CWeighing.New();
            w.IsMain = false;
            w.TruckNumber = "22ب222-22";
            w.Weigh1 = 30000;
            w.Price1 = 1000;
            w.DateTime1 = DateTime.Now;
            w.Save();
            CWheatRcvDoc r = CWheatRcvDoc.New();
            r.WheatDoc = xDoc;
            r.WheatSupplier = xDoc.WheatSupplier;
            r.Weigh = w;
            r.DocAmount = xAmount;
            r.Validation = xValidation;
            r.Save();
            return r;
        }

        [Fact]
        public void IssueWheatDoc()
        {
            CWheatDoc d = Doc(50000);
            CWheatDoc back = CWheatDoc.GetX(d.ID);
            Assert.Equal(d.ManualDocNo, back.ManualDocNo);
            Assert.Equal(EDocStatus.ACTIVE, back.DocStatus);
            // A fresh order has received nothing yet, so RemainAmount equals the full 50,000.
            Assert.Equal(50000, back.RemainAmount);
            Assert.NotNull(back.CreatorUser);
        }

        [Fact]
        public void LookUpAndListWithRemain()
        {
            CWheatDoc d = Doc(40000);
            Receipt(d, 15000, EValidation.Valid);
            Receipt(d, 5000, EValidation.InValid);
            Assert.Equal(d.ID, CWheatDoc.GetWheatDocByDocNo(d.ManualDocNo).ID);
            // Only valid receipts reduce the remainder: 40,000 - 15,000 = 25,000. The invalid
            // 5,000 is ignored here and in the brief's EnteredAmount.
            Assert.Equal(25000, CWheatDoc.GetX(d.ID).RemainAmount);
            CWheatDocBrief b = CWheatDoc.GetWheatDocsWithRemain().Cast<CWheatDocBrief>().Single(x => x.ID == d.ID);
            Assert.Equal(15000, b.EnteredAmount);
            Assert.Equal(25000, b.RemainAmount);
            Assert.Equal(d.WheatSupplier.Name, b.WheatSupplierName);
            Receipt(d, 25000, EValidation.Valid);
            // A further valid 25,000 brings the remainder to zero, and the order drops out of the
            // list.
            Assert.DoesNotContain(CWheatDoc.GetWheatDocsWithRemain().Cast<CWheatDocBrief>(), x => x.ID == d.ID);
        }

        [Fact]
        public void CheckAndDelete()
        {
            CWheatDoc d = Doc(30000);
            Assert.False(d.HasValidWheatRcvDoc());
            Assert.False(d.HasInValidWheatRcvDoc());
            CWheatRcvDoc r = Receipt(d, 10000, EValidation.InValid);
            Assert.False(d.HasValidWheatRcvDoc());
            // An invalid receipt counts only toward HasInValidWheatRcvDoc.
            Assert.True(d.HasInValidWheatRcvDoc());
            // Deleting the order also removes its receipt, invalid or not.
            d.DeleteWithWRcvDocs();
            Assert.Null(CWheatDoc.GetX(d.ID));
            Assert.Null(CWheatRcvDoc.GetX(r.ID));
        }

        [Fact]
        public void PropagateIntoReceipts()
        {
            CWheatDoc d = Doc(30000);
            CWheatRcvDoc r = Receipt(d, 10000, EValidation.Valid);
            CPortSource ps = new CPortSource { Name = "اسکله", Code = Math.Abs(Guid.NewGuid().GetHashCode()) };
            ps.Save();
            d = CWheatDoc.GetX(d.ID);
            d.WheatSupplier = Supplier();
            d.BasePrice = 12000;
            d.PortSource = ps;
            // PropagateCustomerOrPriceChange copies the supplier, the base price and the port
            // source into the receipt.
            d.PropagateCustomerOrPriceChange();
            CWheatRcvDoc back = CWheatRcvDoc.GetX(r.ID);
            Assert.Equal(d.WheatSupplier.ID, back.WheatSupplierID);
            Assert.Equal(12000, back.BasePrice);
            Assert.Equal(ps.ID, back.PortSourceID);
            d.PortSource = null;
            d.BasePrice = 13000;
            // PropagateCarrierChange is expected to carry the new base price as well.
            d.PropagateCarrierChange();
            Assert.Equal(13000, CWheatRcvDoc.GetX(r.ID).BasePrice);
            d.BasePrice = 14000;
            // This call copies the price but leaves the receipt's port source as it was, even
            // though the order's port source is now null.
            d.PropagateWheatSupplierOrPriceChange();
            back = CWheatRcvDoc.GetX(r.ID);
            Assert.Equal(14000, back.BasePrice);
            Assert.Equal(ps.ID, back.PortSourceID);
            d.BasePrice = 15000;
            // This call clears the receipt's source but leaves its price at 14,000.
            d.PropagatePortSourceChange();
            back = CWheatRcvDoc.GetX(r.ID);
            Assert.Null(back.Source);
            Assert.Equal(14000, back.BasePrice);
        }

        static void Refused(CWheatDoc xDoc, string xField)
        {
            Assert.Equal(xField, Assert.Throws<UIValidateException>(() => xDoc.Save()).FieldName);
        }

        [Fact]
        public void SaveRefusals()
        {
            CWheatDoc used = Doc(20000);
            Receipt(used, 15000, EValidation.Valid);
            CWheatDoc d = CWheatDoc.New();
            string no = d.ManualDocNo;
            d.ManualDocNo = "";
            Refused(d, "ManualDocNo");
            d.ManualDocNo = no;
            // New leaves the date empty.
            Refused(d, "DocDate");
            d.DocDate = BehDateTime.ShamsiToday();
            d.ManualDocNo = used.ManualDocNo;
            // A number already used by a kind-One order this year is refused on ManualContractNo,
            // but under kind Two the same number is refused on ManualDocNo.
            Refused(d, "ManualContractNo");
            d.WheatDocKind = EWheatDocKind.Two;
            Refused(d, "ManualDocNo");
            d.WheatDocKind = EWheatDocKind.One;
            d.ManualDocNo = no;
            d.FlourGoodBase = null;
            // The field name is spelled here exactly as Save reports it.
            Refused(d, "FlourGooddBaseID");
            d.FlourGoodBase = used.FlourGoodBase;
            Refused(d, "DocAmount");
            d.DocAmount = 1000;
            Refused(d, "Customer");
            d.WheatSupplier = used.WheatSupplier;
            d.TransportCost = 50;
            // While the carrier-debt setting is empty, a transport cost with no carrier is
            // accepted.
            d.Save();
            used = CWheatDoc.GetX(used.ID);
            used.DocAmount = 10000;
            // Lowering the amount of an order below its 15,000 of valid receipts is refused.
            Refused(used, "RemainAmount");
            Param.SetParam("FlourAccountCarrierDebt", Param.GetParam("FlourAccountCredit"));
            try
            {
                // Once a carrier-debt account is set, a transport cost needs a carrier, and a
                // carrier needs a transport cost.
                Refused(d, "Carrier");
                d.TransportCost = 0;
                d.Carrier = CCarrier.New();
                Refused(d, "TransportCost");
            }
            finally
            {
                // Clearing the setting in finally keeps a failed assertion from carrying it into
                // later tests on the shared database.
                Param.SetParam("FlourAccountCarrierDebt", "");
            }
        }

        [Fact]
        public void NumberPerKindAndYear()
        {
            int n = int.Parse(Doc(1000).ManualDocNo);
            Assert.Equal((n + 1).ToString(), CWheatDoc.New().ManualDocNo);
            // big is the next power of ten beyond n's width; for n = 7, big = 100. Saving 99 and
            // then 100 shows that the next number follows the numeric maximum, not the text order
            // of the numbers.
            int big = (int)Math.Pow(10, n.ToString().Length + 1);
            Doc(1000, (big - 1).ToString());
            Doc(1000, big.ToString());
            Doc(1000, (2 * big).ToString(), EWheatDocKind.Two);
            Doc(1000, (3 * big).ToString(), EWheatDocKind.One, 1);
            // The orders of kind Two and of last year are ignored, so a kind-One order this year
            // continues from big + 1.
            Assert.Equal((big + 1).ToString(), CWheatDoc.New().ManualDocNo);
            CWheatDoc two = CWheatDoc.New();
            two.WheatDocKind = EWheatDocKind.Two;
            Assert.Equal(2 * big + 1, two.GenerateLastNo());
        }

        static CWheatRcvAnalysis Analysis()
        {
            // A lab setting effective today is created only when none applies; its limits are
            // humidity 14, hectolitre 75, gluten 24 and index 60.
            if (CDefWheatLab.GetEffectiveSetting(BehDateTime.ShamsiToday()) == null)
                new CDefWheatLab { EffectiveDate = BehDateTime.ShamsiToday(), Humidity = 14, HectoLitre = 75, Gluten = 24, WheatIndex = 60 }.Save();
            CInComingCargo c = CInComingCargo.New();
            c.TruckNumber = "33ب333-33";
            c.DriverName = "راننده";
            c.MixedWheatType = EMixedWheatType.Ghermez;
            c.CargoWeight = 25000;
            c.WheatDoc = Doc(50000);
            c.Save();
            // Looking up the analysis by cargo ID gives a new, unsaved analysis that already has a
            // DocNo. The values set below fall on the accepting side of today's setting.
            CWheatRcvAnalysis a = CWheatRcvAnalysis.getWheatRcvAnalysis(c.ID);
            a.IsDakheli = a.IsNarm = a.IsGHermez = true;
            a.Humidity = 12;
            a.HectoLitre = 78;
            a.Gluten = 26;
            a.WheatIndex = 70;
            return a;
        }

        static ECargoMgntStatus StoredStatus(CWheatRcvAnalysis xAnalysis)
        {
            // Reads the status from the database, so the test checks what SaveFromLab stored and
            // not the object held in memory.
            return CPersistable.Get<CInComingCargo>(xAnalysis.InComingCargo.ID).CargoMgnStatus;
        }

        [Fact]
        public void LabAnalysisOfCargo()
        {
            CWheatRcvAnalysis a = Analysis();
            Assert.True(a.IsNew && a.DocNo > 0);
            a.SaveFromLab();
            Assert.Equal(ECargoMgntStatus.ACCEPT, StoredStatus(a));
            a = CWheatRcvAnalysis.getWheatRcvAnalysis(a.InComingCargo.ID);
            Assert.False(a.IsNew);
            a.Misc1 = "کنترل کمی";
            a.SaveFromQuantityControl();
            Assert.Equal("کنترل کمی", CPersistable.Get<CWheatRcvAnalysis>(a.ID).Misc1);
            Assert.Contains(CDefWheatLab.GetList(), x => x.EffectiveDate == BehDateTime.ShamsiToday());
        }

        [Fact]
        public void LabOutcomes()
        {
            CWheatRcvAnalysis a = Analysis();
            a.Humidity = 15;
            a.SaveFromLab();
            // Humidity of 15 against the setting's 14 leaves the cargo pending, as does a
            // hectolitre of 70 against 75.
            Assert.Equal(ECargoMgntStatus.PENDING, StoredStatus(a));
            a.Humidity = 12;
            a.HectoLitre = 70;
            a.SaveFromLab();
            Assert.Equal(ECargoMgntStatus.PENDING, StoredStatus(a));
            a.HasFouzarioum = true;
            a.SaveFromLab();
            // Fusarium gives REJECT even though the other values are now back within limits.
            Assert.Equal(ECargoMgntStatus.REJECT, StoredStatus(a));
            CWheatRcvAnalysis untyped = Analysis();
            untyped.WheatType4 = 0;
            Assert.Throws<Exception>(() => untyped.SaveFromLab());
            // A failed lab save must leave the stored status at NONE.
            Assert.Equal(ECargoMgntStatus.NONE, StoredStatus(untyped));
        }

        [Fact]
        public void TemperingLineAnalysis()
        {
            // Builds a tempering-line analysis with every required field filled; each loop pass
            // below clears exactly one field.
            Func<CWheatWalsAnalysis> valid = () =>
            {
                CWheatWalsAnalysis w = CWheatWalsAnalysis.New();
                w.ProductionLine = "1";
                w.WheatAnalysisStage = EWheatAnalysisStage.Khab1;
                w.Humidity = 15.5;
                w.Gluten = 27;
                w.WheatIndex = 80;
                return w;
            };
            CWheatWalsAnalysis x = valid();
            x.Save();
            CWheatWalsAnalysis back = CPersistable.Get<CWheatWalsAnalysis>(x.ID);
            Assert.Equal(EWheatAnalysisStage.Khab1, back.WheatAnalysisStage);
            Assert.Equal(15.5, back.Humidity);
            foreach (Action<CWheatWalsAnalysis> unset in new Action<CWheatWalsAnalysis>[] {
                w => w.ProductionLine = "", w => w.WheatAnalysisStage = 0, w => w.Humidity = 0, w => w.Gluten = 0, w => w.WheatIndex = 0 })
            {
                x = valid();
                unset(x);
                // Each cleared field must make Save throw the plain Exception type, since
                // Assert.Throws matches the exact type.
                Assert.Throws<Exception>(() => x.Save());
            }
        }
    }
}
