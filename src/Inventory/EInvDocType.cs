using System;

namespace Solvorio.Inventory
{
    /// <summary>
    /// Kind of stock movement: Receipt and Input bring goods in, OUT and Issued take them out,
    /// IND_ADJUSTMENT is an adjustment receipt.
    /// </summary>
    public enum EInvDocType
    {
        Receipt = 1,
        OUT = 2,
        Issued = 3,
        Input = 4,
        IND_ADJUSTMENT = 5
    }
}
