/*
 * Checks lab analyses of flour and bran, and the dated flour lab settings, against a test database
 * set up in the constructor. An analysis is either tied to a permit line or routine. A permit-line
 * analysis is fetched by the line's ID and saved through SaveForPorDocLab. A routine one is made
 * with New and saved through SaveForRoutinLab. Fetching by a line's ID gives a new analysis the
 * first time and the saved one after that, and each test shows which field a save will not go
 * without.
 */
using System;
using System.Linq;
using Solvorio.Common;
using Solvorio.Flour;
using Xunit;

namespace Solvorio.Flour.Tests
{
    public class ProductLabTests
    {
        public ProductLabTests()
        {
            // Runs before every test, because xUnit builds a new instance of the class for each
            // test.
            TestDb.Init(GetType());
        }

        /// <summary>
        /// Saves a flour-type good under the given name, so analyses and settings have a stored
        /// good to point at.
        /// </summary>
        static CFlourGood NewGood(string xName)
        {
            CFlourGood good = new CFlourGood { Name = xName, GoodType = EGoodType.Flour };
            good.Save();
            return good;
        }

        /// <summary>
        /// A loading permit line of that good, as the exit document's lab gets it.
        /// </summary>
        static CPortPermitItem NewPermitItem(CFlourGood xGood)
        {
            // The permit is marked valid and saved with its item in one committed session; the
            // item's ID is what GetFlourAnalysis and GetBranAnalysis take.
            CPortPermit permit = CPortPermit.New();
            permit.Validation = EValidation.Valid;
            CPortPermitItem item = permit.NewItem();
            item.Good = xGood;
            permit.Items.Add(item);
            DBSession dbs = new DBSession();
            dbs.Save(permit);
            dbs.Save(item);
            dbs.Commit();
            return item;
        }

        [Fact]
        public void FlourAnalysisOfAPermitLineAndARoutineOne()
        {
            CFlourGood good = NewGood("آرد ستاره");
            CPortPermitItem item = NewPermitItem(good);
            // No analysis exists yet for this line, so a new one comes back already carrying the
            // line's good.
            CFlourAnalysis fa = CFlourAnalysis.GetFlourAnalysis(item.ID);
            Assert.True(fa.IsNew);
            Assert.Equal(good.ID, fa.Good.ID);
            // With no measurements set, the save is refused with this message; once Humidity and
            // Gluten are set, it goes through.
            Assert.Equal("لطفاً رطوبت آردرا مشخص كنيد", Assert.Throws<Exception>(() => fa.SaveForPorDocLab()).Message);
            fa.Humidity = 14.2;
            fa.Gluten = 27;
            fa.SaveForPorDocLab();
            // A second fetch for the same line returns the saved analysis, with the same ID and
            // Gluten 27, not a new one.
            CFlourAnalysis back = CFlourAnalysis.GetFlourAnalysis(item.ID);
            Assert.Equal(fa.ID, back.ID);
            Assert.Equal(27, back.Gluten);
            // New refuses an argument of -1.
            Assert.Throws<Exception>(() => CFlourAnalysis.New(-1));

            CFlourAnalysis routine = CFlourAnalysis.New();
            routine.Humidity = 13;
            // Humidity alone is not enough: the routine save is refused until Good is set.
            Assert.Equal("لطفاً جنس را مشخص كنيد", Assert.Throws<Exception>(() => routine.SaveForRoutinLab()).Message);
            routine.Good = good;
            routine.SaveForRoutinLab();
            Assert.False(routine.IsNew);
        }

        [Fact]
        public void AnalysesLoadById()
        {
            CFlourAnalysis fa = CFlourAnalysis.New();
            fa.Good = NewGood("آرد شناسه");
            fa.Humidity = 14;
            fa.SaveForRoutinLab();
            // Loading through the generic CPersistable.Get by ID brings back the stored Humidity
            // of 14.
            Assert.Equal(14, CPersistable.Get<CFlourAnalysis>(fa.ID).Humidity);
        }

        [Fact]
        public void BranAnalysisNeedsAProductionLine()
        {
            CFlourGood good = NewGood("سبوس");
            // A bran analysis fetched for a fresh permit line also takes the line's good.
            CBranAnalysis ba = CBranAnalysis.GetBranAnalysis(NewPermitItem(good).ID);
            Assert.Equal(good.ID, ba.Good.ID);
            ba.Humidity = 11;
            // Humidity is set, but the permit-line save still needs ProductionLine.
            Assert.Equal("لطفا خط توليد را انتخاب كنيد", Assert.Throws<Exception>(() => ba.SaveForPorDocLab()).Message);
            ba.ProductionLine = "1";
            ba.SaveForPorDocLab();
            // Fetching again through the saved analysis's own PortPermitItem gives the same
            // record.
            Assert.Equal(ba.ID, CBranAnalysis.GetBranAnalysis(ba.PortPermitItem.ID).ID);

            CBranAnalysis routine = CBranAnalysis.New();
            routine.Good = good;
            routine.ProductionLine = "2";
            // The routine bran save has Good and ProductionLine but is refused until Humidity is
            // set, with the same message text as the flour check.
            Assert.Equal("لطفاً رطوبت آردرا مشخص كنيد", Assert.Throws<Exception>(() => routine.SaveForRoutinLab()).Message);
            routine.Humidity = 10;
            routine.SaveForRoutinLab();
            Assert.False(routine.IsNew);
        }

        [Fact]
        public void EffectiveFlourStandardIsTheNewestInForceForThatGood()
        {
            CFlourGood good = NewGood("آرد نول");
            CFlourGood other = NewGood("آرد خبازي");
            // Three settings for good, with rising effective dates and GlutenMin 25, 26 and 27,
            // plus one setting for other with 30.
            foreach (var s in new[] { Tuple.Create(good, "1404/01/01", 25.0), Tuple.Create(good, "1405/01/01", 26.0),
                                      Tuple.Create(good, "1406/01/01", 27.0), Tuple.Create(other, "1405/06/01", 30.0) })
                new CDefFlourLab { Good = s.Item1, EffectiveDate = s.Item2, GlutenMin = s.Item3 }.Save();
            // A date between the second and third settings picks 26: the newest setting of that
            // good not after the date. The later 27 and the other good's 30 are ignored.
            Assert.Equal(26, CDefFlourLab.GetEffectiveSetting("1405/09/01", good).GlutenMin);
            Assert.Equal(25, CDefFlourLab.GetEffectiveSetting("1404/12/29", good).GlutenMin);
            // A date before every setting of good gives null, not the earliest setting.
            Assert.Null(CDefFlourLab.GetEffectiveSetting("1403/01/01", good));
            Assert.Equal(30, CDefFlourLab.GetEffectiveSetting("1405/09/01", other).GlutenMin);
            // GetList returns all three settings of good, not only the effective one.
            Assert.Equal(3, CDefFlourLab.GetList().Count(d => d.Good.ID == good.ID));
        }
    }
}
