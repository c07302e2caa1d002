/*
 * A persistable sale document exposing delivery and mixed workflow statuses.
 */
using Solvorio.Common;

namespace Solvorio.Flour
{
    public interface IFlourSaleDoc : IPersistable
    {
        EDeliveryStatus DeliveryStatus { get; set; }
        EMixedStatus MixedStatus { get; set; }
    }
}
