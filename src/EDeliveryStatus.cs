/*
 * Delivery states as bits; PartiallyDelivered has Deliverable's value, so the two compare equal.
 */
using System;
using Solvorio.Common;
using Solvorio.Customer;
using Solvorio.Person;
using Solvorio.Tree;
using NHibernate.Criterion;

namespace Solvorio.Flour
{
    [Flags]
    public enum EDeliveryStatus
    {
        New = 8, Deliverable = 1, Delivered = 2, Suspend = 4,
        PartiallyDelivered = Deliverable // part delivered: still deliverable
    }

}
