/*
 * Wheat supplier bound to a person and its own ledger sub-account; it reads its name through the
 * person.
 */
using Solvorio.Common;
using Solvorio.Kernel;
using Solvorio.Person;

namespace Solvorio.WheatSupplier
{
    /// <summary>
    /// Wheat supplier; its name is its person's name.
    /// </summary>
    public class CWheatSupplier : CPersistable, IWheatSupplier
    {
        public IPerson Person { get; set; }
        public CSubSb SubSb { get; set; }

        public string Name
        {
            // Empty when no Person is set.
            get { return Person != null ? Person.Name : ""; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
