namespace Solvorio.Sale
{
    /// <summary>Reject (return) invoice for goods sent back against an invoice.</summary>
    public class CRejectInvoice : CAbstractSaleDoc
    {
        public CInvoice RefInvoice { get; set; }
    }
}
