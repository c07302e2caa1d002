using Solvorio.Common;

namespace Solvorio.Good
{
    /// <summary>
    /// A packing: QtyInVase units of the good in one vase (bag), VaseInPack vases in one pack;
    /// PackingGood is the good (empty bag) the packing consumes from stock.
    /// </summary>
    public class CPacking : CPersistable
    {
        public string Name { get; set; }
        public double QtyInVase { get; set; }
        public double VaseInPack { get; set; }
        public IGood PackingGood { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
