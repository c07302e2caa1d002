namespace Solvorio.Sale
{
    /// <summary>Kind of an invoice: regular (retail) or bulk sale (made from an order).</summary>
    public enum EInvoiceKind
    {
        kindeAadi = 0,
        kindomdeForooshi = 1
    }
}
