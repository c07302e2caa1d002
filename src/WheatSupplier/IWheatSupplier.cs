using Solvorio.Kernel;
using Solvorio.Person;

namespace Solvorio.WheatSupplier
{
    /// <summary>
    /// A wheat supplier: a person with the ledger sub-account its purchases are booked on.
    /// </summary>
    public interface IWheatSupplier
    {
        int ID { get; }
        string Name { get; }
        IPerson Person { get; }
        CSubSb SubSb { get; }
    }
}
