using Solvorio.Common;

namespace Solvorio.Sale
{
    /// <summary>Sale invoice; one that refers to another sale document (an order) is a bulk-sale invoice.</summary>
    public class CInvoice : CAbstractSaleDoc
    {
#pragma warning disable 0169 // written by NHibernate on load (access nosetter.camelcase)
        private EInvoiceKind invoiceKind;
#pragma warning restore 0169

        /// <summary>Follows RefSaleDoc; stored (column InvoiceKind) for the lists.</summary>
        public EInvoiceKind InvoiceKind
        {
            get { return RefSaleDoc != null ? EInvoiceKind.kindomdeForooshi : EInvoiceKind.kindeAadi; }
        }

        public string DocDescription
        {
            get { return "فاكتور شماره " + DocNo + " مورخ " + DocDate; }
        }

        /// <summary>Voids the invoice and saves it in the given session.</summary>
        public void SetIdle(DBSession xDbs)
        {
            IsIdle = true;
            Save(xDbs);
        }
    }
}
