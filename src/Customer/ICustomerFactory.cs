namespace Solvorio.Customer
{
    /// <summary>
    /// Finds customers; the condition uses {0} for the customer alias.
    /// </summary>
    public interface ICustomerFactory
    {
        ICustomer GetBiz(string xCondition);
    }
}
