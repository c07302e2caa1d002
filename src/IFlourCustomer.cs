/*
 * Adds a cooking type string to customers, and a factory whose ID and code lookups return that
 * type.
 */
using System;
using Solvorio.Customer;
using Solvorio.Person;
using Solvorio.Common;
using Solvorio.Tree;
using Solvorio.Kernel;

namespace Solvorio.Flour
{
    public interface IFlourCustomer : ICustomer
    {
        String CookingType { get; set; }
    }

    public interface IFlourCustomerFactory : ICustomerFactory
    {
        IFlourCustomer GetX(int xID);
        IFlourCustomer GetXByCode(int xCode);
    }
}
