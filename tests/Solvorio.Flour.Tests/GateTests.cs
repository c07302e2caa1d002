/*
 * Exercises the flour mill gate. It covers registering incoming, outgoing and misc trucks, the
 * checks on saving incoming cargo, and stepping cargo status forward and back. It also covers
 * unload depots, base data uniqueness rules, and which trucks the business rule offers for
 * weighing. The constructor seeds one wheat good, its tree leaf, a supplier and a wheat document
 * once per process, kept in static fields that every helper and test shares. Incoming and Gate
 * save cargo under fresh plates from Plate, and Weigh attaches a non-main weighing to a cargo. The
 * tests then drive status and weighing calls on those objects and read state back from the
 * database.
 */
using System;
using System.Linq;
using Solvorio.Common;
using Solvorio.Flour;
using Solvorio.Kernel;
using Solvorio.Person;
using Solvorio.WheatSupplier;
using Xunit;

namespace Solvorio.Flour.Tests
{
    public class GateTests
    {
        /// <summary>
        /// Static, so the seed data outlives each test instance; the constructor uses this field
        /// being non-null as its signal that seeding already ran.
        /// </summary>
        static CFlourGood wheat;
        static CFlourGoodLeaf wheatLeaf;
        static CWheatDoc wheatDoc;

        public GateTests()
        {
            // Runs on every construction, ahead of the seeding guard, so each test gets it even
            // when the seed data already exists.
            TestDb.Init(GetType());
            if (wheat != null) return;
            wheat = new CFlourGood { Name = "گندم", Code = 9301, GoodType = EGoodType.Wheat };
            wheat.Save();
            // The leaf points back at the wheat good through BizRef; GetGoodNodeFor(wheat) is
            // expected to resolve to this leaf in WeighEnteredCargoInAndOutThroughRule.
            wheatLeaf = new CFlourGoodLeaf { Name = wheat.Name, GoodType = EGoodType.Wheat, BizRef = wheat };
            wheatLeaf.Save();
            CWheatSupplier sup = new CWheatSupplier { Person = new CPerson { Name = "تامين كننده" } };
            sup.Save();
            // Every cargo made by Incoming points at this document, and its supplier's person is
            // what a new weighing for such cargo takes as PersonID.
            wheatDoc = CWheatDoc.New();
            wheatDoc.DocDate = BehDateTime.ShamsiToday();
            wheatDoc.DocAmount = 500000;
            wheatDoc.WheatSupplier = sup;
            wheatDoc.Save();
        }

        static string Plate()
        {
            // A nine-character plate, "C" plus the first eight hex digits of a new GUID, so each
            // cargo gets a plate no other test uses and GetTruckInfo finds only the intended
            // truck.
            return "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        static CInComingCargo Incoming(ECargoStatus xStatus = ECargoStatus.Queue, ECargoMgntStatus xLab = ECargoMgntStatus.NONE)
        {
            // Fills every field that IncomingValidateRefusesMissingFields shows Save requires
            // (driver, wheat type, weight, wheat document); the defaults give a queued truck with
            // no lab result.
            CInComingCargo c = CInComingCargo.New();
            c.TruckNumber = Plate();
            c.DriverName = "راننده";
            c.MixedWheatType = EMixedWheatType.Sefid;
            c.CargoWeight = 25000;
            c.WheatDoc = wheatDoc;
            c.CargoStatus = xStatus;
            c.CargoMgnStatus = xLab;
            c.Save();
            return c;
        }

        static T Gate<T>(T c, ECargoStatus xStatus) where T : CCargo
        {
            // Used for outgoing and misc cargo, which here get no wheat document; the same object
            // is returned so the call can wrap New().
            c.TruckNumber = Plate();
            c.DriverName = "راننده";
            c.CargoStatus = xStatus;
            c.Save();
            return c;
        }

        static CWeighing Weigh(CCargo xCargo, int xWeigh1, int xWeigh2 = 0)
        {
            // Builds a non-main weighing bound to the cargo and its plate; leaving xWeigh2 at 0
            // records only the weigh-in, as RuleExclusions does, while a second weight makes it a
            // complete weighing.
            CWeighing w = CWeighing.New();
            w.Cargo = xCargo;
            w.IsMain = false;
            w.TruckNumber = xCargo.TruckNumber;
            w.Weigh1 = xWeigh1;
            w.Price1 = w.Price2 = 1000;
            w.DateTime1 = w.DateTime2 = DateTime.Now;
            w.Weigh2 = xWeigh2;
            w.Save();
            return w;
        }

        [Fact]
        public void RegisterTrucksAtGate()
        {
            Assert.Equal(0, TestDb.LeftOpen(() =>
            {
                CInComingCargo a = Incoming(), b = Incoming();
                // Two saves in a row give document numbers exactly one apart.
                Assert.Equal(a.DocNo + 1, b.DocNo);
                // GetTruckInfo resolves a plate to the cargo registered under it, checked for each
                // of the three cargo kinds; an unused plate gives null.
                Assert.Equal(b.ID, b.GetTruckInfo(b.TruckNumber).ID);
                COutGoingCargo o = Gate(COutGoingCargo.New(), ECargoStatus.Queue);
                Assert.Equal(o.ID, o.GetTruckInfo(o.TruckNumber).ID);
                CMiscCargo m = Gate(CMiscCargo.New(), ECargoStatus.Queue);
                Assert.Equal(m.ID, m.GetTruckInfo(m.TruckNumber).ID);
                Assert.Null(a.GetTruckInfo(Plate()));
            }));
        }

        [Fact]
        public void IncomingValidateRefusesMissingFields()
        {
            // Each Save fails on the first missing field in a fixed order: driver name, wheat
            // type, weight, then wheat document; filling one moves the failure to the next.
            CInComingCargo c = CInComingCargo.New();
            c.TruckNumber = Plate();
            Assert.Equal("DriverName", Assert.Throws<UIValidateException>(() => c.Save()).FieldName);
            c.DriverName = "راننده";
            Assert.Equal("WheatType", Assert.Throws<UIValidateException>(() => c.Save()).FieldName);
            c.MixedWheatType = EMixedWheatType.Derum;
            Assert.Equal("CargoWeight", Assert.Throws<UIValidateException>(() => c.Save()).FieldName);
            // A weight of 1 is enough to pass the weight check.
            c.CargoWeight = 1;
            Assert.Equal("wheatdoc", Assert.Throws<UIValidateException>(() => c.Save()).FieldName);
            // None of the failed saves stored the cargo.
            Assert.True(c.IsNew);
        }

        [Fact]
        public void MoveCargoThroughStatusesAndVoid()
        {
            COutGoingCargo o = Gate(COutGoingCargo.New(), ECargoStatus.Queue);
            o.NextStatus();
            Assert.Equal(ECargoStatus.Entered, o.CargoStatus);
            o.NextStatus(); // not weighed yet: stays
            Assert.Equal(ECargoStatus.Entered, o.CargoStatus);
            o.BackStatus();
            Assert.Equal(ECargoStatus.Queue, o.CargoStatus);
            // Once idle, both status steps throw; the idle flag is read back from the database to
            // show SetIdle saved it.
            o.SetIdleOutGoingCargo();
            Assert.True(CPersistable.Get<COutGoingCargo>(o.ID).IsIdle);
            Assert.Throws<Exception>(() => o.NextStatus());
            Assert.Throws<Exception>(() => o.BackStatus());

            CInComingCargo c = Incoming();
            // An incoming cargo with no lab result still moves from Queue to Entered, and can be
            // made idle while unweighed.
            c.NextStatus();
            Assert.Equal(ECargoStatus.Entered, c.CargoStatus);
            c.SetIdleIncomingCargo();
            Assert.True(CPersistable.Get<CInComingCargo>(c.ID).IsIdle);
        }

        [Fact]
        public void StatusStepRefusals()
        {
            Assert.Equal(0, TestDb.LeftOpen(StatusStepRefusalsCore));
        }

        static void StatusStepRefusalsCore()
        {
            // An Entered incoming cargo cannot step on while its lab status is NONE or PENDING.
            Assert.Throws<Exception>(() => Incoming(ECargoStatus.Entered).NextStatus());
            Assert.Throws<Exception>(() => Incoming(ECargoStatus.Entered, ECargoMgntStatus.PENDING).NextStatus());
            // A queued cargo the lab rejected steps to Reject rather than Entered.
            CInComingCargo r = Incoming(ECargoStatus.Queue, ECargoMgntStatus.REJECT);
            r.NextStatus();
            Assert.Equal(ECargoStatus.Reject, r.CargoStatus);

            // Accepted and fully weighed (30000 in, 12000 out): going forward throws, going back
            // leaves the status as is, and idling throws.
            CInComingCargo c = Incoming(ECargoStatus.Entered, ECargoMgntStatus.ACCEPT);
            Weigh(c, 30000, 12000);
            Assert.Throws<Exception>(() => c.NextStatus()); // no wheat receipt
            c.BackStatus(); // valid weighing: stays
            Assert.Equal(ECargoStatus.Entered, c.CargoStatus);
            Assert.Throws<Exception>(() => c.SetIdleIncomingCargo());

            // The outgoing counterpart, weighed 12000 in and 30000 out, cannot move on or be made
            // idle, and its stored idle flag stays false.
            COutGoingCargo o = Gate(COutGoingCargo.New(), ECargoStatus.Entered);
            Weigh(o, 12000, 30000);
            Assert.Throws<Exception>(() => o.NextStatus()); // no port document
            Assert.Throws<Exception>(() => o.SetIdleOutGoingCargo());
            Assert.False(CPersistable.Get<COutGoingCargo>(o.ID).IsIdle);
        }

        [Fact]
        public void RecordUnloadDepot()
        {
            // Random code in 9300..9398, so reruns against the same database rarely reuse a depot
            // code, which BaseDataRules shows must be unique.
            CWheatDepo depo = new CWheatDepo { Name = "سيلو", Code = 9300 + new Random().Next(99) };
            depo.Save();
            CInComingCargo c = Incoming(ECargoStatus.Entered, ECargoMgntStatus.ACCEPT);
            // The unload record is created for the cargo ID and refuses to save until a depot is
            // set.
            CUnloadCargo u = CUnloadCargo.New(c.ID);
            Assert.Throws<Exception>(() => u.Save());
            u.WheatDepo = depo;
            u.Save();
            Assert.Equal(depo.ID, CUnloadCargo.FindUnloadCargo(c.ID).WheatDepoID);
        }

        [Fact]
        public void BaseDataRules()
        {
            CTruckType t = new CTruckType { Name = "تريلي" };
            // Validate returns a message string rather than throwing, and returns null once
            // standard weight and price are set.
            Assert.Equal("وزن استاندادر را وارد نماييد", t.Validate());
            t.StandardWeight = 15000;
            t.WeighingPrice = 2000;
            Assert.Null(t.Validate());

            CSubSb sb = new CSubSb { Name = "حمل " + Plate() };
            sb.Save();
            CCarrier carrier = CCarrier.New();
            carrier.SubSb = sb;
            carrier.Save();
            // Saving a carrier puts it in the manager's cached carrier list.
            Assert.Contains(CFlourMgr.Instance().GetCachedCarriers(), x => x.ID == carrier.ID);
            // A second carrier on the same SubSb fails Validate, while the saved carrier passes
            // with its own; both checks share one session, closed in finally.
            CCarrier twin = CCarrier.New();
            twin.SubSb = sb;
            DBSession dbs = new DBSession();
            try
            {
                Assert.Throws<Exception>(() => twin.Validate(dbs));
                carrier.Validate(dbs); // the saved carrier, edited with its own account
            }
            finally { dbs.Close(); }

            // Code in 9400..9498, reused by the port source and depots below; other starts at code
            // + 100 (9500..9598), so it begins free.
            int code = 9400 + new Random().Next(99);
            CPortSource ps = new CPortSource { Code = code };
            // A port source is refused without a name, without a code, or with a code another port
            // source already has.
            Assert.Throws<Exception>(() => ps.Save()); // no name
            ps.Name = "مبدا";
            ps.Save();
            Assert.Throws<Exception>(() => new CPortSource { Name = "x", Code = code }.Save());
            Assert.Throws<Exception>(() => new CPortSource { Name = "x" }.Save());

            // The depot takes the port source's code and still saves, so uniqueness is checked
            // within each type.
            CWheatDepo depo = new CWheatDepo { Name = "انبار", Code = code };
            depo.Save();
            Assert.Equal("انبار", CWheatDepo.GetX(typeof(CWheatDepo), depo.ID).Name);
            Assert.Throws<Exception>(() => new CWheatDepo { Name = "x", Code = code }.Save());
            Assert.Throws<Exception>(() => new CWheatDepo { Code = code + 1 }.Save());
            // Resaving a depot under its own code passes; moving another depot onto that code
            // fails.
            depo.Save(); // edited with its own code
            CWheatDepo other = new CWheatDepo { Name = "انبار 2", Code = code + 100 };
            other.Save();
            other.Code = code;
            Assert.Throws<Exception>(() => other.Save());
        }

        static bool Offered(TextValueList xList, string xPlate)
        {
            // Matches on the entry's Value; calling Equals on the plate makes a null Value give
            // false instead of throwing.
            return xList.Exists(x => xPlate.Equals(x.Value));
        }

        [Fact]
        public void WeighEnteredCargoInAndOutThroughRule()
        {
            CFlourMgr mgr = CFlourMgr.Instance();
            IBusinessRule rule = mgr.BusinessRule;
            // The wheat good and its leaf must be reachable through the manager by type, through
            // the wheat good tree, and by mapping good to node.
            Assert.Contains(mgr.GetGoodByType(EGoodType.Wheat).Cast<CFlourGood>(), x => x.ID == wheat.ID);
            Assert.Contains(mgr.GetGoodTreeForSpicificType((int)EGoodType.Wheat).Cast<CFlourGoodNode>(), x => x.ID == wheatLeaf.ID);
            Assert.Equal(wheatLeaf.ID, ((CFlourGoodNode)mgr.GetGoodNodeFor(wheat)).ID);

            CInComingCargo c = Incoming();
            // Queue to Entered, with the lab status still NONE.
            c.NextStatus();
            c.Save();
            Assert.True(Offered(rule.GetTruckNumbersForWeighing(true), c.TruckNumber));
            // The plate minus its first two characters still finds the truck, so the search
            // matches part of a plate.
            Assert.True(Offered(rule.SearchTruckNumberForWeighing(c.TruckNumber.Substring(2)), c.TruckNumber));
            // For an entered truck with no weighing, this returns an unsaved weighing bound to the
            // cargo, with the first wheat tree node as good and the supplier's person as PersonID.
            CWeighing w = rule.FindOrNewWeighing(c.TruckNumber, null, true);
            Assert.True(w.IsNew);
            Assert.Equal(c.ID, w.Cargo.ID);
            Assert.Equal(((CFlourGoodNode)mgr.GetGoodTreeForSpicificType((int)EGoodType.Wheat)[0]).ID, ((CFlourGoodNode)w.Good).ID);
            Assert.Equal(wheatDoc.WheatSupplier.Person.ID, w.PersonID);
            w.Weigh1 = 40000;
            w.Save();
            Assert.Null(rule.FindOrNewWeighing(c.TruckNumber, null, true)); // weighed in, lab result pending

            c.CargoMgnStatus = ECargoMgntStatus.ACCEPT; // the lab accepts
            c.Save();
            // After acceptance the same weighing comes back for the weigh-out, not a new one.
            CWeighing back = rule.FindOrNewWeighing(c.TruckNumber, null, true);
            Assert.Equal(w.ID, back.ID);
            back.Weigh2 = 15000;
            back.Save();
            Assert.Null(rule.FindOrNewWeighing(c.TruckNumber, null, true)); // weighed out
            Assert.Throws<Exception>(() => c.NextStatus()); // no wheat receipt yet

            // A wheat receipt naming the weighing lets NextStatus reach Exit; Exit is the last
            // step, and BackStatus returns the cargo to Entered.
            CWheatRcvDoc rcv = CWheatRcvDoc.New();
            rcv.WeighID = w.ID;
            rcv.SaveSafe();
            c.NextStatus();
            Assert.Equal(ECargoStatus.Exit, c.CargoStatus);
            Assert.Throws<Exception>(() => c.NextStatus());
            c.BackStatus();
            Assert.Equal(ECargoStatus.Entered, c.CargoStatus);
        }

        [Fact]
        public void EnteredTruckStillOfferedAfterACargolessWeighingIsWeighedOut()
        {
            IBusinessRule rule = CFlourMgr.Instance().BusinessRule;
            // c is entered but unweighed; a second entered cargo gets a complete weighing that is
            // then split in half.
            CInComingCargo c = Incoming(ECargoStatus.Entered);
            Weigh(Incoming(ECargoStatus.Entered), 30000, 12000).Split(0.5f); // the split-off weighing has no cargo
            // The cargoless split-off weighing, already weighed out, must not hide c from the
            // offered list or block a new weighing for it.
            Assert.True(Offered(rule.GetTruckNumbersForWeighing(true), c.TruckNumber));
            Assert.NotNull(rule.FindOrNewWeighing(c.TruckNumber, null, true));
        }

        [Fact]
        public void RuleExclusions()
        {
            IBusinessRule rule = CFlourMgr.Instance().BusinessRule;
            // Four trucks the main list must leave out once pending is weighed in: rejected by the
            // lab, pending with a weigh-in, still queued, and misc.
            CInComingCargo rejected = Incoming(ECargoStatus.Entered, ECargoMgntStatus.REJECT);
            CInComingCargo pending = Incoming(ECargoStatus.Entered, ECargoMgntStatus.PENDING);
            CInComingCargo queued = Incoming();
            CMiscCargo misc = Gate(CMiscCargo.New(), ECargoStatus.Entered);
            // Pending is offered until its weigh-in is saved.
            Assert.True(Offered(rule.GetTruckNumbersForWeighing(true), pending.TruckNumber));
            Weigh(pending, 30000);
            TextValueList main = rule.GetTruckNumbersForWeighing(true);
            Assert.False(Offered(main, rejected.TruckNumber) || Offered(main, pending.TruckNumber)
                || Offered(main, queued.TruckNumber) || Offered(main, misc.TruckNumber));
            // Passing false gives the other list, where the entered misc truck appears.
            Assert.True(Offered(rule.GetTruckNumbersForWeighing(false), misc.TruckNumber));
            // No weighing is given for a rejected cargo or for a plate with no cargo.
            Assert.Null(rule.FindOrNewWeighing(rejected.TruckNumber, null, true));
            Assert.Null(rule.FindOrNewWeighing(Plate(), null, true));
        }
    }
}
