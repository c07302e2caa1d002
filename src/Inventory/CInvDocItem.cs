using System;
using Solvorio.Common;
using Solvorio.Good;

namespace Solvorio.Inventory
{
    /// <summary>
    /// One line of an inventory document: a quantity of a good in a unit, with its value.
    /// Setting InputQty sets Qty to it (times QtyInVase * VaseInPack when the line has a packing).
    /// </summary>
    public class CInvDocItem : CPersistable
    {
        private double inputQty;

        public CInvDoc InvDoc { get; set; }
        public IGood Good { get; set; }
        public CGoodUnit Unit { get; set; }

        public int UnitID
        {
            get { return Unit == null ? 0 : Unit.ID; }
            set { Unit = CPersistable.Get<CGoodUnit>(value); }
        }

        public double InputQty
        {
            get { return inputQty; }
            set
            {
                inputQty = value;
                Qty = Packing == null ? value : value * Packing.QtyInVase * Packing.VaseInPack;
            }
        }

        public double Qty { get; set; }
        public double Amount { get; set; }
        public double UnitAmount { get; set; }
        public string Dsc { get; set; }
        public CPacking Packing { get; set; }
    }
}
