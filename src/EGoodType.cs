/*
 * Good kinds as single bits from 1 to 64, combinable into one mask.
 */
using System;
using Solvorio.Common;
using Solvorio.Customer;
using Solvorio.Person;
using Solvorio.Tree;
using NHibernate.Criterion;
using Solvorio.Good;

namespace Solvorio.Flour
{
    [Flags]
    public enum EGoodType
    {
        Flour = 1, Wheat = 2, Bran = 4, Misc = 8, Culch = 16, Bag = 32, Service = 64
    }

}
