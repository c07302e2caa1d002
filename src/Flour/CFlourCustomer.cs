using Solvorio.Common;
using Solvorio.Customer;
using Solvorio.Kernel;
using Solvorio.Person;

namespace Solvorio.Flour
{
    /// <summary>
    /// A flour customer: a person (name, address, tel, economical code) with a customer code,
    /// a cooking type and the ledger sub-account its sales are booked on.
    /// </summary>
    public class CFlourCustomer : CPersistable, IFlourCustomer, IPerson
    {
        public int Code { get; set; }
        public CPerson Person { get; set; }
        public string CookingType { get; set; }
        public CSubSb SubSb { get; set; }

        IPerson ICustomer.Person
        {
            get { return Person; }
        }

        public string Name
        {
            get { return Person != null ? Person.Name : ""; }
        }

        public string Address
        {
            get { return Person != null ? Person.Address : ""; }
        }

        public string Tel
        {
            get { return Person != null ? Person.Tel : ""; }
        }

        public string EconomicalCode
        {
            get { return Person != null ? Person.EconomicalCode : ""; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
