using Solvorio.Kernel;

namespace Solvorio.Person
{
    /// <summary>
    /// A party (customer, wheat supplier...) with its ledger sub-account.
    /// </summary>
    public interface IPerson
    {
        int ID { get; }
        string Name { get; }
        string Address { get; }
        CSubSb SubSb { get; }
    }
}
