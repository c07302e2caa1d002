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
            DBSession dbs = new DBSession();
            try
            {
                return dbs.Session.CreateQuery("from CFlourCustomer c where c.Code = :xCode")
                    .SetInt32("xCode", xCode).SetMaxResults(1).UniqueResult<CFlourCustomer>();
            }
            finally
            {
                dbs.Close();
            }
        }
    }
}
