using Solvorio.Common;
using Solvorio.Kernel;

namespace Solvorio.Flour
{
    /// <summary>
    /// An inner node of the flour goods tree (a group of goods); leaves are CFlourGoodLeaf.
    /// </summary>
    public class CFlourGoodNode : CPersistable, IFlourGoodNode
    {
        public string Name { get; set; }
        public CFlourGoodNode Parent { get; set; }
        public EGoodType GoodType { get; set; }
        public CAccount PurchaseAccount { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
