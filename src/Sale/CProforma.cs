namespace Solvorio.Sale
{
    /// <summary>Proforma (pre-invoice); sale lines of documents that refer to one stay open for permits.</summary>
    public class CProforma : CAbstractSaleDoc
    {
    }
}
