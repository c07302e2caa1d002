/*
 * Exercises weighbridge records through their public calls: a weighing is opened with a first
 * weight, closed with a second, and read back from the database to check numbering, direction, net
 * load, splitting, weight corrections and which documents use it. WeighIn and WeighOut are the
 * shared path most tests build on. All tests of the class share one database, so assertions look
 * only at rows the test itself created.
 */
using System;
using System.Linq;
using Solvorio.Common;
using Solvorio.Flour;
using Xunit;

namespace Solvorio.Flour.Tests
{
    public class WeighingTests
    {
        public WeighingTests()
        {
            TestDb.Init(GetType());
        }

        /// <summary>
        /// Saves an open weighing with only the first weight and its price, with IsMain set false.
        /// </summary>
        static CWeighing WeighIn(string xTruck, int xWeigh1)
        {
            CWeighing w = CWeighing.New();
            w.IsMain = false;
            w.TruckNumber = xTruck;
            w.Weigh1 = xWeigh1;
            w.Price1 = 1000;
            w.DateTime1 = DateTime.Now;
            w.Save();
            return w;
        }

        static CWeighing WeighOut(CWeighing xWeighing, int xWeigh2)
        {
            xWeighing.Weigh2 = xWeigh2;
            xWeighing.Price2 = 1000;
            xWeighing.DateTime2 = DateTime.Now;
            xWeighing.Save();
            // Returns a copy read back from the database, so callers check stored values such as
            // DocNo and IsPort rather than the object they edited.
            return CPersistable.Get<CWeighing>(xWeighing.ID);
        }

        [Fact]
        public void WeighInAndOut()
        {
            CWeighing w = WeighIn("11ب111-11", 12000);
            Assert.True(w.DocNo > 0);
            CWeighing back = WeighOut(CPersistable.Get<CWeighing>(w.ID), 38000);
            Assert.Equal(w.DocNo, back.DocNo);
            // A second weight heavier than the first (12,000 then 38,000) is expected to mark the
            // weighing IsPort, with a net load of 26,000.
            Assert.True(back.IsPort);
            Assert.Equal(26000, back.WeighOfLoad);
            back.Comments = "safe";
            back.SaveSafe();
            Assert.Equal("safe", CPersistable.Get<CWeighing>(w.ID).Comments);
        }

        [Fact]
        public void ValidateRefusesAShortPlateAndAMissingSecondDate()
        {
            CWeighing w = CWeighing.New();
            w.IsMain = false;
            w.TruckNumber = "12345";
            w.Weigh1 = 1000;
            w.Price1 = 1;
            w.DateTime1 = DateTime.Now;
            // A five-character plate is refused on TruckNumber; six characters pass that check.
            Assert.Equal("TruckNumber", Assert.Throws<UIValidateException>(() => w.Save()).FieldName);
            w.TruckNumber = "123456";
            w.Weigh2 = 3000;
            w.Price2 = 1;
            // A second weight without a second date is refused on FullDateTime2, and neither
            // refusal stores the row, so IsNew stays true.
            Assert.Equal("FullDateTime2", Assert.Throws<UIValidateException>(() => w.Save()).FieldName);
            Assert.True(w.IsNew);
        }

        [Fact]
        public void NumberingRestartsEachShamsiYear()
        {
            int last = CWeighing.GetLastDocNo();
            CWeighing old = CWeighing.New();
            old.TruckNumber = "22ب222-22";
            // A number 500 above the current last, dated the day before this Shamsi year begins,
            // must not raise the next number: the new weighing still gets last + 1.
            old.DocNo = last + 500;
            old.DateTime1 = BehDateTime.S2MDateTime(BehDateTime.getFirstDayOfYear(BehDateTime.ShamsiToday())).AddDays(-1);
            old.SaveSafe();
            Assert.Equal(last + 1, WeighIn("22ب222-22", 9000).DocNo);
        }

        [Fact]
        public void SplitRoundsTheCutAndSharesWeigh2Diff()
        {
            CWeighing w = WeighIn("33ب333-33", 10005);
            w.Weigh2 = 30005;
            w.Weigh2Diff = 100;
            w.Price2 = 1;
            w.DateTime2 = DateTime.Now;
            w.Save();
            // Split at 0.25 of the 20,000 net: the original now ends at 15,010 (10,005 + 5,000,
            // rounded), the clone runs from 15,010 to 30,005, and the Weigh2Diff of 100 is shared
            // 30 to the original and 70 to the clone, which has its own DocNo.
            CWeighing clone = w.Split(0.25f);
            CWeighing back = CPersistable.Get<CWeighing>(w.ID);
            clone = CPersistable.Get<CWeighing>(clone.ID);
            Assert.Equal(15010, back.Weigh2);
            Assert.Equal(15010, clone.Weigh1);
            Assert.Equal(30005, clone.Weigh2);
            Assert.Equal(70, clone.Weigh2Diff);
            Assert.Equal(30, back.Weigh2Diff);
            Assert.NotEqual(back.DocNo, clone.DocNo);
            // A weighing with no second weight cannot be split. Assert.Throws matches the plain
            // Exception type exactly, not a subclass.
            Assert.Throws<Exception>(() => WeighIn("33ب333-34", 5000).Split(0.5f));
        }

        [Fact]
        public void SplitOfAReceivingWeighingKeepsTheDirection()
        {
            // Heavier on entry than on exit (31,003 then 11,000), so the weighing is a receiving
            // one, and the clone must keep IsPort false.
            CWeighing clone = WeighOut(WeighIn("33ب333-35", 31003), 11000).Split(0.5f);
            Assert.False(CPersistable.Get<CWeighing>(clone.ID).IsPort);
        }

        [Fact]
        public void WeighDiffMovesTheHeavierOrLighterWeight()
        {
            CWeighing w = new CWeighing { Weigh1 = 10000, Weigh2 = 30050, Weigh2Diff = 50 };
            // With the second weight the heavier, WeighDiff moves Weigh2: a stored diff of 50 on
            // 30,050 becomes 30,080 when 80 is set.
            w.WeighDiff = 80;
            Assert.Equal(30080, w.Weigh2);
            Assert.Equal(80, w.WeighDiff);
            w.WeighDiff = -10;
            Assert.Equal(30000, w.Weigh2);
            // With the first weight the heavier, Weigh1 is moved instead: -20 takes 30,000 to
            // 29,980, and setting 30 afterwards is expected to give back 30,000, with WeighDiff
            // reading 0.
            CWeighing down = new CWeighing { Weigh1 = 30000, Weigh2 = 10000 };
            down.WeighDiff = -20;
            Assert.Equal(29980, down.Weigh1);
            down.WeighDiff = 30;
            Assert.Equal(30000, down.Weigh1);
            Assert.Equal(0, down.WeighDiff);
        }

        [Fact]
        public void WhatUsesAWeighing()
        {
            CWeighing w = WeighOut(WeighIn("44ب444-44", 10000), 20000);
            Assert.Null(w.UsedBy());
            Assert.False(w.HasPortPermit() || w.HasPortDoc() || w.HasWheatRcvDoc());
            CPortPermit permit = CPortPermit.New();
            permit.Weighing = w;
            // Only a valid permit is set up here. Once it is saved, the weighing reports it
            // through both HasPortPermit and UsedBy.
            permit.Validation = EValidation.Valid;
            permit.SaveSafe();
            Assert.True(w.HasPortPermit());
            Assert.False(w.HasPortDoc());
            Assert.Equal(permit.ID, ((CPortPermit)w.UsedBy()).ID);

            CWeighing rcvWeighing = WeighOut(WeighIn("44ب444-45", 30000), 10000);
            CWheatRcvDoc rcv = new CWheatRcvDoc { Weigh = rcvWeighing, Validation = EValidation.Valid };
            TestDb.Store(rcv);
            Assert.True(rcvWeighing.HasWheatRcvDoc());
            Assert.Equal(rcv.ID, ((CWheatRcvDoc)rcvWeighing.UsedBy()).ID);
            // The user that TestDb signs in must be among the users GetAppUser lists.
            Assert.Contains(CWeighing.GetAppUser(), u => u.ID == Solvorio.AccessControl.AccessMgr.Instance().CurrentUser.ID);
        }

        [Fact]
        public void StandardRuleFindsTheOpenWeighingOfATruck()
        {
            CStandardBizRule rule = new CStandardBizRule();
            Assert.Null(rule.FindOrNewWeighing("123", null, false));
            CWeighing fresh = rule.FindOrNewWeighing("55ب555-55", null, false);
            Assert.True(fresh.IsNew);
            fresh.DriverName = "رضا";
            fresh.Weigh1 = 11000;
            fresh.Price1 = 1;
            fresh.Save();
            Assert.Contains(rule.GetTruckNumbersForWeighing(false), t => (string)t.Value == "55ب555-55");
            // With only the first weight saved, the truck is listed as open, and a second lookup
            // returns the same row instead of a new one.
            CWeighing open = rule.FindOrNewWeighing("55ب555-55", null, false);
            Assert.Equal(fresh.ID, open.ID);
            open.Weigh2 = 31000;
            open.Price2 = 1;
            open.Save();
            Assert.DoesNotContain(rule.GetTruckNumbersForWeighing(false), t => (string)t.Value == "55ب555-55");
            // Once the weighing is closed, the truck leaves the open list, and the next lookup
            // starts a new weighing that keeps the driver's name.
            CWeighing next = rule.FindOrNewWeighing("55ب555-55", null, false);
            Assert.True(next.IsNew);
            Assert.Equal("رضا", next.DriverName);
        }

        [Fact]
        public void StandardRuleListsMainReceiptWeighingsWithoutReceipt()
        {
            CWeighing w = CWeighing.New();
            w.TruckNumber = "66ب666-66";
            w.Good = new CFlourGoodNode { Name = "گندم" };
            w.Weigh1 = 30000;
            w.DateTime1 = DateTime.Now;
            w.Weigh2 = 12000;
            w.DateTime2 = DateTime.Now;
            TestDb.Store(w.Good);
            w.Save();
            Assert.False(w.IsPort);
            // With the default IsMain and the heavier weight first, the weighing is a receiving
            // one and is offered for a new wheat receipt.
            Assert.Contains(new CStandardBizRule().GetWeighingForNewWheatRcv(), x => x.ID == w.ID);
        }
    }
}
