using Solvorio.Common;
using Solvorio.Customer;

namespace Solvorio.Flour
{
    /// <summary>
    /// Finds flour customers; conditions use {0} for the customer alias.
    /// </summary>
    public class CFlourCustomerFactory : IFlourCustomerFactory
    {
        /// <summary>
        /// The first customer matching the condition, or null.
        /// </summary>
        public ICustomer GetBiz(string xCondition)
        {
            return CPersistable.Get<CFlourCustomer>(xCondition);
        }

        public IFlourCustomer GetX(int xID)
        {
            return CPersistable.Get<CFlourCustomer>(xID);
        }

        public IFlourCustomer GetXByCode(int xCode)
        {
            return CPersistable.Get<CFlourCustomer>("{0}.Code=" + xCode);
        }
    }
}
