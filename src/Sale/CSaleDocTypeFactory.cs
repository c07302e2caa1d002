using System;

namespace Solvorio.Sale
{
    /// <summary>Names the concrete classes used when the framework kinds of sale document are asked for.</summary>
    public class CSaleDocTypeFactory
    {
        public virtual Type InvoiceType
        {
            get { return typeof(CInvoice); }
        }

        public virtual Type SaleOrderType
        {
            get { return typeof(CSaleOrder); }
        }

        public virtual Type RejectInvoiceType
        {
            get { return typeof(CRejectInvoice); }
        }
    }
}
