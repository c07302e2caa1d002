namespace Solvorio.Sale
{
    /// <summary>Sale order.</summary>
    public class CSaleOrder : CAbstractSaleDoc
    {
        /// <summary>Date the order is released for delivery (Shamsi).</summary>
        public string ReleaseDate { get; set; }
    }
}
