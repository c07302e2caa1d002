using Solvorio.Common;
using Solvorio.Kernel;

namespace Solvorio.Person
{
    /// <summary>
    /// A real or legal person; customers and wheat suppliers point at one.
    /// </summary>
    public class CPerson : CPersistable, IPerson
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Tel { get; set; }
        public string EconomicalCode { get; set; }
        public CSubSb SubSb { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
