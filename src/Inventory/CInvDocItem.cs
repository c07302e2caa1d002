using System;
using Solvorio.Common;
using Solvorio.Good;

namespace Solvorio.Inventory
{
    /// <summary>
    /// One line of an inventory document: a quantity of a good in a unit, with its value.
    /// </summary>
    public class CInvDocItem : CPersistable
    {
        public CInvDoc InvDoc { get; set; }
        public IGood Good { get; set; }
        public CGoodUnit Unit { get; set; }

        public int UnitID
        {
            get { return Unit == null ? 0 : Unit.ID; }
            set { Unit = CPersistable.Get<CGoodUnit>(value); }
        }

        public double InputQty { get; set; }
        public double Qty { get; set; }
        public double Amount { get; set; }
        public double UnitAmount { get; set; }
        public string Dsc { get; set; }
        public CPacking Packing { get; set; }
    }
}
