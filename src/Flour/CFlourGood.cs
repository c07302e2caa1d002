/*
 * A flour-mill good stored through NHibernate, with its unit, unit ratio, type and mill figures
 * such as bran share, miller price, moisture and drops. OnSave, OnUpdate and OnDelete each return
 * NoVeto, and OnLoad does nothing, so these hooks never stop or change persistence.
 */
using NHibernate;
using NHibernate.Classic;
using Solvorio.Common;
using Solvorio.Good;
using Solvorio.Inventory;

namespace Solvorio.Flour
{
    /// <summary>
    /// A good of the flour mill (wheat, flour, bran, bags...); GoodType says which.
    /// </summary>
    public class CFlourGood : CPersistable, IFlourGood, IInvGood
    {
        public string Name { get; set; }
        public int Code { get; set; }
        public string Comments { get; set; }
        public CGoodUnit Unit { get; set; }
        public double UnitRatio { get; set; }
        public EGoodType GoodType { get; set; }
        public double BranPercent { get; set; }
        public double MillerPrice { get; set; }
        public double Moisture { get; set; }
        public double EffectiveDrop { get; set; }
        public double InEffectiveDrop { get; set; }

        /// <summary>
        /// Reads 0 when no unit is set; setting it loads the CGoodUnit with that ID through
        /// CPersistable.Get.
        /// </summary>
        public int UnitID
        {
            get { return Unit != null ? Unit.ID : 0; }
            set { Unit = CPersistable.Get<CGoodUnit>(value); }
        }

        public LifecycleVeto OnSave(ISession xSession)
        {
            return LifecycleVeto.NoVeto;
        }

        public LifecycleVeto OnUpdate(ISession xSession)
        {
            return LifecycleVeto.NoVeto;
        }

        public LifecycleVeto OnDelete(ISession xSession)
        {
            return LifecycleVeto.NoVeto;
        }

        public void OnLoad(ISession xSession, object xID)
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
