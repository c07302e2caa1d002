/*
 * Flat list row of a sale document: settable values only, so a list can show number, date,
 * customer, status and payable amount without loading the lines.
 */
namespace Solvorio.Sale
{
    /// <summary>Lightweight row of a sale document list.</summary>
    public class SaleDocProxy
    {
        public int ID { get; set; }
        public int DocNo { get; set; }
        public string DocDate { get; set; }
        public string CustomerName { get; set; }
        public string Comments { get; set; }
        public int DocStatus { get; set; }
        public bool HasRefSaleDoc { get; set; }
        public double PersistPayableAmount { get; set; }
        public int AttachmentCount { get; set; }
        public bool IsIdle { get; set; }
    }
}
