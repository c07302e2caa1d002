using Solvorio.Common;

namespace Solvorio.Customer
{
    /// <summary>
    /// Kind of work a customer uses flour for (bakery, trade and industry...).
    /// </summary>
    public class CCustomerWorkType : CPersistable
    {
        public string Name { get; set; }
        public int Code { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
