using Solvorio.Person;

namespace Solvorio.Customer
{
    /// <summary>
    /// A customer of sale documents; its contact data come from its person.
    /// </summary>
    public interface ICustomer
    {
        int ID { get; }
        string Name { get; }
        string Address { get; }
        string Tel { get; }
        string EconomicalCode { get; }
        IPerson Person { get; }
    }
}
